using UnityEngine;

public class BBSpinner : MonoBehaviour {
	public float speed = -10;
	
	// Update is called once per frame
	void Update () {
			
	
		// Scaled by deltaTime, so speed is degrees per second. The negative default spins
		// clockwise on screen.
		transform.Rotate (Vector3.forward, speed*Time.deltaTime);
		
	}
}
