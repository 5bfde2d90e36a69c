// Stand-in for the Unity engine (UnityEngine Component, Behaviour, Transform, RectTransform): the hierarchy. Not the real engine; see README.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject == null ? null : m_gameObject.transform; } }
		internal override string GetObjectName() { return m_gameObject == null ? null : m_gameObject.name; }
		internal override void SetObjectName(string value) { m_gameObject.name = value; }
		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
		public bool CompareTag(string tag) { return m_gameObject.CompareTag(tag); }

		public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }
		public Component[] GetComponents(Type type) { return m_gameObject.GetComponents(type); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public void GetComponents<T>(List<T> results) { m_gameObject.GetComponents(results); }
		public Component GetComponentInChildren(Type t) { return m_gameObject.GetComponentInChildren(t); }
		public Component GetComponentInChildren(Type t, bool includeInactive) { return m_gameObject.GetComponentInChildren(t, includeInactive); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type t) { return m_gameObject.GetComponentsInChildren(t); }
		public Component[] GetComponentsInChildren(Type t, bool includeInactive) { return m_gameObject.GetComponentsInChildren(t, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { m_gameObject.GetComponentsInChildren(includeInactive, result); }
		public void GetComponentsInChildren<T>(List<T> results) { m_gameObject.GetComponentsInChildren(results); }
		public Component GetComponentInParent(Type t) { return m_gameObject.GetComponentInParent(t); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
		public T GetComponentInParent<T>(bool includeInactive) { return m_gameObject.GetComponentInParent<T>(includeInactive); }
		public Component[] GetComponentsInParent(Type t, bool includeInactive = false) { return m_gameObject.GetComponentsInParent(t, includeInactive); }
		public T[] GetComponentsInParent<T>() { return m_gameObject.GetComponentsInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { return m_gameObject.GetComponentsInParent<T>(includeInactive); }
		public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { m_gameObject.GetComponentsInParent(includeInactive, results); }

		public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_gameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName) { m_gameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object parameter) { m_gameObject.BroadcastMessage(methodName, parameter); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, parameter, options); }
		public void SendMessageUpwards(string methodName) { m_gameObject.SendMessageUpwards(methodName); }
		public void SendMessageUpwards(string methodName, object value) { m_gameObject.SendMessageUpwards(methodName, value); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { m_gameObject.SendMessageUpwards(methodName, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessageUpwards(methodName, value, options); }
	}

	/// <summary>A component that can be enabled; MonoBehaviours get OnEnable/OnDisable when this changes on an active object.</summary>
	public class Behaviour : Component
	{
		bool m_enabled = true;
		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (this is MonoBehaviour mb && !destroyed) Engine.EnabledChanged(mb);
			}
		}
		public bool isActiveAndEnabled { get { return m_enabled && !destroyed && m_gameObject != null && m_gameObject.activeInHierarchy; } }
	}

	public enum Space { World = 0, Self = 1 }

	/// <summary>Position, rotation and scale, parent and ordered children. World values are composed from the parents.</summary>
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform m_parent;
		[NonSerialized] internal List<Transform> m_children = new List<Transform>();
		Vector3 m_localPosition;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;

		internal Transform() { }

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
		public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }
		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}
		public Vector3 lossyScale { get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		/// <summary>
		/// Scales are multiplied axis by axis, ignoring rotation between levels: under a parent
		/// scaled (2,1,1), a child turned 90° about z maps its local (1,0,0) to (0,2,0) here, but
		/// to (0,1,0) in Unity, which composes the full matrices.
		/// </summary>
		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale, v = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public Vector3 TransformVector(Vector3 v) { return rotation * Vector3.Scale(lossyScale, v); }

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate(Vector3 translation, Space relativeTo) { position += relativeTo == Space.World ? translation : TransformDirection(translation); }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
		public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
		public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) m_localRotation = m_localRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle)); }
		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }
		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self) m_localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}
		public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

		// ---- hierarchy ----
		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
		public int childCount { get { return m_children.Count; } }
		/// <summary>
		/// An index out of range throws List's ArgumentOutOfRangeException here, where Unity throws
		/// a UnityException.
		/// </summary>
		public Transform GetChild(int index) { return m_children[index]; }
		public IEnumerator GetEnumerator() { return new List<Transform>(m_children).GetEnumerator(); }
		public bool IsChildOf(Transform parent) { for (Transform t = this; t != null; t = t.m_parent) if (t == parent) return true; return false; }
		public void SetParent(Transform parent) { SetParent(parent, true); }
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == m_parent) return;
			for (Transform t = parent; t != null; t = t.m_parent) if (t == this) return;
			Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
			bool wasActive = m_gameObject.activeInHierarchy;
			Attach(parent, -1);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				Vector3 ps = m_parent == null ? Vector3.one : m_parent.lossyScale;
				m_localScale = new Vector3(ps.x == 0 ? scale.x : scale.x / ps.x, ps.y == 0 ? scale.y : scale.y / ps.y, ps.z == 0 ? scale.z : scale.z / ps.z);
			}
			Engine.ActivationChanged(m_gameObject, wasActive);
		}
		public void DetachChildren() { foreach (Transform c in new List<Transform>(m_children)) c.SetParent(null); }

		List<Transform> Siblings { get { return m_parent == null ? Engine.roots : m_parent.m_children; } }
		public int GetSiblingIndex() { return Siblings.IndexOf(this); }
		public void SetSiblingIndex(int index)
		{
			List<Transform> s = Siblings;
			s.Remove(this);
			s.Insert(Math.Max(0, Math.Min(index, s.Count)), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(Siblings.Count); }

		/// <summary>Finds a child by name, or a descendant by a path "a/b/c" (inactive ones too, as Unity does).</summary>
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.m_children) if (c.m_gameObject.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		[Obsolete] public Transform FindChild(string n) { return Find(n); }

		// Moves this transform under newParent (null = scene root) at index (-1 = last), with no messages.
		internal void Attach(Transform newParent, int index)
		{
			Siblings.Remove(this);
			m_parent = newParent;
			List<Transform> s = Siblings;
			s.Insert(index < 0 || index > s.Count ? s.Count : index, this);
		}

		// Puts a Transform subclass (RectTransform) in this one's place: same object, parent, children and values.
		internal Transform ReplaceWith(Transform t)
		{
			t.m_gameObject = m_gameObject;
			t.m_localPosition = m_localPosition; t.m_localRotation = m_localRotation; t.m_localScale = m_localScale;
			t.m_parent = m_parent;
			List<Transform> s = Siblings;
			s[s.IndexOf(this)] = t;
			t.m_children = m_children;
			foreach (Transform c in m_children) c.m_parent = t;
			m_gameObject.components[0] = t;
			destroyed = true;
			return t;
		}
	}

	/// <summary>Stores anchors, pivot and size; rect = parent size * (anchorMax - anchorMin) + sizeDelta. No layout engine.</summary>
	public class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }
		public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

		Vector2 m_anchorMin = new Vector2(0.5f, 0.5f), m_anchorMax = new Vector2(0.5f, 0.5f), m_pivot = new Vector2(0.5f, 0.5f), m_sizeDelta = new Vector2(100f, 100f);

		public Vector2 anchorMin { get { return m_anchorMin; } set { m_anchorMin = value; } }
		public Vector2 anchorMax { get { return m_anchorMax; } set { m_anchorMax = value; } }
		public Vector2 pivot { get { return m_pivot; } set { m_pivot = value; } }
		public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; Changed(); } }
		/// <summary>
		/// anchoredPosition is localPosition itself in this stub, while Unity measures it from the
		/// anchor reference point, so the two differ once the anchors are not at the parent's
		/// pivot.
		/// </summary>
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
		public Rect rect
		{
			get
			{
				Vector2 size = m_sizeDelta;
				if (m_parent is RectTransform p) size += Vector2.Scale(p.rect.size, m_anchorMax - m_anchorMin);
				return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
			}
		}
		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot); }
			set { Vector2 d = value - offsetMin; m_sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - m_pivot); Changed(); }
		}
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot); }
			set { Vector2 d = value - offsetMax; m_sizeDelta += d; anchoredPosition += Vector2.Scale(d, m_pivot); Changed(); }
		}
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 parentSize = m_parent is RectTransform p ? p.rect.size : Vector2.zero;
			Vector2 s = m_sizeDelta;
			s[(int)axis] = size - parentSize[(int)axis] * (m_anchorMax[(int)axis] - m_anchorMin[(int)axis]);
			sizeDelta = s;
		}
		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			int axis = edge == Edge.Left || edge == Edge.Right ? 0 : 1;
			bool end = edge == Edge.Right || edge == Edge.Top;
			Vector2 a = m_anchorMin; a[axis] = end ? 1 : 0; m_anchorMin = a;
			a = m_anchorMax; a[axis] = end ? 1 : 0; m_anchorMax = a;
			Vector2 s = m_sizeDelta; s[axis] = size; m_sizeDelta = s;
			Vector2 p = anchoredPosition; p[axis] = end ? -inset - size * (1 - m_pivot[axis]) : inset + size * m_pivot[axis]; anchoredPosition = p;
			Changed();
		}
		public void GetLocalCorners(Vector3[] corners)
		{
			Rect r = rect;
			corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
			corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
		}
		public void GetWorldCorners(Vector3[] corners)
		{
			GetLocalCorners(corners);
			for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
		}
		void Changed()
		{
			if (m_gameObject != null && m_gameObject.activeInHierarchy) Messages.Send(m_gameObject, "OnRectTransformDimensionsChange", null);
		}
	}
}
