/*
 * Drives a loading slider and shows or hides a panel in response to notifications whose names
 * match the public handlers below. Each startup step nudges the slider forward by stepSize, and a
 * finished cloud download fills it to 1 and then hides the panel. bootstrap must run before any
 * handler, because it caches the Slider that all of them read.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingPanel : MonoBehaviour {
	public GameObjectHandler panelHandler;
	Slider slider;
	public float stepSize = 0.1f;
	public string animationGroup = "Default";

	public void bootstrap(){
		slider = GetComponent<Slider>();
		slider.value = 0;
		BBNotificationServer.instance.addObserver(gameObject, "BBCloudDownloadDidBegin");
		BBNotificationServer.instance.addObserver(gameObject, "BBCloudDownloadDidComplete");
		BBNotificationServer.instance.addObserver(gameObject, "BBShowLoadingPanel");
		BBNotificationServer.instance.addObserver(gameObject, "BBHideLoadingPanel");
		BBNotificationServer.instance.addObserver(gameObject, "StartupDidBeginNewStep");
	}

	public void StartupDidBeginNewStep(){
		BBShowLoadingPanel();
		float start = slider.value;
		StopAllCoroutines();
		// The value only ever rises, so a step never pulls back progress already made; for
		// example, start 0.3 with stepSize 0.1 reaches 0.4 by the end of the animation.
		BBAnimationHelper.lerpMe(this, 0.5f, delegate(float t) {
			float value = start+stepSize*t;
			if(value > slider.value){
				slider.value = value;
			}
		});
	}

	public void BBShowLoadingPanel(){
		if(panelHandler != null){
			panelHandler.runAnimations(animationGroup, true, true);
		}
	}

	public void BBHideLoadingPanel(){
		if(panelHandler != null){
			panelHandler.runAnimations(animationGroup, false, true);
		}
	}

	public void BBCloudDownloadDidBegin(){
		BBShowLoadingPanel();
	}

	public void BBCloudDownloadDidComplete(){
		float start = slider.value;
		BBAnimationHelper.lerpMe(this, 0.5f, delegate(float t) {
			slider.value = start+(1-start)*t;
		});
		// The hide waits the same 0.5 s as the fill, so it starts as the slider reaches 1.
		BBAnimationHelper.playAfterDelay(this, 0.5f, BBHideLoadingPanel);
	}
}
