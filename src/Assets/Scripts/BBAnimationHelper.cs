/*
 * Runs timed tweens and delayed callbacks as Unity coroutines, and turns strings into transition
 * enum values. The instance getter finds the one helper component in the scene and caches it.
 * Every lerpMe overload ends in doStandardLerp. That coroutine runs on the caller's MonoBehaviour,
 * or on the helper when the caller passes none, so it follows the lifetime of that host. The curve
 * fields shape the 0..1 progress that is handed to each tween callback. playOnNextInputEvent adds
 * a notifier component to the helper's own GameObject.
 */
using UnityEngine;
using System.Collections;
using System;

public class BBAnimationHelper : MonoBehaviour {
	
	static BBAnimationHelper sharedInstance=null;

	public static BBAnimationHelper instance {
		get {
			// The scene is searched only while nothing is cached. If no helper exists, a message
			// is logged and null is returned, and the search runs again on the next access.
			if (sharedInstance == null) {
				
				sharedInstance = FindObjectOfType (typeof(BBAnimationHelper)) as BBAnimationHelper;
				
				if (sharedInstance == null) {
					Debug.Log ("Could not locate a BBAnimationHelper object. You have to have exactly one BBAnimationHelper in the scene.");
				} 
				
			}
			return sharedInstance;
		}
		
	} 
	
	/// <summary>
	/// These curves are never assigned here, so their shapes come from serialized inspector data.
	/// The overloads below choose among them as defaults.
	/// </summary>
	public AnimationCurve linear;
	public AnimationCurve easeInEaseOut;
	public AnimationCurve easeIn;
	public AnimationCurve easeOut;
	public AnimationCurve overshoot;
	public AnimationCurve ring;
	public AnimationCurve massiveOvershoot;
	public AnimationCurve flash;

	/// <summary>
	/// Passing a null script makes the helper's own component host the coroutine.
	/// </summary>
	public static Coroutine lerpMe(float time, Action<float> lerpAction) {

		return lerpMe (null, time, lerpAction, null);
		
	} 
	
	public static Coroutine lerpMe(float time, Action<float> lerpAction, Action completion) {
		
		return lerpMe (null, time, lerpAction, completion);
		
	} 

	/// <summary>
	/// Without a completion the curve is always linear. The overload that takes a completion
	/// defaults to easeInEaseOut instead.
	/// </summary>
	public static Coroutine lerpMe(MonoBehaviour script, float time, Action<float> lerpAction) {
		
		if (script == null) {
			return instance.StartCoroutine (doStandardLerp (time, lerpAction,null,instance.linear));
		} else {
			return script.StartCoroutine (doStandardLerp (time, lerpAction,null,instance.linear));
		}
		
	} 

	public static Coroutine lerpMe(MonoBehaviour script, float time, Action<float> lerpAction, Action completion) {
		
		return lerpMe (script, time, lerpAction, completion, instance.easeInEaseOut);
		
	}

	public static Coroutine lerpMe(MonoBehaviour script, float time, Action<float> lerpAction, Action completion, AnimationCurve shape) {
		
		if (script == null) {
			return instance.StartCoroutine (doStandardLerp (time, lerpAction,completion,shape));
		} else {
			return script.StartCoroutine (doStandardLerp (time, lerpAction,completion,shape));
		}
		
	} 
	
	/// <summary>
	/// Unity runs a coroutine up to its first yield inside StartCoroutine. So the first callback,
	/// or the whole zero-time case, happens before lerpMe returns.
	/// </summary>
	public static IEnumerator doStandardLerp(float time, Action<float> lerpAction, Action completion, AnimationCurve shape) {

		// With a zero duration the tween jumps to the curve's value at 1 and completes at once,
		// without waiting a frame.
		if (time == 0) {
			lerpAction (shape.Evaluate(1));

			if (completion != null) {
				completion();
			}

			yield break;
		
		}

		float fStartTime = Time.time; 
		float fLerpLength = time;
		// Progress is computed before the loop so the first pass runs. Time.time does not change
		// within a frame, so the first callback gets the curve at 0.
		float fCurrLerp = (Time.time - fStartTime) / fLerpLength; 
		
		// The loop leaves only after a pass in which progress already went past 1. For example,
		// time 0.5 and a frame 0.52 s in gives 1.04, so the curve's behaviour past its last key
		// decides the final value.
		while (fCurrLerp <= 1){
			
			fCurrLerp = (Time.time - fStartTime) / fLerpLength;
			lerpAction(shape.Evaluate(fCurrLerp)); 
			yield return null; 
			
		} 

		if (completion != null) {
			completion();
		}


	}

	public static Coroutine playOnNextFrame(MonoBehaviour script, Action completion) {

		return script.StartCoroutine(oneFrame(completion));
	
		
	} 

	/// <summary>
	/// Yielding null waits exactly one frame before the completion runs.
	/// </summary>
	public static IEnumerator oneFrame(Action completion) {

		yield return null;
		completion ();

	
	}

	public static Coroutine playAfterDelay(MonoBehaviour script, float delay, Action completion) {

		// Delays up to 0.001 s run the completion synchronously and return null instead of a
		// Coroutine, so the caller gets nothing to stop.
		if (delay <= 0.001f) {
			completion ();
			return null;
		}

		return script.StartCoroutine(afterDelay(delay, completion));
	}

	/// <summary>
	/// Each call adds a fresh notifier that listens to key presses only and is flagged
	/// destroyOnComplete.
	/// </summary>
	public static void playOnNextInputEvent(Action completion) {
	
		BBInputEventNotifier notifier = instance.gameObject.AddComponent<BBInputEventNotifier> ();

		notifier.notifyOnKeyDown = true;
		notifier.notifyOnMouseDown = false;
		notifier.notifyOnTouchDown = false;
		notifier.destroyOnComplete = true;
		notifier.completionAction = completion;

	}

	/// <summary>
	/// WaitForSeconds counts scaled game time.
	/// </summary>
	public static IEnumerator afterDelay(float delay, Action completion) {

		yield return new WaitForSeconds (delay);
		completion ();


	}

	/// <summary>
	/// Values outside 0..1 extrapolate. For example, start 10, end 20 and lerpValue 1.2 give 22,
	/// which overshoot curves rely on.
	/// </summary>
	public static float lerpNoClamp(float start, float end, float lerpValue) {
	
		float diff = end - start;

		float offset = diff * lerpValue; 
		
		return start + offset;

	}

	public static Vector3 lerpNoClamp(Vector3 start, Vector3 end, float lerpValue) {

		return new Vector3 (lerpNoClamp (start.x, end.x, lerpValue), lerpNoClamp (start.y, end.y, lerpValue), lerpNoClamp (start.z, end.z, lerpValue));

	}

	/// <summary>
	/// Matching is exact and case-sensitive. Null or any unknown string falls through to
	/// moveInMoveOutTapOverride.
	/// </summary>
	public static BBTransitionStyle transitionStyleWithString(string aString) {
	
		if (aString == "moveIn") {
			return BBTransitionStyle.moveIn;
		}

		if (aString == "moveInMoveOut") {
			return BBTransitionStyle.moveInMoveOut;
		}

		if (aString == "moveInMoveOutOnTap") {
			return BBTransitionStyle.moveInMoveOutOnTap;
		}

		return BBTransitionStyle.moveInMoveOutTapOverride;

	}

	/// <summary>
	/// Null or any unmatched string yields none.
	/// </summary>
	public static BBTransitionType transitionTypeWithString(string aString) {
	
		if (aString == "fromBottom") {
			return BBTransitionType.fromBottom;
		}

		if (aString == "fromLeft") {
			return BBTransitionType.fromLeft;
		}

		if (aString == "fromTop") {
			return BBTransitionType.fromTop;
		}

		if (aString == "fromRight") {
			return BBTransitionType.fromRight;
		}

		if (aString == "fadeIn") {
			return BBTransitionType.fadeIn;
		}

		if (aString == "pop") {
			return BBTransitionType.pop;
		}


		return BBTransitionType.none;

	}

}
