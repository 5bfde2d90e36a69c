/*
 * Sets the text on one line. When scaleWidth is positive, it steps the character size down by one
 * from startCharacterSize until the text fits. It then stores the resulting height in scaleHeight
 * and notifies any updateMeshDisplay receivers.
 */
using UnityEngine;

public class BBTextMeshWordScale : BBTextMesh {
    public float scaleWidth;
    public float scaleHeight;
	public int startCharacterSize = 10;
	
	public void refreshWrap() {
		setContent(theMesh.text);
	}
	
    public override void setContent(string content) {
        if (theMesh == null) {
            theMesh = GetComponent<TextMesh>();
        }
		if (theMesh == null) {
			Debug.Log("MESH IS NULL " + this.gameObject.name);
		}
		
		adjustFontSize();
		
		if (content == null || content.Length < 1) {
			content = "cannot find content.";
		}
		theMesh.text = content;
		
		theMesh.characterSize = startCharacterSize;
		if (scaleWidth > 0) {
			while (meshWidth() > scaleWidth) {
				theMesh.characterSize = theMesh.characterSize - 1;
			}
		}
		scaleHeight = meshHeight();
		this.gameObject.SendMessage("updateMeshDisplay", SendMessageOptions.DontRequireReceiver);
	}
}
