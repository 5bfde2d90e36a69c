/*
 * Makes an object float away. drift makes it fully opaque and waits driftStartDelay. beginDrift
 * then moves its local position from the origin to driftOffset over driftTime with an ease-in
 * curve, fading it to transparent when fadeOut is set. When the movement ends, the object is
 * passed to driftDidEndAction.
 */
using UnityEngine;
using System;

public class BBTextDrifter : MonoBehaviour {
	
	public Action<GameObject> driftDidEndAction;
	
	public float driftStartDelay = 1.0f;
	public Vector3 driftOffset = Vector3.zero;
	public float driftTime = 3.5f;
	public bool fadeOut = true;
    private Transform myTransform;
	
	public void drift() {
        this.myTransform = transform;
		Color newColor = this.GetComponent<Renderer>().material.color;
		newColor.a = 1f;
		this.GetComponent<Renderer>().material.color = newColor;

		BBAnimationHelper.playAfterDelay(this, driftStartDelay, beginDrift);
	}
	
	private void beginDrift() {
		Color theColor = this.GetComponent<Renderer>().material.color;
		
		// The drift always starts at the parent's origin, not at the object's current local
		// position.
		Vector3 start = Vector3.zero;
		Vector3 end = start + driftOffset;
		BBAnimationHelper.lerpMe(this, driftTime, (lerpValue) => {
            myTransform.localPosition = Vector3.Lerp(start, end, lerpValue);
			if (fadeOut) {
				theColor.a = Mathf.Lerp(1f, 0f, lerpValue);
				GetComponent<Renderer>().material.color = theColor;
			}
		}, () => {
			if (driftDidEndAction != null) {
				driftDidEndAction(this.gameObject); 
			}
		}, BBAnimationHelper.instance.easeIn);
	}
}
