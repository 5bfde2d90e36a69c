// Stand-in for the Unity engine (UnityEngine.TextMesh): 3D text that keeps its settings and measures its lines. Not the real engine; see README.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Text shown by the object's MeshRenderer. Its size follows the same fixed advance as the UI text here: each
	/// character is half a font size wide, each line one font size high (times lineSpacing after the first); a
	/// font size is fontSize (or the font's own size when 0) pixels, at 10 pixels a unit, times characterSize.
	/// The renderer's bounds give this size (Renderer.bounds).
	/// </summary>
	[RequireComponent(typeof(MeshRenderer))]
	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; }
		public float characterSize { get; set; } = 1f;
		public float lineSpacing { get; set; } = 1f;
		public Color color { get; set; } = Color.white;

		// width and height of the text in local units
		internal Vector2 LocalSize()
		{
			// Widths use a fixed advance per character, not the font's glyph widths as Unity's do.
			string[] lines = (text ?? "").Split('\n');
			int longest = 0;
			foreach (string line in lines) longest = Math.Max(longest, line.Length);
			float pixels = fontSize > 0 ? fontSize : (font != null ? font.lineHeight : 16);
			float unit = pixels * 0.1f * characterSize;
			return new Vector2(longest * unit * 0.5f, unit * (1 + (lines.Length - 1) * lineSpacing));
		}
	}
}
