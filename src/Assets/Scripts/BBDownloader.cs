using UnityEngine;
using System.Collections;
using System;

public class BBDownloader : MonoBehaviour {
	
	/// <summary>
	/// Seconds with no new bytes before a download is abandoned.
	/// </summary>
	static float timeout = 30.0f;
	
	/// <summary>
	/// completionAction and errorAction are called without null checks and get downloadID back to
	/// tell requests apart.
	/// </summary>
	public static void download (MonoBehaviour script, string URL, Action<string, WWW> completionAction, Action<string, string> errorAction, string downloadID, Action<float> progressAction=null) {
		
		script.StartCoroutine (doDownload (URL, completionAction, errorAction, downloadID, progressAction));
		
	}
	
	public static IEnumerator doDownload(string URL, Action<string, WWW> completionAction, Action<string, string> errorAction, string downloadID, Action<float> progressAction=null) {
		
		
		WWW www = new WWW(URL);  // this is now a Unity WWW object.  is different than system.net web request. is better
		
		float startTime = Time.timeSinceLevelLoad;  // keep track of when we started, for timing out loads
		int currentBytes = 0; // keep track of current number of bytes for timeout
		
		bool didBail = false;
		
		while (!www.isDone && !didBail) {  // once the www object has returned a result, we can exit the loop
			
			// if there's progress, increment the timer..otherwise increment at same rate
			// so that we can bail if nothing is happening
			if (currentBytes != www.bytesDownloaded) {
				
				// The stall clock restarts whenever the byte count changes, so a slow but steady
				// download never times out; only 30 s with no new bytes does. Progress is polled
				// every 0.1 s.
				startTime = Time.timeSinceLevelLoad;
				currentBytes = www.bytesDownloaded;
				
				if (progressAction != null) {
					progressAction(www.progress);
				}
				
			} 
			
			// are we taking too long?
			if (Time.timeSinceLevelLoad - startTime > timeout) {
				Debug.Log ("taking too long.. bailing");
				
				didBail = true;
				
				break;
			}
			
			// wait a bit before checking again, to give the loading a chance to do something
			yield return new WaitForSeconds(0.1f);
			
		}
		
		// On a stall the request is disposed before errorAction runs; on a server error, after it.
		if (didBail) {
			www.Dispose();
			errorAction(downloadID, "URL Load:" + URL + "  -->taking too long.. bailed");
			
			yield break;
		}
		
		
		// did we get an error from the web server?
		if (www.error != null) {
			
			errorAction(downloadID, "URL Load:" + URL + "  -->ERROR:" + www.error);
			www.Dispose();
			
			yield break;

		}
		
		// On success www is passed on undisposed, and the completion owns it.
		completionAction(downloadID,www);
		
		
	}
	
	/// <summary>
	/// Posts StartupDidBeginNewStep now and again when the check ends, so observers see two steps
	/// per check.
	/// </summary>
	public static void checkInternetConnection(MonoBehaviour script, Action successAction, Action failureAction) {
		
		Debug.Log ("boot: checking connectivity");
		
		BBNotificationServer.instance.postNotification ("StartupDidBeginNewStep");
		
		script.StartCoroutine (doInternetCheck (script,successAction,failureAction));
		
		return;
		
	}
	
	public static IEnumerator doInternetCheck(MonoBehaviour script, Action successAction, Action failureAction) {
		
		
		WWW www = new WWW("http://www.google.com");  // this is now a Unity WWW object.  is different than system.net web request. is better
		
		float startTime = Time.timeSinceLevelLoad;  // keep track of when we started, for timing out loads
		bool didBail = false;
		
		Debug.Log ("trying to load file at " + www.url);
		
		// Unlike doDownload, this timeout counts total time, not time since the last progress.
		while (!www.isDone && !didBail) {  // once the www object has returned a result, we can exit the loop
			
			// are we taking too long?
			if (Time.timeSinceLevelLoad - startTime > timeout) {
				Debug.Log ("taking too long.. bailing");
				
				didBail = true;
				
				break;
			}
			
			// wait a bit before checking again, to give the loading a chance to do something
			yield return new WaitForSeconds(0.1f);
			
		}
		
		// A timeout and a server error are both reported as no connection.
		if (didBail) {
			//done trying to connect, shut down online services
			www.Dispose();
			Debug.Log ("boot: cannot connect to internet, shutting down online services");
			BBNotificationServer.instance.postNotification ("StartupDidBeginNewStep");
			
			failureAction ();
			
			yield break;
			
		}
		
		
		
		// did we get an error from the web server?
		if (www.error != null) {
			
			//done trying to connect, shut down online services
			www.Dispose();
			Debug.Log ("boot: cannot connect to internet, shutting down online services");
			BBNotificationServer.instance.postNotification ("StartupDidBeginNewStep");
			
			failureAction ();
			
			yield break;
			
		}
		
		www.Dispose();
		Debug.Log ("boot: internet connectivity detected, starting online services");
		BBNotificationServer.instance.postNotification ("StartupDidBeginNewStep");
		
		successAction ();
		
	}
	
}
