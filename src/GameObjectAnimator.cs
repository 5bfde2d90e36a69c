/*
 * Acts as the base for components that animate a GameObject in named groups; subclasses supply
 * setInstantly and animate. A static table maps each GameObject to its enabled animators and is
 * kept up to date by OnEnable and OnDisable. The static helpers look up that list to set a group
 * instantly, run it, or stop it. isToggleON remembers the last state a group was switched to, and
 * canDoAnimation compares it with the new call. animateObject counts every listed animator in a
 * shared counter and calls one completion when all have finished or been skipped.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class GameObjectAnimator : MonoBehaviour {

	public string groupName = "Default";
	public AnimateWhenType animateWhen;
	public float time = 1f;
	public float startDelay;
	public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	protected float overrideTime = -1f;

	protected bool isToggleON;
	protected GameObjectHandler handler;
	protected System.Action currentCallback;
	protected float originalTime = 1f;

	/// <summary>
	/// Group names are compared lowercased, and an empty name becomes "default".
	/// </summary>
	private void Awake() {
		if (groupName == string.Empty) {
			groupName = "Default";
		}
		groupName = groupName.ToLower();

		handler = GetComponent<GameObjectHandler>();
		// Adds a GameObjectHandler when none exists, so subclasses can rely on handler.
		if (handler == null) { handler = gameObject.AddComponent<GameObjectHandler>(); }

		originalTime = time;
	}

	private void OnEnable() {
		if (! objectAnimationTable.ContainsKey(gameObject)) { 
			objectAnimationTable[gameObject] = new List<GameObjectAnimator>(); 
		}
		if (! objectAnimationTable[gameObject].Contains(this)) {
			objectAnimationTable[gameObject].Add(this);
		}
	}

	private void OnDisable() {
		if (! objectAnimationTable.ContainsKey(gameObject)) { 
			return;
		}
		if (objectAnimationTable[gameObject].Contains(this)) {
			objectAnimationTable[gameObject].Remove(this);
		}
		// The entry is dropped when its last animator disables, so the helpers return at once for
		// that object.
		if (objectAnimationTable[gameObject].Count == 0) {
			objectAnimationTable.Remove(gameObject);
		}
	}

	//
	//	static variables and functions
	//

	private static Dictionary<GameObject, List<GameObjectAnimator>> objectAnimationTable = new Dictionary<GameObject, List<GameObjectAnimator>>();
	
	public static void setObjectGroups(GameObject obj) {
		List<string> groupsToToggle = new List<string>();
		groupsToToggle.Add("default");
		setObjectGroups(obj, groupsToToggle);
	}

	// sets the animations on the gameobject instantly for the given groups
	public static void setObjectGroups(GameObject obj, List<string> groupsToToggle) {
		if (! objectAnimationTable.ContainsKey(obj)) { return; }
		if (groupsToToggle == null) { return; }

		for(int i=0; i<groupsToToggle.Count; i++) {
			// The caller's list is lowercased in place. Animators whose group is not listed are
			// set to off.
			groupsToToggle[i] = groupsToToggle[i].ToLower();
		}

		foreach (GameObjectAnimator anim in objectAnimationTable[obj]) {
			bool toggleON = false;
			if (groupsToToggle != null) {
				toggleON = groupsToToggle.Contains(anim.groupName);
			}
			bool canDoAnimation = anim.canDoAnimation(toggleON);
			anim.isToggleON = toggleON;
			// Applies the same animateWhen rules as animating; e.g. a WhenGroupIsToggledON
			// animator that is already on is left as is.
			if (canDoAnimation) {
				anim.setInstantly();
			}
		}
	}

	// runs all of the animations on the gameobject
	public static void animateObject(GameObject obj) {
		animateObject(obj, delegate(){ }, true);
	}

	// runs all of the animations on the gameobject
	public static void animateObject(GameObject obj, System.Action completion) {
		animateObject(obj, completion, true);
	}

	// runs all of the animations on the gameobject with the specified toggle
	public static void animateObject(GameObject obj, System.Action completion, bool toggleON) {
		animateObject(obj, completion, toggleON, "default");
	}	

	// runs all of the animations on the gameobject with the specified toggle and group
	public static void animateObject(GameObject obj, System.Action completion, bool toggleON, string group, float overrideTime=-1f, bool doCallback=true) {
		if (! objectAnimationTable.ContainsKey(obj)) { return; }
		group = group.ToLower();

		CountInScope cis = new CountInScope();
		// The counter starts at every animator on the object, not only this group's. Each skipped
		// animator subtracts at once, and each started one subtracts on completion. With three
		// animators of which one runs, the loop leaves 1 and completion fires when that one ends;
		// if none run, it fires synchronously.
		cis.count = objectAnimationTable[obj].Count;
		cis.completion = completion;
		cis.overrideTime = overrideTime;
		foreach (GameObjectAnimator anim in objectAnimationTable[obj]) {
			bool canDoAnimation = anim.canDoAnimation(toggleON);
			if (group == anim.groupName) {
				// Decides whether a running animation in this group is stopped before isToggleON
				// changes. This matters for an animator that will not restart, e.g. a
				// WhenGroupIsToggledON animator receiving an off call.
				if (anim.isOppositeAnimation(toggleON)) {
					anim.stopAnimation(doCallback);
				}
				anim.isToggleON = toggleON;
			}
			if (! canDoAnimation || group != anim.groupName) {
				cis.count -= 1;
				if (cis.count == 0) {
					if (cis.completion != null) { 
						cis.completion(); 
					}
					break;
				}
				continue;
			}
			// Stopping with doCallback fires the callback of an earlier run, so that run's counter
			// still completes before this one replaces it.
			anim.stopAnimation(doCallback);
			anim.currentCallback = delegate() {
				anim.currentCallback = null;
				cis.count -= 1;
				if (cis.count == 0 && cis.completion != null) { 
					cis.completion(); 
				}
			};
			BBAnimationHelper.playAfterDelay(anim, anim.startDelay, delegate() {
				// The override applies to this run only; time returns to originalTime on
				// completion or in stopAnimation.
				if (cis.overrideTime >= 0f) {
					anim.time = cis.overrideTime;
				}
				anim.animate(delegate() {
					anim.time = anim.originalTime;
					anim.currentCallback();
				});
			});
		}
	}

	public static void stopObjectAnimation(GameObject obj, string group, bool doCallback=true) {
		if (! objectAnimationTable.ContainsKey(obj)) { return; }
		group = group.ToLower();

		foreach (GameObjectAnimator anim in objectAnimationTable[obj]) {
			if (group == anim.groupName) {
				anim.stopAnimation(doCallback);
			}
		}
	}

	//
	//	end static variables and functions
	//

	public bool canDoAnimation(bool toggleON) {
		// WhenGroupIsToggled runs only when toggleON differs from the stored state, so calling ON
		// twice animates once, while Always runs on every call.
		return animateWhen == AnimateWhenType.Always ||
			(animateWhen == AnimateWhenType.AlwaysWhenGroupIsCalledON && toggleON == true) ||
			(animateWhen == AnimateWhenType.AlwaysWhenGroupIsCalledOFF && toggleON == false) ||
			(animateWhen == AnimateWhenType.WhenGroupIsToggled && isToggleON != toggleON) ||
			(animateWhen == AnimateWhenType.WhenGroupIsToggledON && isToggleON == false && toggleON == true) ||
			(animateWhen == AnimateWhenType.WhenGroupIsToggledOFF && isToggleON == true && toggleON == false);
	}

	public bool isOppositeAnimation(bool toggleON) {
		return animateWhen == AnimateWhenType.Always ||
			(animateWhen == AnimateWhenType.AlwaysWhenGroupIsCalledON && toggleON == false) ||
			(animateWhen == AnimateWhenType.AlwaysWhenGroupIsCalledOFF && toggleON == true) ||
			(animateWhen == AnimateWhenType.WhenGroupIsToggled) ||
			(animateWhen == AnimateWhenType.WhenGroupIsToggledON && toggleON == false) ||
			(animateWhen == AnimateWhenType.WhenGroupIsToggledOFF && toggleON == true);
	}

	public void stopAnimation(bool doCallback=true) {
		// Cancels every coroutine on this component, including a pending start delay. The stored
		// callback is cleared before it is invoked, so it runs at most once.
		StopAllCoroutines();
		time = originalTime;
		if (doCallback && currentCallback != null) {
			System.Action callback = currentCallback;
			currentCallback = null;
			callback();
		}
		else {
			currentCallback = null;
		}
	}

	public virtual void setInstantly() {
		// The base versions only log; animate also completes after time seconds.
		Debug.LogWarning("GameObjectAnimator setInstantly() test successful in " + gameObject.name);
	}

	public virtual void animate(System.Action completion) {
		BBAnimationHelper.playAfterDelay(this, time, delegate() {
			Debug.LogWarning("GameObjectAnimator animate() test successful in " + gameObject.name);
			completion();
		});
	}

	private class CountInScope {
		public int count;
		public System.Action completion;
		public float overrideTime;
	}
}
