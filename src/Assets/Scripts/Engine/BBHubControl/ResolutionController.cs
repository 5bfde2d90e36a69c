/*
 * Watches the screen size and, when it changes, waits one frame and then records the new size in
 * the game config, rescales fonts and posts BBAdjustToNewResolution. The first time the app ever
 * runs, it also switches to the last entry in Screen.resolutions in full screen, and saves a
 * PlayerPrefs key so this happens only once.
 */
using UnityEngine;

public class ResolutionController : MonoBehaviour
{
	/// <summary>
	/// Size seen at the last check; LateUpdate compares against it so the adjustment is queued once
	/// per change rather than every frame.
	/// </summary>
	int lastScreenWidth;
	int lastScreenHeight;
	
	public GameObject visualRoot;
	
	public static bool isLandscape()
	{
		if (Screen.width > Screen.height)
		{
			return(true);
		}
		return(false);
	}


	/// <summary>
	/// Seeds the stored size before LateUpdate runs its comparison, so the starting size does not
	/// count as a change; the startup adjustment is queued separately below.
	/// </summary>
	void bootstrap()
	{		
		lastScreenWidth = Screen.width;
		lastScreenHeight = Screen.height;
		
		if (!PlayerPrefs.HasKey("ScreenRezHasBeenSet"))
		{
			PlayerPrefs.SetString("ScreenRezHasBeenSet","YES");
			setFullScreen(true);
		}
		ConsoleText.Log("screen: " + Screen.width + "x" + Screen.height);
		
		BBAnimationHelper.playOnNextFrame(this,()=>
		{
			adjustToNewRez();
		});
	}
	
	public static void setFullScreen(bool fullscreen)
	{
		Resolution[] avail = Screen.resolutions;
		// An empty resolution list leaves the screen mode unchanged.
		if (avail.Length == 0)
		{
			return;
		}
		Resolution res = avail[avail.Length-1];
		Screen.SetResolution(res.width,res.height,fullscreen);
	}
	
	void LateUpdate ()
	{	
		if (lastScreenWidth != Screen.width || lastScreenHeight != Screen.height )
		{
			lastScreenWidth = Screen.width;
			lastScreenHeight = Screen.height;
			BBAnimationHelper.playOnNextFrame(this,()=>
			{
				adjustToNewRez();
			});
		}
		
	}
	
	public void adjustToNewRez()
	{
		Debug.Log ("adjustToNewRez: " + Screen.width + " " + Screen.height);
		// For example "1920x1080", stored under the key currentscreenresolution.
		string resolution = Screen.width + "x" + Screen.height;
		
		BBConfigManager.instance.addGameConfigEntryForKey(resolution,"currentscreenresolution",true);
		
		// Find any fonts that should scale at the new resolution and resize them as appropriate.
		BBFontController.instance.BBAdjustToNewResolution();
		
		// notify objects that there is a new resolution polciy 
		BBNotificationServer.instance.postNotification("BBAdjustToNewResolution");
	}
}
