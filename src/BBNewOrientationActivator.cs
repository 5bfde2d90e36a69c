/*
 * Shows or hides a target object, or only its direct children, by whether the screen is taller
 * than it is wide. It checks half a second after Start and again whenever the resolution-change
 * notification calls BBAdjustToNewResolution.
 */
using UnityEngine;

public class BBNewOrientationActivator : MonoBehaviour {

	public GameObject target;
	public bool targetChildren = false;

	public bool activeInLandscape = false;
	public bool activeInPortrait = true;

	// Use this for initialization
	void Start() {
		if (target == null) {
			target = gameObject;
		}

		BBNotificationServer.instance.addObserver(gameObject, "BBMoodDidChange");
		BBNotificationServer.instance.addObserver(gameObject, "BBAdjustToNewResolution");
		Invoke ("CheckOrientation", 0.5f);
	}

	bool isLandscape = false;

	public void CheckOrientation() {
		// An exactly square screen counts as landscape.
		if (Screen.height > Screen.width) {
			isLandscape = false;
		} else {
			isLandscape = true;
		}

		// If both flags are false, neither branch runs and the target's active state is left
		// untouched.
		if (activeInLandscape == true) {
			if (isLandscape == true) {
				setState(true);
			} else {
				setState(activeInPortrait);
			}
		} else if (activeInPortrait == true) {
			if (isLandscape == false) {
				setState(true);
			} else {
				setState(false);
			}
		}
	}

	public void BBAdjustToNewResolution() {
		CheckOrientation();
	}

	public void setState(bool state) {

		if (target == null) {
			return;
		}

		if (targetChildren == true) {
			for (int i = 0; i < target.transform.childCount; i++) {
				target.transform.GetChild(i).gameObject.SetActive(state);
			}
		} else {
			target.SetActive(state);
		}
	}

}
