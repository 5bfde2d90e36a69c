/*
 * Sets the application's target frame rate once, on Awake, from the inspector value.
 */
using UnityEngine;

public class FPSCap : MonoBehaviour {
	private float oldTime;
	private float theDeltaTime;
	private float curTime;
	private float timeTaken;
	
	public int frameRate = 30; // Target fps

	void Awake() {
		Application.targetFrameRate = frameRate;
	}

	void Start() {

	}

	void LateUpdate() {
	}
}
