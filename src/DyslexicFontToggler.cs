/*
 * Switches one Text component between its original font and a dyslexia-friendly font, based on the
 * "dyslexic" PlayerPrefs value. It scales the size and maximum size and publishes the same factor
 * and font to BBFontController. Awake caches the originals once and registers for the change
 * notification, and OnEnable re-applies the setting each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class DyslexicFontToggler : MonoBehaviour 
{
	public Font dyslexicFont;
	public float sizeFactor;

	Text text;
	Font originalFont;
	float originalSize;
	float originalMaxSize;

	void Awake()
	{
		// The null check keeps the setup and observer registration to one pass.
		if (text == null)
		{
			text = GetComponent<Text>();
			if (text != null )
			{
				originalFont = text.font;
				originalSize = text.fontSize;
				originalMaxSize = text.resizeTextMaxSize;
			}

			// load in our prefab Dyslexic font for comparison
			if ( dyslexicFont == null )
			{
				dyslexicFont = BBFontController.instance.dyslexicFont;
				// This factor is used only when no font was assigned in the inspector.
				sizeFactor = 0.6764706f;
			}

			// listen for dyslexic notification
			BBNotificationServer.instance.addObserver(gameObject, "DyslexicFontChange");
			OnEnable();
		}
	}

	public void OnEnable()
	{
		if ( text == null )
		{
			return;
		}
		DyslexicFontChange();
	}

	// Text to dyslexic font change
	public void DyslexicFontChange()
	{
		int useDyslexicFont = PlayerPrefs.GetInt("dyslexic", 0);

		if ( useDyslexicFont == 0 )
		{
			text.font = originalFont;
			text.fontSize = Mathf.RoundToInt(originalSize);
			text.resizeTextMaxSize = Mathf.RoundToInt(originalMaxSize);
			text.lineSpacing = 1;
			BBFontController.instance.fontSizeFactor = 1;
			BBFontController.instance.defaultFont = originalFont;
		}
		else
		{
			text.font = dyslexicFont;
			// Sizes are rounded after scaling, for example 20 with a factor of 0.5 gives 10.
			text.fontSize = Mathf.RoundToInt( originalSize * sizeFactor);
			text.resizeTextMaxSize = Mathf.RoundToInt( originalMaxSize * sizeFactor);
			text.lineSpacing = 0.9f;
			BBFontController.instance.fontSizeFactor = sizeFactor;
			BBFontController.instance.defaultFont = dyslexicFont;
		}
	}
}
