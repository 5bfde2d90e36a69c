// Stand-in for the Unity engine (UnityEngine.UI, EventSystems, Events, Canvas*): UI components keep their state; clicks come from EngineHost.Click. Not the real engine; see README.
using System;
using System.Collections;
using System.Collections.Generic;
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
		[Serializable] internal class PersistentCall { internal Object target; internal string method; internal object[] arguments; }
		internal readonly List<PersistentCall> m_persistentCalls = new List<PersistentCall>();
		internal readonly List<Delegate> m_calls = new List<Delegate>();
		public int GetPersistentEventCount() { return m_persistentCalls.Count; }
		public void RemoveAllListeners() { m_calls.Clear(); }
		internal void CallPersistent()
		{
			foreach (PersistentCall p in m_persistentCalls.ToArray())
				if (p.target) p.target.GetType().GetMethod(p.method, new List<object>(p.arguments).ConvertAll(a => a.GetType()).ToArray()).Invoke(p.target, p.arguments);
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
		public void Invoke(T0 arg0) { CallPersistent(); foreach (UnityAction<T0> d in m_calls.ToArray()) d(arg0); }
	}
	[Serializable] public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { m_calls.Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { m_calls.Remove(call); }
		public void Invoke(T0 arg0, T1 arg1) { CallPersistent(); foreach (UnityAction<T0, T1> d in m_calls.ToArray()) d(arg0, arg1); }
	}
	[Serializable] public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) { m_calls.Add(call); }
		public void RemoveListener(UnityAction<T0, T1, T2> call) { m_calls.Remove(call); }
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) { CallPersistent(); foreach (UnityAction<T0, T1, T2> d in m_calls.ToArray()) d(arg0, arg1, arg2); }
	}
}

namespace UnityEditor.Events
{
	/// <summary>How a scene (here: the host that builds it) sets inspector listeners on a UnityEvent.</summary>
	public static class UnityEventTools
	{
		public static void AddVoidPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction call) { Add(unityEvent, call, new object[0]); }
		public static void AddStringPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction<string> call, string argument) { Add(unityEvent, call, new object[] { argument }); }
		public static void AddIntPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction<int> call, int argument) { Add(unityEvent, call, new object[] { argument }); }
		static void Add(UnityEngine.Events.UnityEventBase unityEvent, Delegate call, object[] arguments)
		{
			unityEvent.m_persistentCalls.Add(new UnityEngine.Events.UnityEventBase.PersistentCall { target = (UnityEngine.Object)call.Target, method = call.Method.Name, arguments = arguments });
		}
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
			if (m_selected) foreach (IDeselectHandler h in m_selected.GetComponents<IDeselectHandler>()) h.OnDeselect(pointer);
			m_selected = selected;
			if (m_selected) foreach (ISelectHandler h in m_selected.GetComponents<ISelectHandler>()) h.OnSelect(pointer);
			alreadySelecting = false;
		}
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
		public static void ForceUpdateCanvases() { }
	}

	public sealed class CanvasRenderer : Component
	{
		Color m_color = Color.white;
		public float GetAlpha() { return m_color.a; }
		public void SetAlpha(float alpha) { m_color.a = alpha; }
		public Color GetColor() { return m_color; }
		public void SetColor(Color color) { m_color = color; }
		public bool cull { get; set; }
		public int materialCount { get; set; }
		public void Clear() { }
	}
}

namespace UnityEngine.UI
{
	/// <summary>Base of drawable UI: colour, material and the CanvasRenderer alpha (CrossFade* tween it in game time).</summary>
	[RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Color m_Color = Color.white;
		[SerializeField] protected Material m_Material;
		public virtual Color color { get { return m_Color; } set { m_Color = value; SetVerticesDirty(); } }
		public virtual Material material { get { return m_Material ?? defaultMaterial; } set { m_Material = value; SetMaterialDirty(); } }
		public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
		public static Material defaultGraphicMaterial { get; } = new Material((Shader)null) { name = "Default UI Material" };
		public virtual Material materialForRendering { get { return material; } }
		public virtual Texture mainTexture { get { return null; } }
		public virtual bool raycastTarget { get; set; } = true;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>(); } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
		public int depth { get { return -1; } }
		public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
		public virtual void SetLayoutDirty() { }
		public virtual void SetVerticesDirty() { }
		public virtual void SetMaterialDirty() { }
		public virtual void Rebuild(CanvasUpdate update) { }
		public Vector2 PixelAdjustPoint(Vector2 point) { return point; }

		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { Fade(c => { c.a = alpha; return c; }, duration); }
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { Fade(c => useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, c.a), duration); }
		Coroutine fade;
		void Fade(Func<Color, Color> target, float duration)
		{
			CanvasRenderer cr = canvasRenderer;
			if (cr == null) return;
			if (fade != null) StopCoroutine(fade);
			fade = null;
			if (duration <= 0 || !isActiveAndEnabled) { cr.SetColor(target(cr.GetColor())); return; }
			fade = StartCoroutine(FadeRoutine(cr, cr.GetColor(), target(cr.GetColor()), duration));
		}
		static IEnumerator FadeRoutine(CanvasRenderer cr, Color from, Color to, float duration)
		{
			for (float t = 0; t < duration; t += Time.deltaTime) { cr.SetColor(Color.Lerp(from, to, t / duration)); yield return null; }
			cr.SetColor(to);
		}
	}

	public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

	public abstract class MaskableGraphic : Graphic
	{
		public bool maskable { get; set; } = true;
	}

	/// <summary>Text with its settings; preferred sizes use a fixed advance of half the font size per character.</summary>
	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = string.Empty;
		public virtual string text { get { return m_Text; } set { if (m_Text != value) { m_Text = value ?? string.Empty; SetVerticesDirty(); } } }
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
		public bool alignByGeometry { get; set; }
		public float lineSpacing { get; set; } = 1f;
		public bool supportRichText { get; set; } = true;
		public bool resizeTextForBestFit { get; set; }
		public int resizeTextMinSize { get; set; } = 10;
		public int resizeTextMaxSize { get; set; } = 40;
		public HorizontalWrapMode horizontalOverflow { get; set; }
		public VerticalWrapMode verticalOverflow { get; set; }
		public float pixelsPerUnit { get { return 1f; } }
		public override Texture mainTexture { get { return font != null && font.material != null ? font.material.mainTexture : null; } }
		public virtual float preferredWidth
		{
			get { float w = 0; foreach (string line in m_Text.Split('\n')) w = Math.Max(w, line.Length * fontSize * 0.5f); return w; }
		}
		public virtual float preferredHeight { get { return m_Text.Length == 0 ? 0 : m_Text.Split('\n').Length * fontSize * lineSpacing; } }
		public Text() { m_Color = new Color(0.196f, 0.196f, 0.196f, 1f); }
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
		public float fillAmount { get { return m_fill; } set { m_fill = Mathf.Clamp01(value); } }
		float m_fill = 1f;
		public bool fillCenter { get; set; } = true;
		public bool fillClockwise { get; set; } = true;
		public int fillOrigin { get; set; }
		public bool preserveAspect { get; set; }
		public override Texture mainTexture { get { return overrideSprite != null ? overrideSprite.texture : null; } }
		public void SetNativeSize() { if (overrideSprite != null) rectTransform.sizeDelta = overrideSprite.rect.size; }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
		public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
		public override Texture mainTexture { get { return texture; } }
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
			m_Value = v;
			if (sendCallback) m_OnValueChanged.Invoke(v);
		}
	}

	public static class LayoutRebuilder
	{
		public static void MarkLayoutForRebuild(RectTransform rect) { }
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}
}
