// Stand-in for the Unity engine (UnityEngine.Object): base object, Instantiate/Destroy/Find, attributes, Debug. Not the real engine; see README.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	/// <summary>Base of every engine object. A destroyed object compares equal to null, as in Unity.</summary>
	public class Object
	{
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string m_name;
		[NonSerialized] int m_instanceID = ++lastInstanceID;
		static int lastInstanceID;

		public string name { get { return GetObjectName(); } set { SetObjectName(value); } }
		internal virtual string GetObjectName() { return m_name; }
		internal virtual void SetObjectName(string value) { m_name = value; }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() { return m_instanceID; }
		internal Object ShallowClone() { Object o = (Object)MemberwiseClone(); o.m_instanceID = ++lastInstanceID; return o; }

		public override string ToString() { return (this ? name : "null") + " (" + GetType().FullName + ")"; }
		public override int GetHashCode() { return m_instanceID; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && !this; }

		public static implicit operator bool(Object o) { return !(o is null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		// ---- Instantiate: see Cloner (GameObject.cs) ----
		public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false); }
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent, false); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Instantiate(original, parent, instantiateInWorldSpace); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, null, false, position, rotation); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Instantiate(original, parent, false, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, null, false); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Instantiate(original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Cloner.Instantiate(original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Instantiate(original, null, false, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Instantiate(original, parent, false, position, rotation); }

		// ---- Destroy: at the end of the frame (or after t seconds); DestroyImmediate now ----
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (obj) Engine.pendingDestroy.Add(new KeyValuePair<Object, double>(obj, Engine.time + t)); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
		/// <summary>
		/// The allowDestroyingAssets flag is ignored and the object is always destroyed; Unity
		/// refuses to destroy an asset, with an error, unless this flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Engine.DestroyNow(obj); }
		public static void DestroyObject(Object obj) { Destroy(obj); }
		/// <summary>Marks the object's root to survive EngineHost.UnloadScene (there is one scene; nothing else changes).</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			// A child object's root is marked here; Unity only keeps root GameObjects, or
			// components on them, and gives a warning for anything else.
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go) go.transform.root.gameObject.keepOnLoad = true;
		}

		// ---- Find: live objects on active GameObjects, in creation order ----
		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in Engine.FindAll(type)) return o;
			return null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type) { return new List<Object>(Engine.FindAll(type)).ToArray(); }
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in Engine.FindAll(typeof(T))) list.Add((T)o);
			return list.ToArray();
		}
	}

	/// <summary>A data object that lives outside GameObjects. CreateInstance runs Awake/OnEnable if the type has them.</summary>
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = string.Empty;
			Messages.Call(so, "Awake");
			Messages.Call(so, "OnEnable");
			return so;
		}
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}

	/// <summary>Log output goes to standard error only when the environment variable UNITY_LOG=1 is set.</summary>
	public static class Debug
	{
		static readonly bool enabled = Environment.GetEnvironmentVariable("UNITY_LOG") == "1";
		static void Write(string kind, object message)
		{
			if (enabled) Console.Error.WriteLine(kind + (message == null ? "Null" : message.ToString()));
		}
		public static void Log(object message) { Write("", message); }
		/// <summary>
		/// The context object is ignored; in Unity it picks the object to highlight when the
		/// message is selected in the Editor console.
		/// </summary>
		public static void Log(object message, Object context) { Write("", message); }
		public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
		public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args)); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogError(object message, Object context) { Write("Error: ", message); }
		public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args)); }
		public static void LogException(Exception exception) { Write("Exception: ", exception); }
		public static void LogException(Exception exception, Object context) { Write("Exception: ", exception); }
		public static void Assert(bool condition) { if (!condition) Write("Assertion failed", ""); }
		public static void Assert(bool condition, object message) { if (!condition) Write("Assertion failed: ", message); }
		/// <summary>
		/// Always false here; in Unity it is true in the Editor and in development builds.
		/// </summary>
		public static bool isDebugBuild { get { return false; } }
	}

	// ---- Attributes (inspector and serialization markers; SerializeField also drives Instantiate's field copy) ----
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public readonly float height; public SpaceAttribute() { height = 8; } public SpaceAttribute(float height) { this.height = height; } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
	/// <summary>
	/// The line counts are dropped; Unity's TextAreaAttribute keeps minLines and maxLines as
	/// fields.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
	[AttributeUsage(AttributeTargets.Field)] public class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } public AddComponentMenu(string menuName, int order) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class SelectionBaseAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
	/// <summary>AddComponent adds the required components first, as Unity does.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : System.Attribute { public string oldName { get; } public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; } }
}

namespace AOT
{
	[System.AttributeUsage(System.AttributeTargets.Method)]
	public class MonoPInvokeCallbackAttribute : System.Attribute { public MonoPInvokeCallbackAttribute(System.Type type) { } }
}
