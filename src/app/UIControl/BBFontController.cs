/*
 * Holds the font settings for displayed text: the selected font, a size factor saved in player
 * preferences, and an extra adjustment picked from the screen's physical width. The dyslexic
 * option both replaces the default font and scales the size factor by 0.8. bootstrap calls
 * changeFont before changeFontSize, so the saved size is applied after the font choice.
 */
using System.Collections.Generic;
using UnityEngine;

public class BBFontController : MonoBehaviour {
  public float lineSpacing = .9f;
  public float baselineOffset = .1f;
  public float baseFontSize = 32;
  public float basePointSize = 22;
  public float fontSizeFactor = 1.0f;

  public List<Font> specialFonts = new List<Font>();


  public Font dyslexicFont;
  public Font regularFont;
  public Font defaultFont;

  private static BBFontController sharedInstance;

  static public BBFontController instance
  {
    get {
      if(sharedInstance == null) {
        sharedInstance = FindObjectOfType(typeof(BBFontController)) as BBFontController;
        if(sharedInstance == null) {
          Debug.Log("Could not locate a BBFontController object. You have to have exactly one BBFontController in the scene.");
          return null;
        }
      }
      return sharedInstance;
    }
  }
  static public float staticFontCharacterSize = 0.5f;

  /// <summary>
  /// Example: a character size of 0.5 with baseFontSize 32 gives 0.5 * 32 / 10 = 1.6. It needs a
  /// BBFontController in the scene.
  /// </summary>
  static public float pointSize(float characterSize)
  {
    return characterSize * instance.baseFontSize / 10.0f;
  }

  public int currentFontSetIndex;
  public float currentFontAdjust;

  void bootstrap() {
    string fontname = PlayerPrefs.GetString("BBFontSetting", string.Empty);
    if (fontname.Length < 1) fontname = "regular";

    changeFont(fontname);
    changeFontSize(PlayerPrefs.GetFloat("BBFontSize", 1f));
    BBAdjustToNewResolution();
  }

	void Awake()
	{
	}

  /// <summary>
  /// The cache is matched on the lowercased last path part, but Resources loads the name as given.
  /// Fonts found there are added to specialFonts.
  /// </summary>
  public Font fontWithName(string fontName) {
    string loadPath = fontName.ToLower();
    if (loadPath.Contains("/")) {
      loadPath = loadPath.Substring(loadPath.LastIndexOf('/') + 1);
    }

    // With dyslexic mode on, the dyslexic font is returned for every name.
    if (defaultFont == dyslexicFont) { return dyslexicFont; }
    for (int i = 0; i < specialFonts.Count; i += 1) {
      if (specialFonts[i].name.ToLower() == loadPath) { return specialFonts[i]; }
    }
    Font newFont = Resources.Load<Font>("GAML/Fonts/" + fontName);
    if (newFont != null) {
      specialFonts.Add(newFont);
      return newFont;
    }
    return defaultFont;
  }

  /// <summary>
  /// "default" keeps dyslexic mode if it was enabled before. The chosen name is stored for the next
  /// bootstrap.
  /// </summary>
  public void changeFont(string fontName) {
    if (fontName == "dyslexic" || (fontName == "default" && PlayerPrefs.GetInt("BBDyslexicEnabled") == 1)) {
      defaultFont = dyslexicFont;
      fontSizeFactor = 0.8f * PlayerPrefs.GetFloat("BBFontSize", 1.0f);
      PlayerPrefs.SetInt("BBDyslexicEnabled", 1);
   } else {
      defaultFont = regularFont;
      fontSizeFactor = 1.0f * PlayerPrefs.GetFloat("BBFontSize", 1.0f);
      PlayerPrefs.SetInt("BBDyslexicEnabled", 0);
    }
    PlayerPrefs.SetString("BBFontSetting", fontName);
  }

  public void changeFontSize(string sizeFactor) {
    float value;
    if (!float.TryParse(sizeFactor, out value)) value = 1.0f;
    changeFontSize(value);
  }

  /// <summary>
  /// BBFontSizeSetting is 0 only for exactly 1.0. Example: 1.25 with the dyslexic font gives a
  /// factor of 1.25 * 0.8 = 1.0.
  /// </summary>
  public void changeFontSize(float sizeFactor) {
    PlayerPrefs.SetFloat("BBFontSize", sizeFactor);
    if (sizeFactor == 1.0f) {
      PlayerPrefs.SetInt("BBFontSizeSetting", 0);
    } else {
      PlayerPrefs.SetInt("BBFontSizeSetting", 1);
    }
    fontSizeFactor = sizeFactor;
    if (defaultFont == dyslexicFont) { fontSizeFactor *= 0.8f; }
  }

  public void BBAdjustToNewResolution() {
    Debug.Log("SCREEN DPI:" + Screen.dpi);
    if (Screen.dpi == 0 && Screen.width < 768) { currentFontAdjust = 6.0f; return; }
    // This also catches a dpi of 0 on screens 768 px or wider, so the width division below never
    // divides by zero.
    if (Screen.dpi < 100) { currentFontAdjust = 3.0f; return; }
    // Example: 1080 px at 400 dpi is 2.7 inches, giving 6; 1536 px at 320 dpi is 4.8 inches,
    // giving 4.
    float widthInInches = Screen.width / Screen.dpi;
    if (widthInInches < 3) { currentFontAdjust = 6.0f; return; }
    if (widthInInches < 5) { currentFontAdjust = 4.0f; return; }
    currentFontAdjust = 0.0f;
  }
}
