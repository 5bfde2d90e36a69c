using UnityEngine;
using System.Collections.Generic;

// Tells the orientation movers (BBOrientationAnimation) when the screen changes shape. isLandscape, isWide (a
// landscape screen of at least wideAspect, e.g. 16:9) and isTablet (a squarer screen, under tabletAspect, e.g.
// 4:3) follow the current screen, so movers can read them as they wake. When one of them changes, every mover
// hears orientationPreChange and orientationWillChange, then moveToLerp from 0 to 1 over changeTime, then
// orientationDidChange.
public class BBOrientationController : MonoBehaviour {

	public float changeTime = 0.5f;
	public float wideAspect = 1.7f;
	public float tabletAspect = 1.6f;

	static List<BBOrientationAnimation> movers = new List<BBOrientationAnimation>();
	string lastShape;

	static BBOrientationController sharedInstance = null;

	public static BBOrientationController instance {
		get {
			if (sharedInstance == null) {
				sharedInstance = FindObjectOfType(typeof(BBOrientationController)) as BBOrientationController;
				if (sharedInstance == null) {
					Debug.Log("Could not locate a BBOrientationController object. You have to have exactly one BBOrientationController in the scene.");
				}
			}
			return sharedInstance;
		}
	}

	public static void registerMover(BBOrientationAnimation mover) {
		if (!movers.Contains(mover)) {
			movers.Add(mover);
		}
	}

	public static void deregisterMover(BBOrientationAnimation mover) {
		movers.Remove(mover);
	}

	public bool isLandscape {
		get { return Screen.width > Screen.height; }
	}

	public bool isWide {
		get { return isLandscape && aspect() >= wideAspect; }
	}

	public bool isTablet {
		get { return aspect() < tabletAspect; }
	}

	// long side over short side
	float aspect() {
		return (float)Mathf.Max(Screen.width, Screen.height) / Mathf.Max(1, Mathf.Min(Screen.width, Screen.height));
	}

	string shape() {
		return isLandscape + " " + isWide + " " + isTablet;
	}

	void Start() {
		lastShape = shape();
	}

	void Update() {
		string currentShape = shape();
		if (currentShape == lastShape) {
			return;
		}
		lastShape = currentShape;

		List<BBOrientationAnimation> changing = new List<BBOrientationAnimation>(movers);
		foreach (BBOrientationAnimation mover in changing) {
			mover.orientationPreChange();
		}
		foreach (BBOrientationAnimation mover in changing) {
			if (mover != null) {
				mover.orientationWillChange();
			}
		}
		BBAnimationHelper.lerpMe(this, changeTime, (lerpValue) => {
			foreach (BBOrientationAnimation mover in changing) {
				if (mover != null) {
					mover.moveToLerp(lerpValue);
				}
			}
		}, () => {
			foreach (BBOrientationAnimation mover in changing) {
				if (mover != null) {
					mover.orientationDidChange();
				}
			}
		});
	}
}
