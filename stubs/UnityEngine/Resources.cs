// Stand-in for the Unity engine (UnityEngine Resources and assets): Resources.Load from files, TextAsset, Texture2D, Sprite, Font. Not the real engine; see README.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Resources.Load(path) finds "&lt;path&gt;.*" (case-insensitive) in every folder named Resources under
	/// Application.dataPath. Text files (.json .txt .bytes .xml .csv ...) give a TextAsset, images a Texture2D (or
	/// Sprite when asked), audio files an AudioClip (length 0), font files a Font. An image (Sprite/Texture2D/Texture)
	/// asked for and missing gives a blank 100x100 placeholder with that name; anything else missing gives null.
	/// </summary>
	public static class Resources
	{
		static Dictionary<string, List<string>> index;
		static string indexedFor;
		static readonly string[] textExt = { ".json", ".txt", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
		static readonly string[] imageExt = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".gif", ".bmp", ".tif", ".tiff", ".exr" };
		static readonly string[] audioExt = { ".wav", ".mp3", ".ogg", ".aif", ".aiff", ".flac", ".mod", ".it", ".s3m", ".xm" };
		static readonly string[] fontExt = { ".ttf", ".otf", ".dfont" };

		internal static void ClearIndex() { index = null; }
		static List<string> Files(string path)
		{
			if (index == null || indexedFor != Application.dataPath)
			{
				indexedFor = Application.dataPath;
				index = new Dictionary<string, List<string>>();
				if (Directory.Exists(indexedFor))
					foreach (string dir in Directory.GetDirectories(indexedFor, "Resources", SearchOption.AllDirectories))
						foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
						{
							string ext = Path.GetExtension(f).ToLowerInvariant();
							if (ext == ".meta" || ext == ".cs") continue;
							string rel = Path.GetRelativePath(dir, f);
							string key = rel.Substring(0, rel.Length - ext.Length).Replace('\\', '/').ToLowerInvariant();
							if (!index.TryGetValue(key, out List<string> l)) index[key] = l = new List<string>();
							l.Add(f);
						}
			}
			return index.TryGetValue(path.Replace('\\', '/').ToLowerInvariant(), out List<string> found) ? found : new List<string>();
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			string name = Path.GetFileName(path);
			foreach (string f in Files(path))
			{
				Object asset = FromFile(f, name, systemTypeInstance);
				if (asset != null && systemTypeInstance.IsInstanceOfType(asset)) return asset;
			}
			if (systemTypeInstance == typeof(Sprite)) return new Sprite(new Texture2D(100, 100) { name = name }, name);
			if (systemTypeInstance == typeof(Texture2D) || systemTypeInstance == typeof(Texture)) return new Texture2D(100, 100) { name = name };
			return null;
		}

		static Object FromFile(string file, string name, Type asked)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			if (Array.IndexOf(textExt, ext) >= 0) return new TextAsset(File.ReadAllText(file), File.ReadAllBytes(file)) { name = name };
			if (Array.IndexOf(audioExt, ext) >= 0) return new AudioClip(name, 0f);
			if (Array.IndexOf(fontExt, ext) >= 0) return new Font(name);
			if (Array.IndexOf(imageExt, ext) >= 0)
			{
				Texture2D tex = new Texture2D(100, 100) { name = name };
				tex.LoadImage(File.ReadAllBytes(file));
				return asked == typeof(Sprite) ? new Sprite(tex, name) : (Object)tex;
			}
			return null;
		}

		/// <summary>
		/// Completes at once and frees nothing; in Unity the unload runs asynchronously and
		/// releases assets that are no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { AsyncOperation op = new AsyncOperation(); op.Finish(); return op; }
		/// <summary>
		/// Empty here; in Unity this frees the memory of the given asset.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
	}

	public class TextAsset : Object
	{
		readonly string m_text;
		readonly byte[] m_bytes;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_text = text; m_bytes = System.Text.Encoding.UTF8.GetBytes(text); }
		internal TextAsset(string text, byte[] bytes) { m_text = text; m_bytes = bytes; }
		public string text { get { return m_text; } }
		public byte[] bytes { get { return m_bytes; } }
		public override string ToString() { return m_text; }
	}

	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		internal int m_width, m_height;
		public virtual int width { get { return m_width; } set { m_width = value; } }
		public virtual int height { get { return m_height; } set { m_height = value; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public int anisoLevel { get; set; } = 1;
	}

	/// <summary>Pixels kept in memory (blank white); LoadImage reads a PNG's size.</summary>
	public class Texture2D : Texture
	{
		Color[] pixels;
		public Texture2D(int width, int height) { m_width = width; m_height = height; name = ""; }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }
		Color[] Pixels { get { if (pixels == null || pixels.Length != m_width * m_height) { pixels = new Color[m_width * m_height]; for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white; } return pixels; } }
		public Color[] GetPixels() { return (Color[])Pixels.Clone(); }
		public Color GetPixel(int x, int y) { return Pixels[Mathf.Clamp(y, 0, m_height - 1) * m_width + Mathf.Clamp(x, 0, m_width - 1)]; }
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < m_width && y < m_height) Pixels[y * m_width + x] = color; }
		public void SetPixels(Color[] colors) { Array.Copy(colors, Pixels, Math.Min(colors.Length, Pixels.Length)); }
		/// <summary>
		/// Does nothing; in Unity Apply uploads changed pixels to the GPU.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public bool Resize(int width, int height) { m_width = width; m_height = height; return true; }
		public bool LoadImage(byte[] data)
		{
			// Only a PNG's width and height are read from its IHDR header, and the pixels go back
			// to white. Any other non-empty data returns true and leaves the size unchanged. Unity
			// decodes PNG and JPG data into the texture and returns false when decoding fails.
			if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return data != null && data.Length > 0;
			m_width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			m_height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			pixels = null;
			return true;
		}
		public static Texture2D whiteTexture { get { return new Texture2D(4, 4) { name = "UnityWhite" }; } }
	}

	public class Sprite : Object
	{
		Texture2D m_texture;
		Rect m_rect;
		Vector2 m_pivot;
		float m_pixelsPerUnit = 100f;
		internal Sprite(Texture2D texture, string name) : this(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f) { this.name = name; }
		Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { m_texture = texture; m_rect = rect; m_pivot = pivot; m_pixelsPerUnit = pixelsPerUnit; name = texture.name; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite(texture, rect, pivot, 100f); }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return new Sprite(texture, rect, pivot, pixelsPerUnit); }
		public Texture2D texture { get { return m_texture; } }
		public Rect rect { get { return m_rect; } }
		public Rect textureRect { get { return m_rect; } }
		public Vector2 pivot { get { return new Vector2(m_pivot.x * m_rect.width, m_pivot.y * m_rect.height); } }
		public float pixelsPerUnit { get { return m_pixelsPerUnit; } }
		public Vector4 border { get { return Vector4.zero; } }
	}

	public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

	public class Font : Object
	{
		public Font() { name = ""; }
		public Font(string name) { this.name = name; }
		public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font(fontname) { m_fontSize = size }; }
		internal int m_fontSize;
		public int fontSize { get { return m_fontSize; } }
		public Material material { get; set; }
		public string[] fontNames { get; set; } = new string[0];
		public bool dynamic { get { return true; } }
		public int lineHeight { get { return m_fontSize == 0 ? 16 : m_fontSize; } }
		public int ascent { get { return (int)(lineHeight * 0.8f); } }
	}
}
