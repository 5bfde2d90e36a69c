/*
 * From Start on, listens for the ChangeFacebookLoadingText notification and forwards the text it
 * carries to myMesh.
 */
using UnityEngine;


public class BBTextMeshChanger : MonoBehaviour {
	public BBTextMesh myMesh;
	
	
	
	public void Start() {
		BBNotificationServer.instance.addObserver(this.gameObject,"ChangeFacebookLoadingText");
	}
	
	public void ChangeFacebookLoadingText(string  content) {
		Debug.Log ("change facebook loading text!!!!!!! " + content);
		myMesh.setContent(content);
	}
	
	
}
