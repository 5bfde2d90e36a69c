// Stand-in for the Unity engine (UnityEngine): the frame loop and object lifecycle (Engine), and the host API (EngineHost, stand-in only). Not the real engine; see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	/// <summary>
	/// Host API (not Unity's): the example and the tests drive the engine through it.
	/// A frame (Step) runs, in order: input changes queued for this frame; WWW requests whose answer is in become done; scenes asked for load; Start of scripts not yet started;
	/// 2D trigger messages (Physics2D); Update; coroutines (yield null / WaitForSeconds / WWW / AsyncOperation / Coroutine); Invoke;
	/// LateUpdate; the rebuild of UI Graphics marked dirty (meshes, materials); WaitForEndOfFrame coroutines; Destroy calls that are due.
	/// Prefabs: build them with MakePrefab(new GameObject(..)) BEFORE adding components or children, so none of
	/// their scripts wake; Instantiate of a prefab gives an active clone.
	/// </summary>
	public static class EngineHost
	{
		public static float frameTime = 1f / 30f;
		public static Dictionary<string, string> hostMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static List<string> openedURLs = new List<string>();
		public static bool quitRequested;
		public static Action<int> loadLevel;
		/// <summary>Exceptions thrown by scripts called from the engine (logged and swallowed, as Unity does).</summary>
		public static List<Exception> exceptions = new List<Exception>();

		/// <summary>Destroys every object now, clears input, time, frame count, hostMap, openedURLs, quitRequested,
		/// exceptions, the scenes, the scene loads and WWW requests not yet done; puts internetReachability, screen size (1280x720),
		/// Time.timeScale and Random (seed 0) back to their defaults; reloads PlayerPrefs from the current path.</summary>
		public static void Reset()
		{
			foreach (Transform root in Engine.roots.ToArray()) Engine.DestroyNow(root.gameObject);
			foreach (GameObject go in Engine.allObjects.ToArray()) Engine.DestroyNow(go);
			Engine.allObjects.Clear(); Engine.roots.Clear(); Engine.behaviours.Clear();
			Engine.pendingDestroy.Clear(); Engine.invokes.Clear(); Coroutines.all.Clear(); Graphic.ClearQueue();
			Input.Clear();
			Engine.time = Engine.realtime = Engine.levelLoadTime = 0; Engine.frameCount = 0;
			hostMap.Clear(); openedURLs.Clear(); quitRequested = false; exceptions.Clear();
			internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			SetScreenSize(1280, 720);
			Time.timeScale = 1f;
			Random.InitState(0);
			PlayerPrefs.Load();
			Resources.ClearIndex();
			SceneLoads.Clear();
			WWW.CancelAll();
		}

		/// <summary>Application.persistentDataPath (created if missing) and Application.dataPath (where Resources folders are looked for).</summary>
		public static void SetPaths(string persistentDataPath, string dataPath)
		{
			Directory.CreateDirectory(persistentDataPath);
			Application.m_persistentDataPath = Path.GetFullPath(persistentDataPath).TrimEnd('/');
			Application.m_dataPath = dataPath == null ? null : Path.GetFullPath(dataPath).TrimEnd('/');
			PlayerPrefs.Load();
			Resources.ClearIndex();
		}

		/// <summary>Sets Screen.width/height and the display's one resolution (Screen.resolutions).</summary>
		public static void SetScreenSize(int width, int height)
		{
			Screen.m_width = Screen.displayWidth = width;
			Screen.m_height = Screen.displayHeight = height;
		}

		/// <summary>Marks a GameObject as a prefab and deactivates it. Do it before adding components or children.</summary>
		public static GameObject MakePrefab(GameObject go)
		{
			go.SetActive(false);
			go.isPrefab = true;
			return go;
		}

		/// <summary>Destroys (now) every root object except prefabs and DontDestroyOnLoad ones; restarts Time.timeSinceLevelLoad.</summary>
		public static void UnloadScene()
		{
			foreach (Transform root in Engine.roots.ToArray())
				if (!root.gameObject.isPrefab && !root.gameObject.keepOnLoad) Engine.DestroyNow(root.gameObject);
			Engine.levelLoadTime = Engine.time;
		}

		public static void Step(int frames = 1) { for (int i = 0; i < frames; i++) Engine.Frame(); }
		public static void RunFor(float seconds) { Step((int)Math.Ceiling(seconds / frameTime - 1e-4)); }
		/// <summary>Steps frames until the condition holds (checked before each frame) or maxSeconds of game time pass.</summary>
		public static bool RunUntil(Func<bool> condition, float maxSeconds)
		{
			double end = Engine.time + maxSeconds;
			while (!condition())
			{
				if (Engine.time + 1e-6 >= end) return false;
				Engine.Frame();
			}
			return true;
		}

		/// <summary>Closes the player as Unity does: OnApplicationQuit to every live script, then quitRequested.</summary>
		public static void Quit()
		{
			foreach (MonoBehaviour mb in Engine.behaviours.ToArray()) if (!mb.destroyed) Messages.Call(mb, "OnApplicationQuit");
			quitRequested = true;
		}

		public static void PressKey(KeyCode key) { Input.Queue(Engine.frameCount + 1, key, true); Input.Queue(Engine.frameCount + 2, key, false); }
		public static void SetKey(KeyCode key, bool held) { Input.Queue(Engine.frameCount + 1, key, held); }
		public static void MouseTap(Vector2 screenPosition)
		{
			Input.SetMousePosition(screenPosition);
			PressKey(KeyCode.Mouse0);
		}

		/// <summary>
		/// A left click on the object, as Unity's EventSystem delivers it: pointer down, up and click, each to the
		/// first object from the target upwards that has an active and enabled handler for it (all such handlers on
		/// that object). Button.onClick runs through Button's click handler when it is interactable. False when the
		/// object is inactive, when a parent CanvasGroup blocks raycasts, or when nothing handled the click.
		/// </summary>
		public static bool Click(GameObject target)
		{
			if (!target || !target.activeInHierarchy) return false;
			for (Transform t = target.transform; t != null; t = t.parent)
			{
				bool stop = false;
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (!g.enabled) continue;
					if (!g.blocksRaycasts) return false;
					if (g.ignoreParentGroups) stop = true;
				}
				if (stop) break;
			}
			PointerEventData data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, eligibleForClick = true, clickCount = 1, clickTime = Time.unscaledTime, pointerEnter = target };
			Vector3 screen = Input.mousePosition;
			data.position = data.pressPosition = screen;
			bool handled = false;
			GameObject pressed = Dispatch<IPointerDownHandler>(target, h => h.OnPointerDown(data), ref handled);
			data.pointerPress = pressed ?? Handler<IPointerClickHandler>(target);
			data.rawPointerPress = target;
			Dispatch<IPointerUpHandler>(data.pointerPress ?? target, h => h.OnPointerUp(data), ref handled);
			if (data.pointerPress != null && data.pointerPress.activeInHierarchy) Dispatch<IPointerClickHandler>(data.pointerPress, h => h.OnPointerClick(data), ref handled);
			return handled;
		}

		static GameObject Handler<T>(GameObject from) where T : class
		{
			for (Transform t = from.transform; t != null; t = t.parent)
				foreach (Component c in t.gameObject.GetComponents<Component>())
					if (c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)) return t.gameObject;
			return null;
		}
		static GameObject Dispatch<T>(GameObject from, Action<T> call, ref bool handled) where T : class
		{
			GameObject go = Handler<T>(from);
			if (go == null) return null;
			foreach (Component c in go.GetComponents<Component>())
				if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled))
				{
					handled = true;
					try { call(h); } catch (Exception e) { Engine.Report(e); }
				}
			return go;
		}

		/// <summary>
		/// The text of every active and enabled Text with non-empty text, in hierarchy order (roots in order, depth first).
		/// A Text subclass that builds its own mesh (RichTextComponent) gives what its last mesh shows instead: the glyphs
		/// drawn with some size and alpha; texts faded out by a CanvasGroup are left out (a teletype shows only what it has typed so far; markup is gone). Meshes are
		/// rebuilt at the end of each frame, so that text follows the frames.
		/// </summary>
		public static List<string> VisibleTexts()
		{
			List<string> result = new List<string>();
			foreach (Transform root in Engine.roots.ToArray())
				foreach (Text t in root.GetComponentsInChildren<Text>())
				{
					if (!t.enabled || string.IsNullOrEmpty(t.text) || Faded(t)) continue;
					string shown = t.DrawsOwnMesh ? t.ShownText() : t.text;
					if (shown.Length > 0) result.Add(shown);
				}
			return result;
		}

		// faded out: its colour, or a CanvasGroup above it (up to one that ignores its parents), at alpha 0
		static bool Faded(Text t)
		{
			if (t.color.a <= 0.01f || t.canvasRenderer.GetAlpha() <= 0.01f) return true;
			for (Transform p = t.transform; p != null; p = p.parent)
				foreach (CanvasGroup g in p.GetComponents<CanvasGroup>())
				{
					if (g.enabled && g.alpha <= 0.01f) return true;
					if (g.enabled && g.ignoreParentGroups) return false;
				}
			return false;
		}

		/// <summary>Where a WWW request really goes: file and loopback URLs as they are; other hosts through hostMap; null if unmapped.</summary>
		internal static Uri Route(Uri uri)
		{
			if (uri.IsLoopback) return uri;
			string mapped = null;
			foreach (KeyValuePair<string, string> kv in new List<KeyValuePair<string, string>>(hostMap))
				if (string.Equals(kv.Key, uri.Host, StringComparison.OrdinalIgnoreCase)) { mapped = kv.Value; break; }
			if (mapped == null) return null;
			Uri target = new Uri(mapped.Contains("://") ? mapped : "http://" + mapped);
			if (!target.IsLoopback) return null;
			return new UriBuilder(uri) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri;
		}

		/// <summary>The scenes of the build by name, each the code that builds its objects (Application.LoadLevelAdditiveAsync
		/// loads one at the start of the next frame); cleared by Reset.</summary>
		public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();

		/// <summary>A click on the object at its own screen point (Camera.main's view of its position): the mouse moves
		/// there, then as Click. (What a touch on that spot of the screen gives the object.)</summary>
		public static bool Touch(GameObject target)
		{
			if (!target) return false;
			Input.SetMousePosition(ScreenPoint(target));
			return Click(target);
		}

		/// <summary>
		/// A drag with the left button from one object to another, as Unity's EventSystem delivers it: the mouse at
		/// from's screen point, pointer down (from upwards), then the object that takes drags (from upwards) gets
		/// begin-drag and, over `frames` frames, one drag a frame as the mouse moves in a straight line to to's screen
		/// point; then drop (to upwards), end-drag and pointer up; no click. False (nothing sent) when from is inactive,
		/// a CanvasGroup above it blocks raycasts, or nothing above it takes a drag.
		/// </summary>
		public static bool Drag(GameObject from, GameObject to, int frames = 5)
		{
			if (!from || !from.activeInHierarchy || Handler<IDragHandler>(from) == null || RaycastBlocked(from)) return false;
			Vector2 start = ScreenPoint(from), end = to ? ScreenPoint(to) : start;
			Input.SetMousePosition(start);
			PointerEventData data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = start, pressPosition = start, pointerEnter = from, rawPointerPress = from };
			bool handled = false;
			data.pointerPress = Dispatch<IPointerDownHandler>(from, h => h.OnPointerDown(data), ref handled);
			data.pointerDrag = Handler<IDragHandler>(from);
			Dispatch<IInitializePotentialDragHandler>(data.pointerDrag, h => h.OnInitializePotentialDrag(data), ref handled);
			data.dragging = true;
			Dispatch<IBeginDragHandler>(data.pointerDrag, h => h.OnBeginDrag(data), ref handled);
			for (int i = 1; i <= frames; i++)
			{
				Vector2 p = Vector2.Lerp(start, end, i / (float)frames);
				data.delta = p - data.position;
				data.position = p;
				Input.SetMousePosition(p);
				if (data.pointerDrag) Dispatch<IDragHandler>(data.pointerDrag, h => h.OnDrag(data), ref handled);
				Step();
			}
			data.pointerEnter = to;
			if (to && to.activeInHierarchy) Dispatch<IDropHandler>(to, h => h.OnDrop(data), ref handled);
			if (data.pointerDrag) Dispatch<IEndDragHandler>(data.pointerDrag, h => h.OnEndDrag(data), ref handled);
			data.dragging = false;
			Dispatch<IPointerUpHandler>(data.pointerPress ?? from, h => h.OnPointerUp(data), ref handled);
			return true;
		}

		// a CanvasGroup above the object (up to one that ignores its parents) blocks raycasts
		static bool RaycastBlocked(GameObject target)
		{
			for (Transform t = target.transform; t != null; t = t.parent)
			{
				bool stop = false;
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (!g.enabled) continue;
					if (!g.blocksRaycasts) return true;
					if (g.ignoreParentGroups) stop = true;
				}
				if (stop) break;
			}
			return false;
		}

		static Vector2 ScreenPoint(GameObject go)
		{
			Camera camera = Camera.main;
			return camera == null ? (Vector2)go.transform.position : (Vector2)camera.WorldToScreenPoint(go.transform.position);
		}
	}

	/// <summary>The scene: every GameObject, the root order, live scripts, and the lifecycle rules.</summary>
	static class Engine
	{
		internal static readonly List<GameObject> allObjects = new List<GameObject>();
		internal static readonly List<Transform> roots = new List<Transform>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<KeyValuePair<Object, double>> pendingDestroy = new List<KeyValuePair<Object, double>>();
		internal class Invocation { internal MonoBehaviour owner; internal string method; internal double due; internal float repeat; }
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal static double time, realtime, levelLoadTime;
		internal static int frameCount;
		internal static bool inFrame;

		internal static void Report(Exception e)
		{
			if (e is System.Reflection.TargetInvocationException && e.InnerException != null) e = e.InnerException;
			EngineHost.exceptions.Add(e);
			Console.Error.WriteLine("Exception in a script: " + e);
		}

		internal static void Frame()
		{
			inFrame = true;
			frameCount++;
			time += EngineHost.frameTime * Time.timeScale;
			realtime += EngineHost.frameTime;
			Input.BeginFrame(frameCount);
			WWW.Settle();
			SceneLoads.Run();

			MonoBehaviour[] scripts = behaviours.ToArray();
			foreach (MonoBehaviour mb in scripts)
				if (!mb.destroyed && !mb.started && mb.enableCalled)
				{
					mb.started = true;
					if (Messages.Call(mb, "Start") is IEnumerator routine && mb.isActiveAndEnabled) mb.StartCoroutine(routine);
				}
			Physics2D.Simulate();
			foreach (MonoBehaviour mb in scripts) if (!mb.destroyed && mb.started && mb.enableCalled) Messages.Call(mb, "Update");
			Coroutines.Run(false);
			foreach (Invocation inv in invokes.ToArray())
			{
				if (inv.due > time + 1e-6 || !invokes.Contains(inv)) continue;
				if (inv.repeat > 0) inv.due += inv.repeat; else invokes.Remove(inv);
				if (!inv.owner) { invokes.Remove(inv); continue; }
				System.Reflection.MethodInfo m = Messages.Find(inv.owner.GetType(), inv.method, null);
				if (m != null) Messages.Run(m, inv.owner, m.GetParameters().Length == 0 ? null : new object[] { null });
				else Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
			}
			foreach (MonoBehaviour mb in scripts) if (!mb.destroyed && mb.started && mb.enableCalled) Messages.Call(mb, "LateUpdate");
			Graphic.RebuildQueued();
			Coroutines.Run(true);
			foreach (KeyValuePair<Object, double> d in pendingDestroy.ToArray())
				if (d.Value <= time + 1e-6) { pendingDestroy.Remove(d); DestroyNow(d.Key); }
			inFrame = false;
		}

		// ---- lifecycle ----
		internal static void ActivationChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy;
			if (now == wasActive) return;
			if (now) Activate(go); else Deactivate(go);
		}

		static void Activate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb) Awaken(mb);
			foreach (Transform child in go.transform.m_children.ToArray())
				if (child.m_gameObject.m_activeSelf && child.m_gameObject.activeInHierarchy) Activate(child.m_gameObject);
		}

		/// <summary>Awake once, then OnEnable if enabled (the object must be active in the hierarchy).</summary>
		internal static void Awaken(MonoBehaviour mb)
		{
			if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
			if (!mb.awoken) { mb.awoken = true; Messages.Call(mb, "Awake"); }
			if (mb.enabled && !mb.enableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy) { mb.enableCalled = true; Messages.Call(mb, "OnEnable"); }
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb)
				{
					if (mb.enableCalled) { mb.enableCalled = false; Messages.Call(mb, "OnDisable"); }
					Coroutines.Stop(co => co.owner == (object)mb);
				}
			foreach (Transform child in go.transform.m_children.ToArray())
				if (child.m_gameObject.m_activeSelf) Deactivate(child.m_gameObject);
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (!mb.awoken || !mb.gameObject.activeInHierarchy) return;
			if (mb.enabled && !mb.enableCalled) { mb.enableCalled = true; Messages.Call(mb, "OnEnable"); }
			else if (!mb.enabled && mb.enableCalled) { mb.enableCalled = false; Messages.Call(mb, "OnDisable"); }
		}

		internal static void DestroyNow(Object o)
		{
			if (!o) return;
			if (o is GameObject go)
			{
				if (go.activeInHierarchy) Deactivate(go);
				DestroyTree(go);
				(go.transform.m_parent == null ? roots : go.transform.m_parent.m_children).Remove(go.transform);
			}
			else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (o is Component c)
			{
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
			}
			else o.destroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Transform child in go.transform.m_children.ToArray()) DestroyTree(child.m_gameObject);
			foreach (Component c in go.components.ToArray()) DestroyComponent(c);
			go.destroyed = true;
			allObjects.Remove(go);
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			if (c is MonoBehaviour mb)
			{
				if (mb.enableCalled) { mb.enableCalled = false; Messages.Call(mb, "OnDisable"); }
				if (mb.awoken) Messages.Call(mb, "OnDestroy");
				invokes.RemoveAll(i => i.owner == (object)mb);
				Coroutines.Stop(co => co.owner == (object)mb);
				behaviours.Remove(mb);
			}
			c.destroyed = true;
		}

		/// <summary>Live GameObjects active in the hierarchy, and their components, that are of the type (creation order).</summary>
		internal static IEnumerable<Object> FindAll(Type type)
		{
			foreach (GameObject go in allObjects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go.components.ToArray())
					if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}
	}
}
