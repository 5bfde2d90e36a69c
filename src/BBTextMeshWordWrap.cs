/*
 * Wraps text to wrapWidth by measuring the mesh itself. Each word is appended to the current line,
 * and if the rendered width then exceeds wrapWidth, the word starts a new line instead. Configured
 * tags are swapped for replacement strings before measuring and swapped back afterwards. The line
 * count and rendered height of the wrapped result are stored for layout.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class BBTextMeshWordWrap : BBTextMesh{
	public float wrapWidth;
	public float wrapHeight;
	public int lineCount;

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

		if (content == null || content.Length < 1) {
			content = "cannot find content.";
		}
		
		adjustFontSize();
		
		List<string> wrappedLines = new List<string>();
		wrappedLines.Add(string.Empty);
		int currentLine = 0;
		
		string result = content;
		string[] tagsToRemove = BBConfigManager.instance.stringArrayForKey("tags to trim");
		string[] tagsToReplace = BBConfigManager.instance.stringArrayForKey("tags to replace");
		// Replacing and restoring both require the two config arrays to have equal length.
		// Otherwise both steps are skipped after the error is logged.
		if (tagsToRemove.Length == tagsToReplace.Length) {
			for (int i = 0; i < tagsToRemove.Length; i++) {
				result = result.Replace(tagsToRemove[i], tagsToReplace[i]);
			}
		} else {
			Debug.LogError("'tags to trim' does not match 'tags to replace' - check the config!");
		}
		
		string[] words = result.Split(" "[0]);

		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < words.Length; i++) {
			if (i > 0) {
				sb.Append(" ");
			}
			sb.Append(words[i]);
			theMesh.text = sb.ToString();
			// The first word stays on the first line even if it is too wide. A word that starts a
			// new line is not measured until the next word joins it. Example: if "aa bb" fits but
			// "aa bb cc" does not, the lines are "aa bb" and "cc".
			if (meshWidth() <= wrapWidth || i == 0) {
				wrappedLines[currentLine] = theMesh.text;
			} else {
				currentLine++;
				sb.Remove(0, sb.Length);
				sb.Append(words[i]);
				wrappedLines.Add(sb.ToString());
			}
		}
		sb.Remove(0, sb.Length);
		for (int i = 0; i < wrappedLines.Count; i++) {
			if (i > 0) {
				sb.Append("\n");
			}
			sb.Append(wrappedLines[i]);
		}
		lineCount = wrappedLines.Count;
		for (int i = 0; i < tagsToRemove.Length && tagsToRemove.Length == tagsToReplace.Length; i++) {
			sb = sb.Replace(tagsToReplace[i], tagsToRemove[i]);
		}
		
		theMesh.text = sb.ToString();
		wrapHeight = meshHeight();
		this.gameObject.SendMessage("updateMeshDisplay", SendMessageOptions.DontRequireReceiver);
	}

}
