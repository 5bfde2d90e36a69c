// Stand-in for the Unity engine (UnityEngine Camera, ParticleSystem, Material, Shader, Mesh, Renderer, UnityEngine.Sprites): state that callers set and read; nothing is drawn. Not the real engine; see README.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	/// <summary>Camera.main is the first active, enabled camera tagged "MainCamera". Screen/world conversions use an orthographic view centred on the camera.</summary>
	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}
		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public int cullingMask { get; set; } = -1;
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
		public int pixelHeight { get { return (int)(Screen.height * rect.height); } }
		public float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }
		float UnitsPerPixel { get { return pixelHeight == 0 ? 0 : orthographicSize * 2f / pixelHeight; } }
		/// <summary>
		/// Always maps as an orthographic view, even when orthographic is false, and ignores the
		/// camera's rotation; Unity uses fieldOfView for a perspective camera and the camera's full
		/// transform.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - pixelWidth / 2f) * UnitsPerPixel, c.y + (p.y - pixelHeight / 2f) * UnitsPerPixel, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			float u = UnitsPerPixel == 0 ? 1 : UnitsPerPixel;
			return new Vector3((p.x - c.x) / u + pixelWidth / 2f, (p.y - c.y) / u + pixelHeight / 2f, p.z - c.z);
		}
		public Vector3 WorldToViewportPoint(Vector3 p) { Vector3 s = WorldToScreenPoint(p); return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z); }
		public Vector3 ViewportToWorldPoint(Vector3 p) { return ScreenToWorldPoint(new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z)); }
		/// <summary>
		/// The ray starts at the near plane and always points along the camera's forward axis, so
		/// rays from different pixels are parallel; in Unity a perspective camera's rays spread out
		/// from its position.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 p) { return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), transform.forward); }
	}

	/// <summary>Playing state only (Play/Stop/Pause, with children when asked).</summary>
	public class ParticleSystem : Component
	{
		bool m_playing, m_paused;
		public bool isPlaying { get { return m_playing && !m_paused; } }
		public bool isPaused { get { return m_paused; } }
		public bool isStopped { get { return !m_playing; } }
		public bool isEmitting { get { return isPlaying; } }
		public void Play() { Play(true); }
		public void Play(bool withChildren) { Each(withChildren, p => { p.m_playing = true; p.m_paused = false; }); }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { Each(withChildren, p => { p.m_playing = false; p.m_paused = false; }); }
		public void Pause() { Pause(true); }
		public void Pause(bool withChildren) { Each(withChildren, p => { if (p.m_playing) p.m_paused = true; }); }
		/// <summary>
		/// Does nothing because no particles exist here; Unity removes the particles already
		/// emitted.
		/// </summary>
		public void Clear() { }
		public void Clear(bool withChildren) { }
		void Each(bool withChildren, System.Action<ParticleSystem> a)
		{
			if (!withChildren) { a(this); return; }
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) a(p);
		}
	}

	public class Shader : Object
	{
		internal Shader(string name) { this.name = name; }
		/// <summary>Any name gives a shader object with that name (there is no renderer to lack it).</summary>
		public static Shader Find(string name) { return new Shader(name); }
		/// <summary>
		/// Ids are the name's string hash, not Unity's property ids, and Material here has no
		/// methods that take an id.
		/// </summary>
		public static int PropertyToID(string name) { return name.GetHashCode(); }
	}

	/// <summary>Named properties (colours, floats, textures, vectors) kept in dictionaries.</summary>
	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
		public Material(Material source) { shader = source.shader; name = source.name; CopyPropertiesFromMaterial(source); }
		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		/// <summary>
		/// Offset and scale are kept under keys of their own here, so they do not show up in the
		/// _MainTex_ST vector that Unity packs them into; GetVector("_MainTex_ST") gives zero.
		/// </summary>
		public Vector2 mainTextureOffset { get { return GetVector("_MainTex_ST_Offset"); } set { SetVector("_MainTex_ST_Offset", value); } }
		public Vector2 mainTextureScale { get { return props.ContainsKey("_MainTex_ST_Scale") ? (Vector2)GetVector("_MainTex_ST_Scale") : Vector2.one; } set { SetVector("_MainTex_ST_Scale", value); } }
		T Get<T>(string n, T fallback) { return props.TryGetValue(n, out object v) && v is T t ? t : fallback; }
		/// <summary>
		/// True only for names set on this material or copied into it, while Unity checks the
		/// shader's properties; so a new material answers false even for _Color.
		/// </summary>
		public bool HasProperty(string name) { return props.ContainsKey(name); }
		public Color GetColor(string name) { return Get(name, Color.white); }
		public void SetColor(string name, Color value) { props[name] = value; }
		public float GetFloat(string name) { return Get(name, 0f); }
		public void SetFloat(string name, float value) { props[name] = value; }
		public int GetInt(string name) { return (int)GetFloat(name); }
		public void SetInt(string name, int value) { SetFloat(name, value); }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public void SetTexture(string name, Texture value) { props[name] = value; }
		public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
		public void SetVector(string name, Vector4 value) { props[name] = value; }
		public void CopyPropertiesFromMaterial(Material mat) { foreach (var kv in mat.props) props[kv.Key] = kv.Value; }
		public void EnableKeyword(string keyword) { props["keyword:" + keyword] = true; }
		public void DisableKeyword(string keyword) { props.Remove("keyword:" + keyword); }
		public bool IsKeywordEnabled(string keyword) { return props.ContainsKey("keyword:" + keyword); }
	}

	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	[Serializable]
	public struct Bounds
	{
		Vector3 m_Center, m_Extents;
		public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }
		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
		public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
		public Vector3 min { get { return m_Center - m_Extents; } }
		public Vector3 max { get { return m_Center + m_Extents; } }
		public void SetMinMax(Vector3 min, Vector3 max) { m_Extents = (max - min) * 0.5f; m_Center = min + m_Extents; }
		public void Encapsulate(Vector3 point) { SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point)); }
		public bool Contains(Vector3 p) { Vector3 a = min, b = max; return p.x >= a.x && p.y >= a.y && p.z >= a.z && p.x <= b.x && p.y <= b.y && p.z <= b.z; }
		public override string ToString() { return "Center: " + m_Center + ", Extents: " + m_Extents; }
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public int subMeshIndex { get; set; }
	}

	/// <summary>Vertex channels and index lists per sub-mesh, kept in arrays (getters hand out copies, as Unity does).</summary>
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Color32[] m_Colors = new Color32[0];
		Vector2[] m_Uv = new Vector2[0], m_Uv2 = new Vector2[0];
		List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
		List<MeshTopology> m_Topologies = new List<MeshTopology> { MeshTopology.Triangles };

		public Mesh() { name = ""; }

		static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }
		public int vertexCount { get { return m_Vertices.Length; } }
		public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); } }
		public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
		public Vector4[] tangents { get { return Copy(m_Tangents); } set { m_Tangents = Copy(value); } }
		public Color32[] colors32 { get { return Copy(m_Colors); } set { m_Colors = Copy(value); } }
		public Color[] colors { get { return Array.ConvertAll(m_Colors, c => (Color)c); } set { m_Colors = value == null ? new Color32[0] : Array.ConvertAll(value, c => (Color32)c); } }
		public Vector2[] uv { get { return Copy(m_Uv); } set { m_Uv = Copy(value); } }
		public Vector2[] uv2 { get { return Copy(m_Uv2); } set { m_Uv2 = Copy(value); } }
		public Bounds bounds { get; set; }

		public int subMeshCount
		{
			get { return m_SubMeshes.Count; }
			set
			{
				while (m_SubMeshes.Count < value) { m_SubMeshes.Add(new int[0]); m_Topologies.Add(MeshTopology.Triangles); }
				if (value < m_SubMeshes.Count) { m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value); m_Topologies.RemoveRange(value, m_Topologies.Count - value); }
			}
		}
		/// <summary>All triangle indices, sub-mesh after sub-mesh; setting them leaves one sub-mesh.</summary>
		public int[] triangles
		{
			get { List<int> all = new List<int>(); for (int i = 0; i < m_SubMeshes.Count; i++) if (m_Topologies[i] == MeshTopology.Triangles) all.AddRange(m_SubMeshes[i]); return all.ToArray(); }
			set { subMeshCount = 1; SetIndices(value, MeshTopology.Triangles, 0); }
		}
		public int[] GetIndices(int submesh) { return Copy(m_SubMeshes[submesh]); }
		public int[] GetTriangles(int submesh) { return m_Topologies[submesh] == MeshTopology.Triangles ? GetIndices(submesh) : new int[0]; }
		public MeshTopology GetTopology(int submesh) { return m_Topologies[submesh]; }
		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			if (submesh >= subMeshCount) subMeshCount = submesh + 1;
			foreach (int i in indices ?? new int[0])
				if (i < 0 || i >= m_Vertices.Length) throw new ArgumentException("Mesh.SetIndices: index " + i + " is out of bounds of the " + m_Vertices.Length + " vertices.");
			m_SubMeshes[submesh] = Copy(indices);
			m_Topologies[submesh] = topology;
			RecalculateBounds();
		}
		public void SetTriangles(int[] triangles, int submesh) { SetIndices(triangles, MeshTopology.Triangles, submesh); }

		public void Clear() { Clear(true); }
		public void Clear(bool keepVertexLayout)
		{
			m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0];
			m_Colors = new Color32[0]; m_Uv = new Vector2[0]; m_Uv2 = new Vector2[0];
			m_SubMeshes = new List<int[]> { new int[0] }; m_Topologies = new List<MeshTopology> { MeshTopology.Triangles };
			bounds = new Bounds();
		}
		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
			bounds = b;
		}
		/// <summary>Each vertex gets the normalised sum of the normals of the triangles that use it.</summary>
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_Vertices.Length];
			int[] t = triangles;
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				Vector3 face = Vector3.Cross(m_Vertices[t[i + 1]] - m_Vertices[t[i]], m_Vertices[t[i + 2]] - m_Vertices[t[i]]);
				n[t[i]] += face; n[t[i + 1]] += face; n[t[i + 2]] += face;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_Normals = n;
		}

		public void CombineMeshes(CombineInstance[] combine) { CombineMeshes(combine, true, true); }
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) { CombineMeshes(combine, mergeSubMeshes, true); }
		/// <summary>Appends the meshes' vertices (channels a mesh lacks are filled with defaults); each instance's sub-mesh
		/// becomes a sub-mesh of its own, or all go into one when mergeSubMeshes. There are no transforms here, so useMatrices changes nothing.</summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			List<Vector3> v = new List<Vector3>(), nor = new List<Vector3>();
			List<Vector4> tan = new List<Vector4>();
			List<Color32> col = new List<Color32>();
			List<Vector2> uv1 = new List<Vector2>(), uv2 = new List<Vector2>();
			List<int[]> subs = new List<int[]>();
			foreach (CombineInstance ci in combine)
			{
				Mesh m = ci.mesh;
				if (m == null) continue;
				int offset = v.Count, count = m.m_Vertices.Length;
				v.AddRange(m.m_Vertices);
				for (int i = 0; i < count; i++)
				{
					nor.Add(i < m.m_Normals.Length ? m.m_Normals[i] : Vector3.zero);
					tan.Add(i < m.m_Tangents.Length ? m.m_Tangents[i] : Vector4.zero);
					col.Add(i < m.m_Colors.Length ? m.m_Colors[i] : new Color32(255, 255, 255, 255));
					uv1.Add(i < m.m_Uv.Length ? m.m_Uv[i] : Vector2.zero);
					uv2.Add(i < m.m_Uv2.Length ? m.m_Uv2[i] : Vector2.zero);
				}
				int[] idx = ci.subMeshIndex < m.m_SubMeshes.Count ? m.m_SubMeshes[ci.subMeshIndex] : new int[0];
				subs.Add(Array.ConvertAll(idx, i => i + offset));
			}
			Clear();
			m_Vertices = v.ToArray(); m_Normals = nor.ToArray(); m_Tangents = tan.ToArray();
			m_Colors = col.ToArray(); m_Uv = uv1.ToArray(); m_Uv2 = uv2.ToArray();
			if (mergeSubMeshes) { List<int> all = new List<int>(); foreach (int[] s in subs) all.AddRange(s); subs = new List<int[]> { all.ToArray() }; }
			subMeshCount = Math.Max(1, subs.Count);
			for (int i = 0; i < subs.Count; i++) m_SubMeshes[i] = subs[i];
			RecalculateBounds();
		}
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;
		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
		/// <summary>The filter's own copy of the shared mesh (made on first use), as Unity gives.</summary>
		public Mesh mesh
		{
			get
			{
				if (m_Mesh != null && !m_Owned) { m_Mesh = Instantiate(m_Mesh); m_Owned = true; }
				return m_Mesh;
			}
			set { m_Mesh = value; m_Owned = true; }
		}
		[NonSerialized] bool m_Owned;
	}

	/// <summary>Materials and enabled state; material gives this renderer's own copy, named "(Instance)" as in Unity.</summary>
	public class Renderer : Component
	{
		[SerializeField] Material[] m_Materials = new Material[0];
		[NonSerialized] bool m_Instanced;
		public bool enabled { get; set; } = true;
		/// <summary>
		/// True whenever the renderer is enabled and its object is active; Unity counts a renderer
		/// as visible only when some camera sees it.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public Material sharedMaterial { get { return m_Materials.Length > 0 ? m_Materials[0] : null; } set { sharedMaterials = new[] { value }; } }
		public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = false; } }
		public Material material
		{
			get
			{
				if (!m_Instanced)
				{
					for (int i = 0; i < m_Materials.Length; i++)
						if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
					m_Instanced = true;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; m_Instanced = true; }
		}
		/// <summary>The world box around what this renderer shows: the object's TextMesh, or its MeshFilter's mesh (empty at the position when neither).</summary>
		public Bounds bounds
		{
			get
			{
				TextMesh text = GetComponent<TextMesh>();
				MeshFilter filter = GetComponent<MeshFilter>();
				Bounds local = new Bounds();
				if (text != null) { Vector2 s = text.LocalSize(); local = new Bounds(Vector3.zero, new Vector3(s.x, s.y, 0)); }
				else if (filter != null && filter.sharedMesh != null) local = filter.sharedMesh.bounds;
				Bounds world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
				for (int i = 1; i < 8; i++) world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z)));
				return world;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		/// <summary>
		/// Setting a sprite changes no bounds here: Renderer.bounds reads only a TextMesh or
		/// MeshFilter, while the bounds of Unity's sprite renderer cover the sprite.
		/// </summary>
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
	}
}

namespace UnityEngine.Sprites
{
	public static class DataUtility
	{
		/// <summary>The sprite's rect inside its texture in 0..1 texture coordinates (x, y = min; z, w = max); sprites here have no border.</summary>
		public static Vector4 GetInnerUV(Sprite sprite)
		{
			Texture2D t = sprite.texture;
			if (t == null || t.width == 0 || t.height == 0) return new Vector4(0, 0, 1, 1);
			Rect r = sprite.textureRect;
			return new Vector4(r.xMin / t.width, r.yMin / t.height, r.xMax / t.width, r.yMax / t.height);
		}
	}
}
