using UnityEngine;

public class AutoRotate : MonoBehaviour 
{
	public float speed;
	// Use this for initialization
	void Awake () 
	{
		transform.Rotate(0, 0, Random.Range(0f, 360f));
	}
	
	// Update is called once per frame
	void Update () 
	{
		transform.Rotate(0, 0, speed * Time.deltaTime);
	}
}
