// Stand-in for the Unity engine (UnityEngine Camera, ParticleSystem, Material, Shader): state that callers set and read; nothing is drawn. Not the real engine; see README.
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
		public Vector2 mainTextureOffset { get { return GetVector("_MainTex_ST_Offset"); } set { SetVector("_MainTex_ST_Offset", value); } }
		public Vector2 mainTextureScale { get { return props.ContainsKey("_MainTex_ST_Scale") ? (Vector2)GetVector("_MainTex_ST_Scale") : Vector2.one; } set { SetVector("_MainTex_ST_Scale", value); } }
		T Get<T>(string n, T fallback) { return props.TryGetValue(n, out object v) && v is T t ? t : fallback; }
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
}
