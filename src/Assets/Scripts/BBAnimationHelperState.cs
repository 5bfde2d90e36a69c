/*
 * Stores two public vectors, a position and a scale, with no logic.
 */
using UnityEngine;

public class BBAnimationHelperState : MonoBehaviour {
	
	public Vector3 originalPosition;
	public Vector3 originalScale;

}
