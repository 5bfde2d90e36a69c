/*
 * Starts the app in two phases. Start keeps the screen awake, instantiates the build config,
 * listens for "BBCloudControllerDidLoad" and bootstraps the pre-cloud objects. The cloud
 * notification bootstraps the post-cloud objects, posts "BBBootstrapDidFinish" and restores the
 * normal sleep setting.
 */
using UnityEngine;

public class BBBootstrapper : MonoBehaviour {
	
	public GameObject[] preCloudObjects;
	public GameObject[] postCloudObjects;
	
	public GameObject buildTimeConfig;
	
	void Start () {
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Instantiate (buildTimeConfig);
		
		BBNotificationServer.instance.addObserver (gameObject, "BBCloudControllerDidLoad");
		
		//Load non-cloud dependent code
		for(int i=0;i<preCloudObjects.Length;i++){
			// DontRequireReceiver lets objects without a bootstrap method pass silently.
			preCloudObjects[i].SendMessage("bootstrap",SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public void BBCloudControllerDidLoad(){
		//Load cloud dependent code
		for(int i=0;i<postCloudObjects.Length;i++){
			postCloudObjects[i].SendMessage("bootstrap",SendMessageOptions.DontRequireReceiver);
		}
		BBNotificationServer.instance.postNotification ("BBBootstrapDidFinish");
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}
}
