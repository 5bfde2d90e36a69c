/*
 * Shows the config string stored under key on myMesh each time updateDisplay is called.
 */
using UnityEngine;

public class BBTextMeshLocalizer : MonoBehaviour {
	public BBTextMesh myMesh;
	public string key;
	
	public void updateDisplay() {
		myMesh.setContent(BBConfigManager.instance.stringForKey(key));
	}
}
