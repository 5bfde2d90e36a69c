/*
 * Base class for orientation-change animations: each instance registers with
 * BBOrientationController on Awake and deregisters when destroyed. Subclasses override the empty
 * hooks.
 */
using UnityEngine;

public class BBOrientationAnimation : MonoBehaviour {

	void Awake() {
		BBOrientationController.registerMover(this);
		setupAnimation();
	}

	void OnDestroy() {
		BBOrientationController.deregisterMover(this);
	}

	public virtual void setupAnimation() {
	}

	public virtual void orientationPreChange() {
	}

	public virtual void orientationWillChange() {
	}

	public virtual void moveToLerp(float lerpValue) {
	}

	public virtual void orientationDidChange() {
	}
}
