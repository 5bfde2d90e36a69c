/*
 * Shows or hides a target object, or each of its direct children, from the skin mode stored in
 * PlayerPrefs and the device and orientation flags on BBOrientationController.instance.
 * setupAnimation makes the target default to this object, destroys the object when none of the
 * four orientation flags is set, and then applies the current state. orientationWillChange runs
 * the checks in a fixed order: skin, wide screen, desktop, tablet orientation, then phone
 * portrait. The first check that matches activates the target, and if none match it is hidden.
 */
using UnityEngine;

public class BBOrientationActivator : BBOrientationAnimation {

	public GameObject target;
	public bool targetChildren = false;

	public bool activeInLandscape = false;
	public bool activeInNonTabletPortrait = false;
	public bool activeInWideLandscape = false;

	public bool activeInPortrait = true;

	public bool activeInNormal = true;
	public bool activeInRetro = true;

	public override void setupAnimation() {

		if (target == null) {
			target = gameObject;
		}

		if (activeInLandscape == false && activeInPortrait == false && activeInNonTabletPortrait == false && activeInWideLandscape == false) {
			Destroy(gameObject);
		}

		orientationWillChange();
	}

	public override void orientationWillChange() {
		bool canShow = true;
		
		// Skin mode 0 is governed by activeInNormal, and any other stored value by activeInRetro.
		if (PlayerPrefs.GetInt("BBSkinMode", 0) == 0) {
			if (activeInNormal == false) {
				canShow = false;
			}
		} else {
			if (activeInRetro == false) {
				canShow = false;
			}
		}
		
		if (canShow == false) {
			setState (false);
			return;
		}

		if (BBOrientationController.instance.isWide && activeInWideLandscape == true) {
			setState(true);
			return;
		}

		//Desktop players treat wide landscape the same as landscape.
		if (Application.platform == RuntimePlatform.OSXPlayer ||
		    Application.platform == RuntimePlatform.WindowsPlayer ||
		    Application.platform == RuntimePlatform.LinuxPlayer) {
			if (activeInLandscape == true || activeInWideLandscape == true) {
				setState (true);
				return;
			}
		}

		if (BBOrientationController.instance.isTablet) {
			if (BBOrientationController.instance.isLandscape) {
				if (activeInLandscape == true) {
					setState (true);
					return;
				}
			} else {
				if (activeInPortrait == true) {
					setState (true);
					return;
				}
			}
		} else {
			// A phone in landscape has no flag of its own, so it is only shown through the wide or
			// desktop checks above.
			if (BBOrientationController.instance.isLandscape == false) {
				if (activeInNonTabletPortrait == true) {
					setState (true);
					return;
				}
			}
		}

		setState (false);
	}

	public void setState(bool state) {

		// Only direct children are toggled, and the target's own active state is left unchanged.
		if (targetChildren == true) {
			for (int i = 0; i < target.transform.childCount; i++) {
				target.transform.GetChild(i).gameObject.SetActive(state);
			}
		} else {
			target.SetActive(state);
		}
	}

}
