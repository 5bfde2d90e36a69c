/*
 * Wraps a TextMesh with the game's font and size rules. Awake records the mesh's starting
 * character size and applies the default font. setContent reapplies the global size adjustment
 * before setting the text, then notifies any updateMeshDisplay receivers, and the width and height
 * helpers measure the rendered text.
 */
using UnityEngine;

// This is the base mesh for game text.

public class BBTextMesh : MonoBehaviour {
	public TextMesh theMesh;
	public bool autoSetFont = true;
	float originalFontSize = 7f;
	
	void Awake() {
		if (theMesh == null) {
			theMesh = GetComponent<TextMesh>();
		}
		// This replaces the default of 7, so adjustFontSize offsets from the size set on the
		// TextMesh. Example: a size of 7 with an adjustment of 1 gives 8.
		originalFontSize = theMesh.characterSize;
		if (this.autoSetFont) {
			this.setFont(BBFontController.instance.defaultFont);
		}
	}
	
	public virtual void setContent(string content) {
		adjustFontSize();
		theMesh.text = content;
		this.gameObject.SendMessage("updateMeshDisplay", SendMessageOptions.DontRequireReceiver);
	}
	
	public virtual void setFont(Font theFont) {
		theMesh.font = theFont;
		theMesh.GetComponent<Renderer>().material = theMesh.font.material;
		// Each font's line spacing comes from a config key formed from "font linespacing " plus
		// the font name in lower case. A value of zero or less falls back to the controller's
		// spacing.
		float linespacing = BBConfigManager.instance.floatForKey("font linespacing " + theFont.name.ToLower());
		if (linespacing > 0) {
			theMesh.lineSpacing = linespacing;
		} else {
			theMesh.lineSpacing = BBFontController.instance.lineSpacing;
		}
	}
	
	public void adjustFontSize() {
		theMesh.characterSize = originalFontSize + BBFontController.instance.currentFontAdjust;
	}
	
	public void setAlpha(float alpha) {
		Color newColor = theMesh.color;
		newColor.a = alpha;
		theMesh.color = newColor;
	}

	public float meshWidth() {
		// Dividing the world bounds by the world scale gives the size in local units. Example:
		// bounds 4 wide at scale 2 give 2.
		return theMesh.GetComponent<Renderer>().bounds.size.x / this.transform.lossyScale.x;
	}	

	public float meshHeight() {
		return theMesh.GetComponent<Renderer>().bounds.size.y / this.transform.lossyScale.y;
	}	

}
