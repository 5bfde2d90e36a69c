// Stand-in for the Unity engine (UnityEngine.GameObject): components, activation, messages, Instantiate's cloning. Not the real engine; see README.
#pragma warning disable SYSLIB0050 // FieldAttributes.NotSerialized / TypeAttributes.Serializable: read as Unity reads [NonSerialized]/[Serializable]
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] internal bool m_activeSelf = true;
		[NonSerialized] internal bool isPrefab;      // set by EngineHost.MakePrefab: Instantiate gives an active clone
		[NonSerialized] internal bool keepOnLoad;    // set by DontDestroyOnLoad
		[NonSerialized] string m_tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			Transform t = new Transform();
			t.m_gameObject = this;
			components.Add(t);
			Engine.allObjects.Add(this);
			Engine.roots.Add(t);
		}
		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is taken as a tag in this stub, unlike Unity, which raises an error when the
		/// tag is not defined in the tag manager.
		/// </summary>
		public string tag { get { return m_tag; } set { m_tag = value; } }
		public bool CompareTag(string tag) { return m_tag == tag; }
		/// <summary>
		/// Any int is kept as the layer in this stub; Unity accepts only layers 0 to 31 and logs an
		/// error for others.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }

		// ---- activation ----
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.m_parent)
					if (!t.m_gameObject.m_activeSelf) return false;
				// A destroyed object reads as inactive in this stub, and SetActive on it does
				// nothing; Unity throws a MissingReferenceException on such access to a destroyed
				// object.
				return !destroyed;
			}
		}
		[Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public void SetActive(bool value)
		{
			if (m_activeSelf == value || destroyed) return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			Engine.ActivationChanged(this, was);
		}

		// ---- components ----
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType) { return AddComponentInternal(componentType, true); }

		internal Component AddComponentInternal(Type type, bool runLifecycle)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type.IsInstanceOfType(transform)) return transform;
				return transform.ReplaceWith((Transform)Activator.CreateInstance(type, true));
			}
			if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null) return null;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && GetComponent(req) == null) AddComponentInternal(req, runLifecycle);
			Component c = (Component)Activator.CreateInstance(type, true);
			Cloner.FillSerializedDefaults(c, 0);
			c.m_gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour mb)
			{
				Engine.behaviours.Add(mb);
				if (runLifecycle && activeInHierarchy) Engine.Awaken(mb);
			}
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type)
		{
			foreach (Component c in components) if (!c.destroyed && c.GetType().Name == type) return c;
			return null;
		}
		public Component[] GetComponents(Type type) { List<Component> l = new List<Component>(); Collect(type, false, false, l); return l.ToArray(); }
		public T[] GetComponents<T>() { return Cast<T>(GetComponents(typeof(T))); }
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> l = new List<Component>(); Collect(type, true, includeInactive, l);
			return l.Count > 0 ? l[0] : null;
		}
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { List<Component> l = new List<Component>(); Collect(type, true, includeInactive, l); return l.ToArray(); }
		public T[] GetComponentsInChildren<T>() { return Cast<T>(GetComponentsInChildren(typeof(T), false)); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive)); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
		public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

		public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }
		public Component GetComponentInParent(Type type, bool includeInactive)
		{
			Component[] all = GetComponentsInParent(type, includeInactive);
			return all.Length > 0 ? all[0] : null;
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T), false); }
		public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }
		public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
		{
			List<Component> l = new List<Component>();
			for (Transform t = transform; t != null; t = t.m_parent)
				if (includeInactive || t.m_gameObject.activeInHierarchy)
					t.m_gameObject.Collect(type, false, true, l);
			return l.ToArray();
		}
		public T[] GetComponentsInParent<T>() { return Cast<T>(GetComponentsInParent(typeof(T), false)); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { return Cast<T>(GetComponentsInParent(typeof(T), includeInactive)); }
		public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInParent<T>(includeInactive)); }

		// Components of this object (and its children, pre-order, when deep), skipping inactive objects unless asked.
		internal void Collect(Type type, bool deep, bool includeInactive, List<Component> into)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) into.Add(c);
			if (deep) foreach (Transform child in transform.m_children) child.m_gameObject.Collect(type, true, includeInactive, into);
		}
		static T[] Cast<T>(Component[] cs) { T[] r = new T[cs.Length]; for (int i = 0; i < cs.Length; i++) r[i] = (T)(object)cs[i]; return r; }

		// ---- messages ----
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Messages.Require(Messages.Send(this, methodName, value), methodName, options);
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool any = false;
			foreach (Component t in GetComponentsInChildren(typeof(Transform))) any |= Messages.Send(t.gameObject, methodName, parameter);
			Messages.Require(any, methodName, options);
		}
		public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			for (Transform t = transform; t != null; t = t.m_parent) any |= Messages.Send(t.m_gameObject, methodName, value);
			Messages.Require(any, methodName, options);
		}

		// ---- static finds (active objects only) ----
		public static GameObject Find(string name)
		{
			bool path = name.Contains("/");
			foreach (GameObject go in Engine.allObjects)
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (!path && go.name == name) return go;
				if (path)
				{
					string rest = name.StartsWith("/") ? name.Substring(1) : name;
					Transform first = go.transform;
					string head = rest.Split('/')[0];
					if (first.m_parent == null && go.name == head)
					{
						Transform found = rest.Length == head.Length ? first : first.Find(rest.Substring(head.Length + 1));
						if (found && found.gameObject.activeInHierarchy) return found.gameObject;
					}
				}
			}
			return null;
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> l = new List<GameObject>();
			// A tag that is not defined simply finds nothing in this stub, unlike Unity, which
			// throws for an undefined tag.
			foreach (GameObject go in Engine.allObjects) if (!go.destroyed && go.activeInHierarchy && go.m_tag == tag) l.Add(go);
			return l.ToArray();
		}
	}

	/// <summary>
	/// Instantiate: clones a GameObject tree. Fields copied as Unity serializes them: public and [SerializeField]
	/// fields of game classes (not [NonSerialized]); every field of the stand-in's own classes. References to objects
	/// inside the cloned tree point at the clones (also inside arrays, List&lt;T&gt; and nested [Serializable] classes;
	/// delegates whose target is in the tree are rebound); other references are kept. The clone keeps the original
	/// root's activeSelf, except that a prefab (EngineHost.MakePrefab) gives an active clone. Then Awake/OnEnable run.
	/// </summary>
	static class Cloner
	{
		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position = null, Quaternion? rotation = null)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				Object copy = original is Material mat ? new Material(mat) : original.ShallowClone();
				if (!(original is Material)) CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = copy }, 0);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = Shell(srcGo, map);
			foreach (KeyValuePair<object, object> kv in new List<KeyValuePair<object, object>>(map))
				if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map, 0);
			clone.name = srcGo.name + "(Clone)";
			// The clone of a prefab is made active even though MakePrefab left the prefab
			// inactive; in Unity a clone keeps the original root's activeSelf, so an inactive
			// prefab gives an inactive clone.
			if (srcGo.isPrefab) clone.m_activeSelf = true;
			if (parent != null)
			{
				Vector3 p = clone.transform.localPosition;
				clone.transform.Attach(parent, -1);
				if (worldPositionStays) clone.transform.position = p;
			}
			if (position.HasValue) clone.transform.position = position.Value;
			if (rotation.HasValue) clone.transform.rotation = rotation.Value;
			if (clone.activeInHierarchy) Engine.ActivationChanged(clone, false);
			return (Object)map[original];
		}

		static GameObject Shell(GameObject src, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(src.name);
			go.m_activeSelf = src.m_activeSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			map[src] = go;
			foreach (Component c in src.components)
			{
				if (c.destroyed) continue;
				Component nc;
				if (c is Transform) nc = c.GetType() == typeof(Transform) ? go.transform : go.transform.ReplaceWith((Transform)Activator.CreateInstance(c.GetType(), true));
				else
				{
					nc = (Component)Activator.CreateInstance(c.GetType(), true);
					nc.m_gameObject = go;
					go.components.Add(nc);
					if (nc is MonoBehaviour mb) Engine.behaviours.Add(mb);
				}
				map[c] = nc;
			}
			foreach (Transform child in src.transform.m_children)
				Shell(child.m_gameObject, map).transform.Attach(go.transform, -1);
			return go;
		}

		/// <summary>
		/// What Unity's serializer does for a script in a scene or prefab: a serialized field (public or [SerializeField])
		/// of a [Serializable] class type (a UnityEvent, a settings class), an array, a List or a string is never null
		/// (empty). Scripts' own fields only (the stand-in's classes set theirs).
		/// </summary>
		internal static void FillSerializedDefaults(object o, int depth)
		{
			for (Type t = o.GetType(); t != null && t != typeof(object) && t.Assembly != typeof(Cloner).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
					Type ft = f.FieldType;
					if (f.GetValue(o) == null && (ft.IsArray || ft == typeof(string) || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))))
					{
						f.SetValue(o, ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : ft == typeof(string) ? (object)"" : Activator.CreateInstance(ft));
						continue;
					}
					if (!ft.IsClass || ft.IsAbstract || ft.IsArray || ft.IsGenericType || typeof(Object).IsAssignableFrom(ft) || typeof(Delegate).IsAssignableFrom(ft)) continue;
					if ((ft.Attributes & TypeAttributes.Serializable) == 0 || ft.Assembly == typeof(object).Assembly || ft.Assembly.FullName.StartsWith("System")) continue;
					if (f.GetValue(o) != null || ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) continue;
					object value = Activator.CreateInstance(ft, true);
					if (depth < 4) FillSerializedDefaults(value, depth + 1);
					f.SetValue(o, value);
				}
		}

		static bool Copies(FieldInfo f)
		{
			if (f.IsStatic || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
			if (f.DeclaringType.Assembly == typeof(Cloner).Assembly) return true;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Copies(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			if (v is Object o) return map.TryGetValue(o, out object c) ? c : o;
			// Unity does not serialize delegate fields, so its clone has them unset; this stub
			// copies them, rebinding each delegate whose target is in the cloned tree to that
			// target's clone.
			if (v is Delegate d)
			{
				Delegate result = null;
				foreach (Delegate one in d.GetInvocationList())
					result = Delegate.Combine(result, one.Target != null && map.TryGetValue(one.Target, out object nt) ? Delegate.CreateDelegate(one.GetType(), nt, one.Method) : one);
				return result;
			}
			Type type = v.GetType();
			if (type.IsValueType) return v;
			if (depth > 8) return v;
			if (v is Array a)
			{
				Array na = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList nl = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)v) nl.Add(CopyValue(item, map, depth + 1));
				return nl;
			}
			if ((type.Attributes & TypeAttributes.Serializable) != 0 && !type.Assembly.FullName.StartsWith("System") && type.Assembly != typeof(object).Assembly)
			{
				object n = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
				CopyFields(v, n, map, depth + 1);
				return n;
			}
			// Any other reference value, such as a Dictionary or an instance of a class without
			// [Serializable], is shared with the original here; Unity does not serialize such
			// fields, so its clone keeps the field's initial value.
			return v;
		}
	}
}
