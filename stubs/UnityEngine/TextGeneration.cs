// Stand-in for the Unity engine (UnityEngine TextGenerator, TextGenerationSettings, UIVertex, UILineInfo, UICharInfo; UnityEngine.UI.VertexHelper): the text mesh path. Not the real engine; see README.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	[Serializable]
	public struct UIVertex
	{
		public Vector3 position;
		public Vector3 normal;
		public Vector4 tangent;
		public Color32 color;
		public Vector2 uv0;
		public Vector2 uv1;
		public Vector2 uv2;
		public Vector2 uv3;
		public static UIVertex simpleVert = new UIVertex { position = Vector3.zero, normal = Vector3.back, tangent = new Vector4(1, 0, 0, -1), color = new Color32(255, 255, 255, 255) };
	}

	public struct UILineInfo
	{
		public int startCharIdx;
		public int height;
		public float topY;
		public float leading;
	}

	public struct UICharInfo
	{
		public Vector2 cursorPos;
		public float charWidth;
	}

	public struct TextGenerationSettings
	{
		public Font font;
		public Color color;
		public int fontSize;
		public float lineSpacing;
		public bool richText;
		public float scaleFactor;
		public FontStyle fontStyle;
		public TextAnchor textAnchor;
		public bool alignByGeometry;
		public bool resizeTextForBestFit;
		public int resizeTextMinSize;
		public int resizeTextMaxSize;
		public bool updateBounds;
		public VerticalWrapMode verticalOverflow;
		public HorizontalWrapMode horizontalOverflow;
		public Vector2 generationExtents;
		public Vector2 pivot;
		public bool generateOutOfBounds;
	}

	/// <summary>
	/// Lays text out with a fixed advance: every character is half the font size wide and one font size high, lines
	/// are one font size high (times lineSpacing). Lines break at '\n' and, when wrapping, at the last space before the
	/// extents' width (inside a word that fills a line on its own). Positions are relative to the pivot of a rect of
	/// generationExtents, aligned by textAnchor. Every character of the string gets one quad (verts[4*i..4*i+3]:
	/// top-left, top-right, bottom-right, bottom-left); with richText, Unity's tags (b, i, size, color, material, quad)
	/// get zero-width quads, except a quad tag whose first character is a box of its size. The "font atlas" holds glyph
	/// c in the column uv0.x = c/65536 (a quad with no glyph has uv0 = 0), and uv1.x counts the '\n's before the
	/// character: what a mesh shows can be read back from it (EngineHost.VisibleTexts).
	/// </summary>
	public sealed class TextGenerator
	{
		internal const float AtlasColumns = 65536f;
		static readonly Regex unityTag = new Regex(@"\G<(/?)(b|i|size|color|material|quad)(?:=(""[^""]*""|[^\s/>]+))?((?:\s+\w+=(?:""[^""]*""|[^\s/>]+))*)\s*/?>");
		static readonly Regex attribute = new Regex(@"(\w+)=(""[^""]*""|[^\s/>]+)");

		readonly List<UIVertex> m_Verts = new List<UIVertex>();
		readonly List<UICharInfo> m_Chars = new List<UICharInfo>();
		readonly List<UILineInfo> m_Lines = new List<UILineInfo>();
		float m_Width, m_Height;
		Rect m_Extents;

		public TextGenerator() { }
		public TextGenerator(int initialCapacity) { }

		public IList<UIVertex> verts { get { return m_Verts; } }
		public IList<UICharInfo> characters { get { return m_Chars; } }
		public IList<UILineInfo> lines { get { return m_Lines; } }
		public int vertexCount { get { return m_Verts.Count; } }
		public int characterCount { get { return m_Chars.Count; } }
		public int characterCountVisible { get { int n = 0; foreach (UICharInfo c in m_Chars) if (c.charWidth > 0) n++; return n; } }
		public int lineCount { get { return m_Lines.Count; } }
		public Rect rectExtents { get { return m_Extents; } }
		public int fontSizeUsedForBestFit { get; private set; }
		public void Invalidate() { m_Verts.Clear(); m_Chars.Clear(); m_Lines.Clear(); }

		/// <summary>Width of the widest line when nothing wraps.</summary>
		public float GetPreferredWidth(string str, TextGenerationSettings settings)
		{
			settings.horizontalOverflow = HorizontalWrapMode.Overflow;
			Populate(str, settings);
			return m_Width;
		}
		/// <summary>Height of the lines, wrapped at the settings' width.</summary>
		public float GetPreferredHeight(string str, TextGenerationSettings settings)
		{
			Populate(str, settings);
			return m_Height;
		}
		public bool PopulateWithErrors(string str, TextGenerationSettings settings, GameObject context) { return Populate(str, settings); }

		public bool Populate(string str, TextGenerationSettings settings)
		{
			Invalidate();
			str = str ?? string.Empty;
			int n = str.Length;
			float scale = settings.scaleFactor > 0 ? settings.scaleFactor : 1f;
			float baseSize = settings.fontSize > 0 ? settings.fontSize : settings.font != null && settings.font.fontSize > 0 ? settings.font.fontSize : 14;
			fontSizeUsedForBestFit = (int)baseSize;
			float spacing = settings.lineSpacing;

			// Each character's size, advance, colour, and whether it is markup / a quad box
			float[] size = new float[n], advance = new float[n];
			Color32[] colour = new Color32[n];
			bool[] markup = new bool[n], box = new bool[n];
			List<float> sizes = new List<float> { baseSize };
			List<Color32> colours = new List<Color32> { settings.color };
			Dictionary<string, int> open = new Dictionary<string, int>();
			for (int i = 0; i < n;)
			{
				Match m = settings.richText && str[i] == '<' ? unityTag.Match(str, i) : Match.Empty;
				if (m.Success && IsValidTag(str, m, open))
				{
					bool closing = m.Groups[1].Value == "/";
					string name = m.Groups[2].Value, value = Unquote(m.Groups[3].Value);
					for (int k = i; k < i + m.Length; k++) { markup[k] = true; size[k] = sizes[sizes.Count - 1]; colour[k] = colours[colours.Count - 1]; }
					if (name == "quad")
					{
						float boxSize = size[i];
						foreach (Match a in attribute.Matches(m.Groups[4].Value))
							if (a.Groups[1].Value == "size") float.TryParse(Unquote(a.Groups[2].Value), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out boxSize);
						box[i] = true; size[i] = boxSize; advance[i] = boxSize * scale;
					}
					else if (name == "size")
					{
						if (closing) { if (sizes.Count > 1) sizes.RemoveAt(sizes.Count - 1); }
						else sizes.Add(float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float s) ? s : sizes[sizes.Count - 1]);
					}
					else if (name == "color")
					{
						if (closing) { if (colours.Count > 1) colours.RemoveAt(colours.Count - 1); }
						else colours.Add(ColorUtility.TryParseHtmlString(value, out Color c) ? (Color32)c : colours[colours.Count - 1]);
					}
					i += m.Length;
					continue;
				}
				size[i] = sizes[sizes.Count - 1];
				colour[i] = colours[colours.Count - 1];
				advance[i] = str[i] < ' ' ? 0f : size[i] * 0.5f * scale;
				i++;
			}

			// Line starts
			float width = settings.generationExtents.x * scale;
			bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap && width > 0;
			List<int> starts = new List<int> { 0 };
			float x = 0;
			int lineStart = 0, breakAt = -1;
			for (int i = 0; i < n; i++)
			{
				char c = str[i];
				if (c == '\n' && !markup[i]) { starts.Add(i + 1); lineStart = i + 1; x = 0; breakAt = -1; continue; }
				if (wrap && advance[i] > 0 && c != ' ' && x > 0 && x + advance[i] > width + 0.001f)
				{
					int s = breakAt > lineStart ? breakAt : i;
					starts.Add(s); lineStart = s; breakAt = -1;
					x = 0;
					for (int k = s; k < i; k++) x += advance[k];
				}
				x += advance[i];
				if (c == ' ' && !markup[i]) breakAt = i + 1;
			}

			// Line heights and widths (trailing spaces and line breaks don't count)
			int lineTotal = starts.Count;
			int[] heights = new int[lineTotal];
			float[] widths = new float[lineTotal];
			m_Height = 0;
			m_Width = 0;
			for (int l = 0; l < lineTotal; l++)
			{
				int end = l + 1 < lineTotal ? starts[l + 1] : n;
				float h = 0, w = 0, wTrimmed = 0;
				for (int i = starts[l]; i < end; i++)
				{
					if (advance[i] > 0) h = Math.Max(h, size[i]);
					w += advance[i];
					if (str[i] != ' ' && advance[i] > 0) wTrimmed = w;
				}
				heights[l] = (int)Math.Ceiling((h > 0 ? h : baseSize) * scale);
				widths[l] = wTrimmed;
				m_Height += heights[l] * spacing;
				m_Width = Math.Max(m_Width, wTrimmed);
			}

			// Place the lines in the extents' rect, around its pivot
			Vector2 ext = settings.generationExtents * scale;
			float xMin = -settings.pivot.x * ext.x, yMin = -settings.pivot.y * ext.y;
			int anchor = (int)settings.textAnchor;
			float top = anchor / 3 == 0 ? yMin + ext.y : anchor / 3 == 1 ? yMin + ext.y / 2 + m_Height / 2 : yMin + m_Height;
			float lineTop = top;
			bool any = false;
			float minX = 0, maxX = 0;
			int hardLines = 0;
			for (int l = 0; l < lineTotal; l++)
			{
				int end = l + 1 < lineTotal ? starts[l + 1] : n;
				float cursor = anchor % 3 == 0 ? xMin : anchor % 3 == 1 ? xMin + (ext.x - widths[l]) / 2 : xMin + ext.x - widths[l];
				float bottom = lineTop - heights[l];
				m_Lines.Add(new UILineInfo { startCharIdx = starts[l], height = heights[l], topY = lineTop, leading = 0 });
				for (int i = starts[l]; i < end; i++)
				{
					float w = advance[i];
					bool glyph = w > 0 && !markup[i];
					float charTop = w > 0 ? bottom + size[i] * scale : bottom;
					float u0 = glyph ? str[i] / AtlasColumns : 0, u1 = glyph ? (str[i] + 1) / AtlasColumns : 0;
					Vector2 line = new Vector2(hardLines, 0);
					m_Verts.Add(Vert(cursor, charTop, u0, 1, colour[i], line));
					m_Verts.Add(Vert(cursor + w, charTop, u1, 1, colour[i], line));
					m_Verts.Add(Vert(cursor + w, bottom, u1, 0, colour[i], line));
					m_Verts.Add(Vert(cursor, bottom, u0, 0, colour[i], line));
					m_Chars.Add(new UICharInfo { cursorPos = new Vector2(cursor, lineTop), charWidth = w });
					if (w > 0)
					{
						if (!any) { minX = cursor; maxX = cursor + w; any = true; }
						minX = Math.Min(minX, cursor); maxX = Math.Max(maxX, cursor + w);
					}
					if (str[i] == '\n' && !markup[i]) hardLines++;
					cursor += w;
				}
				lineTop -= heights[l] * spacing;
			}
			m_Extents = any ? Rect.MinMaxRect(minX, top - m_Height, maxX, top) : new Rect(0, 0, 0, 0);
			return true;
		}

		static UIVertex Vert(float x, float y, float u, float v, Color32 colour, Vector2 line)
		{
			UIVertex vert = UIVertex.simpleVert;
			vert.position = new Vector3(x, y, 0);
			vert.uv0 = new Vector2(u, v);
			vert.uv1 = line;
			vert.color = colour;
			return vert;
		}

		static string Unquote(string s) { return s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s; }

		// As Unity: an opening tag counts only when its closing tag follows; a closing tag only when one is open; a quad always.
		static bool IsValidTag(string str, Match m, Dictionary<string, int> open)
		{
			string name = m.Groups[2].Value;
			if (name == "quad") return m.Groups[1].Value == "";
			open.TryGetValue(name, out int count);
			if (m.Groups[1].Value == "/")
			{
				if (count == 0) return false;
				open[name] = count - 1;
				return true;
			}
			if (str.IndexOf("</" + name + ">", m.Index + m.Length, StringComparison.Ordinal) < 0) return false;
			open[name] = count + 1;
			return true;
		}
	}
}

namespace UnityEngine.UI
{
	/// <summary>Collects vertices and triangles for a Graphic's mesh.</summary>
	public class VertexHelper : IDisposable
	{
		readonly List<UIVertex> m_Verts = new List<UIVertex>();
		readonly List<int> m_Indices = new List<int>();

		public VertexHelper() { }

		public int currentVertCount { get { return m_Verts.Count; } }
		public int currentIndexCount { get { return m_Indices.Count; } }
		public void Clear() { m_Verts.Clear(); m_Indices.Clear(); }
		public void Dispose() { Clear(); }

		public void AddVert(UIVertex v) { m_Verts.Add(v); }
		public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }
		/// <summary>Four vertices, as two triangles (0, 1, 2) and (2, 3, 0).</summary>
		public void AddUIVertexQuad(UIVertex[] verts)
		{
			int start = m_Verts.Count;
			for (int i = 0; i < 4; i++) m_Verts.Add(verts[i]);
			AddTriangle(start, start + 1, start + 2);
			AddTriangle(start + 2, start + 3, start);
		}
		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			foreach (int i in m_Indices) stream.Add(m_Verts[i]);
		}

		public void FillMesh(Mesh mesh)
		{
			mesh.Clear();
			mesh.vertices = m_Verts.ConvertAll(v => v.position).ToArray();
			mesh.colors32 = m_Verts.ConvertAll(v => v.color).ToArray();
			mesh.uv = m_Verts.ConvertAll(v => v.uv0).ToArray();
			mesh.uv2 = m_Verts.ConvertAll(v => v.uv1).ToArray();
			mesh.normals = m_Verts.ConvertAll(v => v.normal).ToArray();
			mesh.tangents = m_Verts.ConvertAll(v => v.tangent).ToArray();
			mesh.SetTriangles(m_Indices.ToArray(), 0);
		}
	}
}
