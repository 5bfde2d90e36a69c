using UnityEngine;
using System;

// Runs completionAction on the next key, mouse or touch press it is set to notice (added by BBAnimationHelper.playOnNextInputEvent).
public class BBInputEventNotifier : MonoBehaviour {

	public bool notifyOnKeyDown;
	public bool notifyOnMouseDown;
	public bool notifyOnTouchDown;
	public bool destroyOnComplete;
	public Action completionAction;

	void Update() {
		if (!inputDidHappen()) {
			return;
		}
		if (completionAction != null) {
			completionAction();
		}
		if (destroyOnComplete) {
			Destroy(this);
		}
	}

	bool inputDidHappen() {
		if (notifyOnKeyDown && Input.anyKeyDown) {
			return true;
		}
		if (notifyOnMouseDown && Input.GetMouseButtonDown(0)) {
			return true;
		}
		if (notifyOnTouchDown) {
			for (int i = 0; i < Input.touchCount; i++) {
				if (Input.GetTouch(i).phase == TouchPhase.Began) {
					return true;
				}
			}
		}
		return false;
	}
}
