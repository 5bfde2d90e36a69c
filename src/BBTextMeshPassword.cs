/*
 * Shows text as a row of asterisks of the same length and keeps the real text in rawContent. When
 * scaleWidth is positive, it steps the character size down by one from startCharacterSize until
 * the masked row fits.
 */
using UnityEngine;
using System.Text;

public class BBTextMeshPassword : BBTextMesh {
    public float scaleWidth;
    public float scaleHeight;
	public string rawContent;
	public int startCharacterSize = 10;
	
	/// <summary>
	/// Uses rawContent because the mesh holds only the asterisks.
	/// </summary>
	public void refreshWrap() {
		setContent(rawContent);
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
			// An empty value is masked as 20 asterisks, the length of this placeholder.
			content = "cannot find content.";
		}
		
		rawContent = content;
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < rawContent.Length; i++) {
			sb.Append("*");
		}
		theMesh.text = sb.ToString();
		
		theMesh.characterSize = startCharacterSize;
		if (scaleWidth > 0) {
			while (meshWidth() > scaleWidth) theMesh.characterSize = theMesh.characterSize - 1;
		}
		scaleHeight = meshHeight();
	}
}
