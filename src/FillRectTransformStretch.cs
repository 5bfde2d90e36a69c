/*
 * Keeps the object's local x and y scale equal to its RectTransform's width and height, in edit
 * mode as well. LateUpdate compares the rect with the one last applied and rescales whenever it
 * changes, retrying the lookup in Awake if the reference is missing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FillRectTransformStretch : ResolutionAdjustment {

	public RectTransform rectTransform;
	private Rect currentRect;

	void Awake() {
		if (rectTransform == null) {
			rectTransform = GetComponent<RectTransform>();
		}
		if(rectTransform == null) {
		  Debug.LogWarning("FillRectTransformStretch can't initialise the RectTransform for GameObject: " + gameObject.name);
		}
	}

	public override void BBAdjustToNewResolution() {
		currentRect = rectTransform.rect;
		transform.localScale = new Vector3(currentRect.width, currentRect.height, transform.localScale.z);
	}

	void LateUpdate() {
		if (rectTransform == null) {
			Awake();
		}
	    if(currentRect != rectTransform.rect){
	      BBAdjustToNewResolution();
	    }
	}
}
