/*
 * Activating the target first lets a text that was never active run Awake before setContent uses
 * its mesh.
 */
using UnityEngine;

public class BBTextSetter : MonoBehaviour {
	public BBTextMesh myText;

	public void setContent(string content) {
		myText.gameObject.SetActive(true);
		myText.setContent(content);
	}
}
