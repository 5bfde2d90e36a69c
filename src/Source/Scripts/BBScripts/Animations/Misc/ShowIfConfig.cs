/*
 * Shows or hides this object's CanvasGroup from a boolean config value, using alpha 1 or 0 and
 * optionally interactivity and raycast blocking. The value is read in Start and read again on
 * config update notifications.
 */
using UnityEngine;

/// <summary>
/// Show if config.
/// This adjusts the canvas group alpha based on the state of the bbconfig.
/// </summary>
public class ShowIfConfig : MonoBehaviour 
{
	public string configToWatch;
	public bool modifyInteractable = false;
	
	bool storedConfig;
	
	CanvasGroup canvasGroup;

	void Start ()
	{
		canvasGroup = GetComponent<CanvasGroup>();

		storedConfig = BBConfigManager.instance.boolForKey(configToWatch);
		canvasGroup.alpha = storedConfig ? 1 : 0;

		if (modifyInteractable)
		{
			canvasGroup.interactable = storedConfig;
			canvasGroup.blocksRaycasts = storedConfig;
		}
		
		BBNotificationServer.instance.addObserver(this.gameObject, "BBConfigDidUpdate");
	}
	
	public void BBConfigDidUpdate()
	{
		bool newConfig = BBConfigManager.instance.boolForKey(configToWatch);
		
		// Only a changed value touches the CanvasGroup, so repeated notifications carrying the
		// same value do nothing.
		if (newConfig != storedConfig)
		{
			storedConfig = newConfig;	
			canvasGroup.alpha = storedConfig ? 1 : 0;

			if (modifyInteractable)
			{
				canvasGroup.interactable = storedConfig ? true : false;
				canvasGroup.blocksRaycasts = storedConfig ? true : false;
			}
		}
	}
}
