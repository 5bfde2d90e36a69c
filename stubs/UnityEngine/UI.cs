// Stand-in for the Unity engine (UnityEngine.UI, EventSystems, Events, Canvas*): UI components keep their state; clicks come from EngineHost.Click. Not the real engine; see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	/// <summary>Inspector (persistent) listeners first, as the scene sets them (UnityEditor.Events.UnityEventTools), then
	/// runtime listeners in the order added. A persistent listener names its target object, so a clone calls its own copy.</summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		/// <summary>An inspector listener: a method on an object, with the argument set in the inspector, or (dynamic) the event's own.</summary>
		[Serializable] internal class PersistentCall { internal Object target; internal MethodInfo method; internal object[] arguments; }
		internal readonly List<PersistentCall> m_persistentCalls = new List<PersistentCall>();
		internal readonly List<Delegate> m_calls = new List<Delegate>();
		public int GetPersistentEventCount() { return m_persistentCalls.Count; }
		public void RemoveAllListeners() { m_calls.Clear(); }
		internal void CallPersistent(params object[] eventArguments)
		{
			foreach (PersistentCall p in m_persistentCalls.ToArray())
				if (p.target) p.method.Invoke(p.target, p.arguments ?? eventArguments);
		}
	}
	[Serializable] public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { m_calls.Add(call); }
		public void RemoveListener(UnityAction call) { m_calls.Remove(call); }
		public void Invoke() { CallPersistent(); foreach (UnityAction d in m_calls.ToArray()) d(); }
	}
	[Serializable] public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { m_calls.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { m_calls.Remove(call); }
		public void Invoke(T0 arg0) { CallPersistent(arg0); foreach (UnityAction<T0> d in m_calls.ToArray()) d(arg0); }
	}
	[Serializable] public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { m_calls.Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { m_calls.Remove(call); }
		public void Invoke(T0 arg0, T1 arg1) { CallPersistent(arg0, arg1); foreach (UnityAction<T0, T1> d in m_calls.ToArray()) d(arg0, arg1); }
	}
	[Serializable] public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) { m_calls.Add(call); }
		public void RemoveListener(UnityAction<T0, T1, T2> call) { m_calls.Remove(call); }
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) { CallPersistent(arg0, arg1, arg2); foreach (UnityAction<T0, T1, T2> d in m_calls.ToArray()) d(arg0, arg1, arg2); }
	}
}

namespace UnityEditor.Events
{
	/// <summary>How a scene (here: the host that builds it) sets inspector listeners on a UnityEvent.</summary>
	public static class UnityEventTools
	{
		public static void AddPersistentListener<T0>(UnityEngine.Events.UnityEvent<T0> unityEvent, UnityEngine.Events.UnityAction<T0> call) { Add(unityEvent, call, null); }
		public static void AddVoidPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction call) { Add(unityEvent, call, new object[0]); }
		public static void AddStringPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction<string> call, string argument) { Add(unityEvent, call, new object[] { argument }); }
		public static void AddIntPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction<int> call, int argument) { Add(unityEvent, call, new object[] { argument }); }
		static void Add(UnityEngine.Events.UnityEventBase unityEvent, Delegate call, object[] arguments)
		{
			unityEvent.m_persistentCalls.Add(new UnityEngine.Events.UnityEventBase.PersistentCall { target = (UnityEngine.Object)call.Target, method = call.Method, arguments = arguments });
		}
		public static void AddBoolPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction<bool> call, bool argument) { Add(unityEvent, call, new object[] { argument }); }
		public static void AddPersistentListener<T0, T1>(UnityEngine.Events.UnityEvent<T0, T1> unityEvent, UnityEngine.Events.UnityAction<T0, T1> call) { Add(unityEvent, call, null); }
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
	public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

	public abstract class AbstractEventData
	{
		protected bool m_Used;
		public virtual bool used { get { return m_Used; } }
		public virtual void Use() { m_Used = true; }
		public virtual void Reset() { m_Used = false; }
	}
	public class BaseEventData : AbstractEventData
	{
		readonly EventSystem m_EventSystem;
		public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
		public GameObject selectedObject { get { return m_EventSystem == null ? null : m_EventSystem.currentSelectedGameObject; } set { m_EventSystem?.SetSelectedGameObject(value, this); } }
	}
	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }
		public enum FramePressState { Pressed = 0, Released = 1, PressedAndReleased = 2, NotChanged = 3 }
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public GameObject pointerEnter { get; set; }
		public GameObject lastPress { get; private set; }
		public GameObject rawPointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
		public GameObject pointerPress { get { return m_pointerPress; } set { if (m_pointerPress != value) { lastPress = m_pointerPress; m_pointerPress = value; } } }
		GameObject m_pointerPress;
		public bool eligibleForClick { get; set; }
		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public float clickTime { get; set; }
		public int clickCount { get; set; }
		public Vector2 scrollDelta { get; set; }
		public bool useDragThreshold { get; set; }
		public bool dragging { get; set; }
		public InputButton button { get; set; }
		public bool IsPointerMoving() { return delta.sqrMagnitude > 0f; }
		public bool IsScrolling() { return scrollDelta.sqrMagnitude > 0f; }
	}

	/// <summary>UI script base: the messages are protected virtual, as in Unity.</summary>
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
		public virtual bool IsActive() { return isActiveAndEnabled; }
		protected virtual void OnRectTransformDimensionsChange() { }
		protected virtual void OnBeforeTransformParentChanged() { }
		protected virtual void OnTransformParentChanged() { }
		protected virtual void OnDidApplyAnimationProperties() { }
		protected virtual void OnCanvasGroupChanged() { }
		protected virtual void OnCanvasHierarchyChanged() { }
		public bool IsDestroyed() { return this == null; }
	}

	/// <summary>Selection only; pointer events come from EngineHost.Click.</summary>
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> systems = new List<EventSystem>();
		/// <summary>
		/// Setting a system that is not enabled still puts it first here; Unity's setter moves only
		/// a system already in its list and logs an error for any other.
		/// </summary>
		public static EventSystem current { get { return systems.Count > 0 ? systems[0] : null; } set { if (value != null) { systems.Remove(value); systems.Insert(0, value); } } }
		GameObject m_selected;
		public GameObject firstSelectedGameObject;
		public bool sendNavigationEvents = true;
		public int pixelDragThreshold = 10;
		public bool alreadySelecting { get; private set; }
		public GameObject currentSelectedGameObject { get { return m_selected; } }
		protected override void OnEnable() { systems.Add(this); }
		protected override void OnDisable() { systems.Remove(this); }
		public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (alreadySelecting || selected == m_selected) return;
			alreadySelecting = true;
			// Select and deselect handlers here run on every matching component, enabled or not,
			// while Unity's ExecuteEvents skips components that are not active and enabled.
			if (m_selected) foreach (IDeselectHandler h in m_selected.GetComponents<IDeselectHandler>()) h.OnDeselect(pointer);
			m_selected = selected;
			if (m_selected) foreach (ISelectHandler h in m_selected.GetComponents<ISelectHandler>()) h.OnSelect(pointer);
			alreadySelecting = false;
		}
		/// <summary>
		/// Both overloads always give false here; Unity asks the current input module whether the
		/// pointer is over a UI object.
		/// </summary>
		public bool IsPointerOverGameObject() { return false; }
		public bool IsPointerOverGameObject(int pointerId) { return false; }
	}
}

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
	public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
	public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }
	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	/// <summary>Alpha, interactable and blocksRaycasts apply to children (until ignoreParentGroups), as Unity's do.</summary>
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public int sortingOrder { get; set; }
		public bool overrideSorting { get; set; }
		public float scaleFactor { get; set; } = 1f;
		public bool pixelPerfect { get; set; }
		public Camera worldCamera { get; set; }
		public bool isRootCanvas { get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; } }
		public Canvas rootCanvas { get { Canvas[] all = GetComponentsInParent<Canvas>(true); return all[all.Length - 1]; } }
		/// <summary>
		/// Empty in this stub, so it rebuilds nothing; Unity runs the pending layout and graphic
		/// updates at once. Queued graphics here wait for the rebuild after LateUpdate.
		/// </summary>
		public static void ForceUpdateCanvases() { }
	}

	/// <summary>What a Graphic hands over to be drawn: colour/alpha, materials, texture and a copy of the last mesh.</summary>
	public sealed class CanvasRenderer : Component
	{
		Color m_color = Color.white;
		[NonSerialized] Mesh m_Mesh;
		[NonSerialized] Material[] m_Materials = new Material[0];
		[NonSerialized] Texture m_Texture;
		public float GetAlpha() { return m_color.a; }
		public void SetAlpha(float alpha) { m_color.a = alpha; }
		public Color GetColor() { return m_color; }
		public void SetColor(Color color) { m_color = color; }
		public bool cull { get; set; }
		public int materialCount
		{
			get { return m_Materials.Length; }
			set { Material[] m = new Material[Math.Max(0, value)]; Array.Copy(m_Materials, m, Math.Min(m.Length, m_Materials.Length)); m_Materials = m; }
		}
		public void SetMaterial(Material material, int index) { if (index >= materialCount) materialCount = index + 1; m_Materials[index] = material; }
		public void SetMaterial(Material material, Texture texture) { if (materialCount == 0) materialCount = 1; m_Materials[0] = material; m_Texture = texture; }
		public Material GetMaterial() { return GetMaterial(0); }
		public Material GetMaterial(int index) { return index < m_Materials.Length ? m_Materials[index] : null; }
		public void SetTexture(Texture texture) { m_Texture = texture; }
		/// <summary>Keeps a copy: the mesh passed in is usually Graphic's shared worker mesh.</summary>
		public void SetMesh(Mesh mesh)
		{
			if (mesh == null) { m_Mesh = null; return; }
			m_Mesh = new Mesh { name = mesh.name, vertices = mesh.vertices, colors32 = mesh.colors32, uv = mesh.uv, uv2 = mesh.uv2, normals = mesh.normals, tangents = mesh.tangents };
			m_Mesh.subMeshCount = mesh.subMeshCount;
			for (int i = 0; i < mesh.subMeshCount; i++) m_Mesh.SetIndices(mesh.GetIndices(i), mesh.GetTopology(i), i);
		}
		/// <summary>Removes the mesh (nothing is drawn until the next SetMesh).</summary>
		public void Clear() { m_Mesh = null; }
		internal Mesh mesh { get { return m_Mesh; } }
		internal Texture texture { get { return m_Texture; } }
	}
}

namespace UnityEngine.UI
{
	/// <summary>
	/// Base of drawable UI: colour, material and the CanvasRenderer alpha (CrossFade* tween it in game time).
	/// SetVerticesDirty/SetMaterialDirty (on an active graphic) queue it; once a frame, after LateUpdate (as Unity's
	/// Canvas.willRenderCanvases), each queued graphic is rebuilt: UpdateGeometry runs OnPopulateMesh into a
	/// VertexHelper and hands the mesh to the CanvasRenderer, UpdateMaterial hands over the material.
	/// </summary>
	[RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		static readonly List<Graphic> s_Queued = new List<Graphic>();
		static readonly VertexHelper s_VertexHelper = new VertexHelper();
		static Mesh s_WorkerMesh;
		[SerializeField] protected Color m_Color = Color.white;
		[SerializeField] protected Material m_Material;
		[NonSerialized] bool m_VertsDirty, m_MaterialDirty;
		public virtual Color color { get { return m_Color; } set { m_Color = value; SetVerticesDirty(); } }
		public virtual Material material { get { return m_Material ?? defaultMaterial; } set { m_Material = value; SetMaterialDirty(); } }
		public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
		public static Material defaultGraphicMaterial { get; } = new Material((Shader)null) { name = "Default UI Material" };
		/// <summary>
		/// Returns material unchanged; Unity's materialForRendering passes it through each
		/// IMaterialModifier component on the object, such as a Mask's.
		/// </summary>
		public virtual Material materialForRendering { get { return material; } }
		public virtual Texture mainTexture { get { return null; } }
		public virtual bool raycastTarget { get; set; } = true;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>(); } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
		/// <summary>
		/// A fixed -1 here; Unity gives the CanvasRenderer's absolute depth, which is -1 only when
		/// the graphic is not drawn.
		/// </summary>
		public int depth { get { return -1; } }
		/// <summary>The mesh that Graphics build into before handing it to their CanvasRenderer.</summary>
		protected static Mesh workerMesh { get { if (s_WorkerMesh == null) s_WorkerMesh = new Mesh { name = "Shared UI Mesh" }; return s_WorkerMesh; } }

		public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
		public virtual void SetLayoutDirty() { if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
		public virtual void SetVerticesDirty() { if (!IsActive()) return; m_VertsDirty = true; Queue(this); }
		public virtual void SetMaterialDirty() { if (!IsActive()) return; m_MaterialDirty = true; Queue(this); }
		public virtual void Rebuild(CanvasUpdate update)
		{
			CanvasRenderer cr = canvasRenderer;
			if (update != CanvasUpdate.PreRender || cr == null || cr.cull) return;
			if (m_VertsDirty) { m_VertsDirty = false; UpdateGeometry(); }
			if (m_MaterialDirty) { m_MaterialDirty = false; UpdateMaterial(); }
		}
		protected virtual void UpdateGeometry()
		{
			s_VertexHelper.Clear();
			Rect r = rectTransform != null ? rectTransform.rect : new Rect(0, 0, -1, -1);
			if (r.width >= 0 && r.height >= 0) OnPopulateMesh(s_VertexHelper);
			// No IMeshModifier component is applied before the mesh is filled, unlike Unity, which
			// lets each such component (Outline, Shadow) change the vertices first.
			s_VertexHelper.FillMesh(workerMesh);
			canvasRenderer.SetMesh(workerMesh);
		}
		protected virtual void UpdateMaterial()
		{
			CanvasRenderer cr = canvasRenderer;
			cr.materialCount = 1;
			cr.SetMaterial(materialForRendering, 0);
			cr.SetTexture(mainTexture);
		}
		/// <summary>One quad over the rect, in the graphic's colour.</summary>
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			Rect r = GetPixelAdjustedRect();
			vh.Clear();
			UIVertex[] quad = new UIVertex[4];
			Vector2[] corners = { new Vector2(r.xMin, r.yMin), new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMax), new Vector2(r.xMax, r.yMin) };
			Vector2[] uvs = { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
			for (int i = 0; i < 4; i++)
			{
				quad[i] = UIVertex.simpleVert;
				quad[i].position = corners[i];
				quad[i].uv0 = uvs[i];
				quad[i].color = color;
			}
			vh.AddUIVertexQuad(quad);
		}
		protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
		protected override void OnDisable()
		{
			s_Queued.Remove(this);
			CanvasRenderer cr = canvasRenderer;
			if (cr != null) cr.Clear();
			base.OnDisable();
		}
		protected override void OnRectTransformDimensionsChange() { if (gameObject.activeInHierarchy) { SetLayoutDirty(); SetVerticesDirty(); } }
		/// <summary>
		/// Gives the rect unchanged; Unity snaps it to screen pixels when the canvas is pixel
		/// perfect.
		/// </summary>
		public Rect GetPixelAdjustedRect() { return rectTransform != null ? rectTransform.rect : new Rect(); }
		/// <summary>
		/// Returns the point unchanged; Unity rounds it to a pixel when the canvas is pixel
		/// perfect.
		/// </summary>
		public Vector2 PixelAdjustPoint(Vector2 point) { return point; }

		static void Queue(Graphic g) { if (!s_Queued.Contains(g)) s_Queued.Add(g); }
		/// <summary>Rebuilds the graphics queued so far (those queued while this runs wait for the next frame).</summary>
		internal static void RebuildQueued()
		{
			Graphic[] queued = s_Queued.ToArray();
			s_Queued.Clear();
			foreach (Graphic g in queued)
			{
				if (g == null || !g.IsActive()) continue;
				try { g.Rebuild(CanvasUpdate.PreRender); }
				catch (Exception e) { Engine.Report(e); }
			}
		}
		internal static void ClearQueue() { s_Queued.Clear(); }

		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { Fade(c => { c.a = alpha; return c; }, duration, ignoreTimeScale); }
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { Fade(c => useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, c.a), duration, ignoreTimeScale); }
		[NonSerialized] Coroutine fade;
		void Fade(Func<Color, Color> target, float duration, bool ignoreTimeScale)
		{
			CanvasRenderer cr = canvasRenderer;
			if (cr == null) return;
			if (fade != null) StopCoroutine(fade);
			fade = null;
			if (duration <= 0 || !isActiveAndEnabled) { cr.SetColor(target(cr.GetColor())); return; }
			fade = StartCoroutine(FadeRoutine(cr, cr.GetColor(), target(cr.GetColor()), duration, ignoreTimeScale));
		}
		static IEnumerator FadeRoutine(CanvasRenderer cr, Color from, Color to, float duration, bool ignoreTimeScale)
		{
			for (float t = 0; t < duration; t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime) { cr.SetColor(Color.Lerp(from, to, t / duration)); yield return null; }
			cr.SetColor(to);
		}
	}

	public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

	public abstract class MaskableGraphic : Graphic
	{
		public bool maskable { get; set; } = true;
	}

	/// <summary>
	/// Text with its settings, laid out by TextGenerator (fixed advance of half the font size per character, lines
	/// broken at the rect's width). Changing a setting marks the mesh dirty, as in Unity. No font, no mesh.
	/// </summary>
	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] Font m_Font;
		[SerializeField] int m_FontSize = 14;
		[SerializeField] FontStyle m_FontStyle;
		[SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
		[SerializeField] bool m_AlignByGeometry;
		[SerializeField] float m_LineSpacing = 1f;
		[SerializeField] bool m_RichText = true;
		[SerializeField] bool m_BestFit;
		[SerializeField] int m_MinSize = 10, m_MaxSize = 40;
		[SerializeField] HorizontalWrapMode m_HorizontalOverflow;
		[SerializeField] VerticalWrapMode m_VerticalOverflow;
		[NonSerialized] TextGenerator m_TextCache, m_TextCacheForLayout;

		public virtual string text { get { return m_Text; } set { if (m_Text != value) { m_Text = value ?? string.Empty; SetVerticesDirty(); SetLayoutDirty(); } } }
		public Font font { get { return m_Font; } set { if (m_Font != value) { m_Font = value; SetAllDirty(); } } }
		public int fontSize { get { return m_FontSize; } set { Set(ref m_FontSize, value); } }
		public FontStyle fontStyle { get { return m_FontStyle; } set { Set(ref m_FontStyle, value); } }
		public TextAnchor alignment { get { return m_Alignment; } set { Set(ref m_Alignment, value); } }
		public bool alignByGeometry { get { return m_AlignByGeometry; } set { Set(ref m_AlignByGeometry, value); } }
		public float lineSpacing { get { return m_LineSpacing; } set { Set(ref m_LineSpacing, value); } }
		public bool supportRichText { get { return m_RichText; } set { Set(ref m_RichText, value); } }
		public bool resizeTextForBestFit { get { return m_BestFit; } set { Set(ref m_BestFit, value); } }
		public int resizeTextMinSize { get { return m_MinSize; } set { Set(ref m_MinSize, value); } }
		public int resizeTextMaxSize { get { return m_MaxSize; } set { Set(ref m_MaxSize, value); } }
		public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { Set(ref m_HorizontalOverflow, value); } }
		public VerticalWrapMode verticalOverflow { get { return m_VerticalOverflow; } set { Set(ref m_VerticalOverflow, value); } }
		void Set<T>(ref T field, T value) { if (EqualityComparer<T>.Default.Equals(field, value)) return; field = value; SetVerticesDirty(); SetLayoutDirty(); }

		/// <summary>
		/// Fixed at 1 here; Unity derives it from the canvas scale factor, or from the ratio of
		/// sizes for a font that is not dynamic, and positions and preferred sizes scale with it.
		/// </summary>
		public float pixelsPerUnit { get { return 1f; } }
		public override Texture mainTexture { get { return font != null && font.material != null ? font.material.mainTexture : null; } }
		public TextGenerator cachedTextGenerator { get { return m_TextCache ?? (m_TextCache = new TextGenerator()); } }
		public TextGenerator cachedTextGeneratorForLayout { get { return m_TextCacheForLayout ?? (m_TextCacheForLayout = new TextGenerator()); } }
		public virtual float preferredWidth { get { return cachedTextGeneratorForLayout.GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero)) / pixelsPerUnit; } }
		/// <summary>The height of the text wrapped at the rect's width.</summary>
		public virtual float preferredHeight { get { return cachedTextGeneratorForLayout.GetPreferredHeight(m_Text, GetGenerationSettings(new Vector2(GetPixelAdjustedRect().size.x, 0f))) / pixelsPerUnit; } }
		public Text() { m_Color = new Color(0.196f, 0.196f, 0.196f, 1f); }

		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			return new TextGenerationSettings
			{
				generationExtents = extents, font = font, fontSize = fontSize, fontStyle = fontStyle, color = color,
				lineSpacing = lineSpacing, richText = supportRichText, scaleFactor = pixelsPerUnit, textAnchor = alignment,
				alignByGeometry = alignByGeometry, resizeTextForBestFit = resizeTextForBestFit, resizeTextMinSize = resizeTextMinSize,
				resizeTextMaxSize = resizeTextMaxSize, updateBounds = false, horizontalOverflow = horizontalOverflow,
				verticalOverflow = verticalOverflow, pivot = rectTransform != null ? rectTransform.pivot : new Vector2(0.5f, 0.5f), generateOutOfBounds = false
			};
		}
		/// <summary>Where in the rect (0..1) the anchor puts the text.</summary>
		public static Vector2 GetTextAnchorPivot(TextAnchor anchor)
		{
			int a = (int)anchor;
			return new Vector2((a % 3) * 0.5f, 1f - (a / 3) * 0.5f);
		}

		protected override void OnPopulateMesh(VertexHelper toFill)
		{
			if (font == null) return;
			toFill.Clear();
			TextGenerator gen = cachedTextGenerator;
			gen.Populate(text, GetGenerationSettings(rectTransform.rect.size));
			IList<UIVertex> verts = gen.verts;
			UIVertex[] quad = new UIVertex[4];
			for (int i = 0; i + 3 < verts.Count; i += 4)
			{
				for (int j = 0; j < 4; j++) quad[j] = verts[i + j];
				toFill.AddUIVertexQuad(quad);
			}
		}

		static readonly Dictionary<Type, bool> ownMesh = new Dictionary<Type, bool>();
		/// <summary>True for a Text subclass that builds its mesh itself (overrides OnPopulateMesh), e.g. a rich-text component.</summary>
		internal bool DrawsOwnMesh
		{
			get
			{
				Type t = GetType();
				if (!ownMesh.TryGetValue(t, out bool own))
					ownMesh[t] = own = t.GetMethod("OnPopulateMesh", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(VertexHelper) }, null).DeclaringType != typeof(Text);
				return own;
			}
		}
		/// <summary>
		/// The characters the last mesh shows: each quad with a glyph (see TextGenerator) that has an area and some
		/// alpha, in mesh order, with a '\n' wherever the source text had one between two shown glyphs.
		/// </summary>
		internal string ShownText()
		{
			CanvasRenderer cr = canvasRenderer;
			Mesh mesh = cr != null ? cr.mesh : null;
			if (mesh == null) return string.Empty;
			Vector3[] v = mesh.vertices;
			Color32[] c = mesh.colors32;
			Vector2[] uv = mesh.uv, lines = mesh.uv2;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			int lastLine = -1;
			for (int q = 0; q + 3 < v.Length && q + 3 < uv.Length; q += 4)
			{
				float u = Math.Min(Math.Min(uv[q].x, uv[q + 1].x), Math.Min(uv[q + 2].x, uv[q + 3].x));
				int code = (int)Math.Round(u * TextGenerator.AtlasColumns);
				if (code <= 0) continue;
				float minX = v[q].x, maxX = v[q].x, minY = v[q].y, maxY = v[q].y;
				byte alpha = 0;
				for (int j = 0; j < 4; j++)
				{
					minX = Math.Min(minX, v[q + j].x); maxX = Math.Max(maxX, v[q + j].x);
					minY = Math.Min(minY, v[q + j].y); maxY = Math.Max(maxY, v[q + j].y);
					if (q + j < c.Length) alpha = Math.Max(alpha, c[q + j].a);
				}
				if (alpha == 0 || maxX - minX < 1e-3f || maxY - minY < 1e-3f) continue;
				int line = q < lines.Length ? (int)Math.Round(lines[q].x) : 0;
				if (lastLine >= 0 && line > lastLine) sb.Append('\n', line - lastLine);
				lastLine = line;
				sb.Append((char)code);
			}
			return sb.ToString();
		}
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
		public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }
		[SerializeField] Sprite m_Sprite;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; SetAllDirty(); } }
		public Sprite overrideSprite { get { return m_Override ?? m_Sprite; } set { m_Override = value; SetAllDirty(); } }
		Sprite m_Override;
		public Type type { get; set; }
		public FillMethod fillMethod { get; set; }
		/// <summary>
		/// The sprite, type and fill settings never reach the mesh: this Image keeps Graphic's
		/// single quad over its rect, and these setters mark nothing dirty. Unity's Image builds
		/// simple, sliced, tiled or filled geometry from the sprite and redraws when they change.
		/// </summary>
		public float fillAmount { get { return m_fill; } set { m_fill = Mathf.Clamp01(value); } }
		float m_fill = 1f;
		public bool fillCenter { get; set; } = true;
		public bool fillClockwise { get; set; } = true;
		public int fillOrigin { get; set; }
		public bool preserveAspect { get; set; }
		public override Texture mainTexture { get { return overrideSprite != null ? overrideSprite.texture : null; } }
		/// <summary>
		/// Sets sizeDelta to the sprite's rect in pixels without touching the anchors. Unity
		/// divides by pixelsPerUnit, first sets anchorMax to anchorMin so the size is absolute, and
		/// then marks everything dirty.
		/// </summary>
		public void SetNativeSize() { if (overrideSprite != null) rectTransform.sizeDelta = overrideSprite.rect.size; }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
		public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
		public override Texture mainTexture { get { return texture; } }
		/// <summary>
		/// Uses the texture's full size and leaves the anchors alone. Unity scales it by the
		/// uvRect's width and height and rounds it, and first sets anchorMax to anchorMin.
		/// </summary>
		public void SetNativeSize() { if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width, texture.height); }
	}

	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color selectedColor { get; set; }
		public Color disabledColor { get; set; }
		public float colorMultiplier { get; set; }
		public float fadeDuration { get; set; }
		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
					selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
				};
			}
		}
	}

	/// <summary>Interactable unless it or a parent CanvasGroup (up to one with ignoreParentGroups) says otherwise.</summary>
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public Transition transition { get; set; } = Transition.ColorTint;
		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
		public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }
		public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }
		protected override void Awake() { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				bool stop = false;
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
				{
					if (!g.enabled) continue;
					if (!g.interactable) return false;
					if (g.ignoreParentGroups) stop = true;
				}
				if (stop) break;
			}
			return true;
		}
		public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
		/// <summary>
		/// These pointer and selection handlers do nothing here. Unity's Selectable selects the
		/// object on a left press and runs its colour, sprite or animation transitions on the
		/// target graphic.
		/// </summary>
		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
		void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
		public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
		public virtual void OnSubmit(BaseEventData eventData) { Press(); }
	}

	public class Slider : Selectable
	{
		public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		[SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();
		public RectTransform fillRect;
		public RectTransform handleRect;
		public Direction direction { get; set; }
		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value, true); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, true); } }
		public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value, true); } }
		public virtual float value { get { return m_Value; } set { Set(value, true); } }
		public float normalizedValue { get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0 : Mathf.InverseLerp(m_MinValue, m_MaxValue, m_Value); } set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); } }
		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public virtual void SetValueWithoutNotify(float input) { Set(input, false); }
		protected virtual void Set(float input, bool sendCallback)
		{
			float v = Mathf.Clamp(input, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
			if (m_WholeNumbers) v = Mathf.Round(v);
			if (v == m_Value) return;
			// Only the value changes. fillRect and handleRect are never moved, while Unity's
			// slider repositions them to match the new value.
			m_Value = v;
			if (sendCallback) m_OnValueChanged.Invoke(v);
		}
	}

	/// <summary>The field's text only (typing comes from the host setting it).</summary>
	public class InputField : Selectable
	{
		[SerializeField] protected string m_Text = string.Empty;
		/// <summary>
		/// Stores the text with no validation, character limit or event. Unity's setter applies the
		/// content type and limit, updates the text component and raises onValueChanged.
		/// </summary>
		public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
	}

	/// <summary>
	/// Scroll position over a content rect: a normalized position of 0 shows the content's bottom (left) edge at the
	/// viewport's, 1 its top (right) edge; setting it moves the content. Viewport = the viewport rect or this one.
	/// </summary>
	public class ScrollRect : UIBehaviour
	{
		[SerializeField] RectTransform m_Content, m_Viewport;
		[SerializeField] bool m_Horizontal = true, m_Vertical = true;
		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(value, 0); } }
		public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }
		public Vector2 normalizedPosition { get { return new Vector2(GetNormalized(0), GetNormalized(1)); } set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); } }
		RectTransform View { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

		// The content's min corner in the view's space, and the part of the content the view can't show
		float ContentMin(int axis, out float hidden)
		{
			RectTransform view = View;
			Rect c = m_Content.rect;
			hidden = c.size[axis] - view.rect.size[axis];
			return view.InverseTransformPoint(m_Content.TransformPoint(new Vector3(c.xMin, c.yMin)))[axis];
		}
		float GetNormalized(int axis)
		{
			if (m_Content == null) return 0;
			float min = ContentMin(axis, out float hidden), viewMin = View.rect.min[axis];
			if (hidden <= 0) return viewMin > min ? 1 : 0;
			return (viewMin - min) / hidden;
		}
		void SetNormalized(float value, int axis)
		{
			if (m_Content == null) return;
			float min = ContentMin(axis, out float hidden);
			float wanted = View.rect.min[axis] - value * hidden;
			Vector3 delta = Vector3.zero;
			delta[axis] = wanted - min;
			if (Math.Abs(delta[axis]) < 1e-4f) return;
			m_Content.position += View.TransformVector(delta);
		}
		/// <summary>
		/// ScrollRect here declares none of the drag or scroll handler interfaces, and these bodies
		/// are empty. The content moves only through the normalized positions, while Unity's
		/// ScrollRect drags and scrolls it with inertia and elasticity.
		/// </summary>
		public virtual void OnBeginDrag(PointerEventData eventData) { }
		public virtual void OnDrag(PointerEventData eventData) { }
		public virtual void OnEndDrag(PointerEventData eventData) { }
	}

	/// <summary>Resizes its rect to keep aspectRatio (width / height) as the mode says, when either is set or it is enabled.</summary>
	public class AspectRatioFitter : UIBehaviour
	{
		public enum AspectMode { None = 0, WidthControlsHeight = 1, HeightControlsWidth = 2, FitInParent = 3, EnvelopeParent = 4 }
		[SerializeField] AspectMode m_AspectMode;
		[SerializeField] float m_AspectRatio = 1f;
		public AspectMode aspectMode { get { return m_AspectMode; } set { m_AspectMode = value; Fit(); } }
		public float aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; Fit(); } }
		/// <summary>
		/// Fits only on enable and when the mode or ratio is set. Unity's fitter also refits when
		/// its own rect or its parent's changes size.
		/// </summary>
		protected override void OnEnable() { base.OnEnable(); Fit(); }
		void Fit()
		{
			RectTransform rt = transform as RectTransform;
			if (rt == null || !IsActive() || m_AspectRatio <= 0) return;
			switch (m_AspectMode)
			{
				case AspectMode.WidthControlsHeight: rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width / m_AspectRatio); break;
				case AspectMode.HeightControlsWidth: rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * m_AspectRatio); break;
				case AspectMode.FitInParent:
				case AspectMode.EnvelopeParent:
					Vector2 p = rt.parent is RectTransform parent ? parent.rect.size : rt.rect.size;
					bool byHeight = (p.x / Math.Max(p.y, 1e-5f) > m_AspectRatio) == (m_AspectMode == AspectMode.FitInParent);
					Vector2 size = byHeight ? new Vector2(p.y * m_AspectRatio, p.y) : new Vector2(p.x, p.x / m_AspectRatio);
					rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.anchoredPosition = Vector2.zero;
					rt.sizeDelta = size - p;
					break;
			}
		}
	}

	public static class LayoutRebuilder
	{
		/// <summary>
		/// Empty in this stub, so nothing is queued and layout groups and fitters never rebuild.
		/// Unity queues the layout root for a rebuild before the next render.
		/// </summary>
		public static void MarkLayoutForRebuild(RectTransform rect) { }
		/// <summary>
		/// Empty in this stub; Unity recalculates the layout under the given root at once.
		/// </summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}
}
