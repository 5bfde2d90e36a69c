using UnityEngine;

[ExecuteInEditMode]
public class PixelPerfectCamera : MonoBehaviour {

    private Camera camera;

    void Awake()
    {
        camera = GetComponent<Camera>();
    }

	// Update is called once per frame
	void Update () 
    {
        camera.orthographicSize = Screen.height / 200f;
        
	}
}
