/*
 * Maps a transform's world position to viewport coordinates centred on the screen, so the centre
 * is (0,0) and on-screen points lie from -0.5 to 0.5. The camera is found on the object or its
 * nearest ancestor, falling back to Camera.main.
 */
using UnityEngine;

public class ViewportLocation : MonoBehaviour {

	public Camera myCamera;

	public Vector3 getViewportLocation () {

		// The camera found here is kept, so later calls skip the search.
		if (myCamera == null) {
			myCamera = findCamera(transform);
		}

		Vector3 result = myCamera.WorldToViewportPoint(transform.position);
		// For example, a viewport point of (0.75, 0.5) becomes (0.25, 0).
		result.x -= 0.5f;
		result.y -= 0.5f;
		result.z = 0;

		return result;
	}

	public static Camera findCamera(Transform trans) {

		if (trans.gameObject.GetComponent<Camera>() != null) {
			return trans.gameObject.GetComponent<Camera>();
		}

		if (trans.parent == null) {
			return Camera.main;
		}

		return findCamera(trans.parent);
	}

	public static Vector3 viewportLocationFromTransform(Transform theTransform) {
		Camera theCamera = findCamera(theTransform);
		
		Vector3 result = theCamera.WorldToViewportPoint(theTransform.position);
		result.x -= 0.5f;
		result.y -= 0.5f;
		result.z = 0;
		
		return result;
	}
}
