// Stand-in for the Unity engine (UnityEngine.MonoBehaviour): script base, Invoke, coroutine API, message lookup by name. Not the real engine; see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Script base. The engine calls Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy (public or
	/// private, found by name) as Unity does; see Engine in EngineHost.cs for the frame order.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started, enableCalled;

		public bool useGUILayout { get; set; } = true;
		public static void print(object message) { Debug.Log(message); }

		// ---- Invoke: calls the named method after a delay (runs after Update; cancelled by destroy) ----
		public void Invoke(string methodName, float time) { Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, due = Engine.time + time, repeat = -1 }); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, due = Engine.time + time, repeat = repeatRate }); }
		public void CancelInvoke() { Engine.invokes.RemoveAll(i => i.owner == (object)this); }
		public void CancelInvoke(string methodName) { Engine.invokes.RemoveAll(i => i.owner == (object)this && i.method == methodName); }
		public bool IsInvoking() { return Engine.invokes.Exists(i => i.owner == (object)this); }
		public bool IsInvoking(string methodName) { return Engine.invokes.Exists(i => i.owner == (object)this && i.method == methodName); }

		// ---- coroutines (see Coroutines.cs) ----
		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine, null); }
		[Obsolete] public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Messages.Find(GetType(), methodName, value);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			return Coroutines.Start(this, routine, methodName);
		}
		public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(c => c.owner == (object)this && c.routine == routine); }
		public void StopCoroutine(Coroutine routine) { Coroutines.Stop(c => c == routine); }
		public void StopCoroutine(string methodName) { Coroutines.Stop(c => c.owner == (object)this && c.methodName == methodName); }
		public void StopAllCoroutines() { Coroutines.Stop(c => c.owner == (object)this); }
	}

	/// <summary>Finds and calls script methods by name (public or private, in the class or its bases), as Unity's messages do.</summary>
	static class Messages
	{
		static readonly Dictionary<KeyValuePair<Type, string>, List<MethodInfo>> cache = new Dictionary<KeyValuePair<Type, string>, List<MethodInfo>>();

		static List<MethodInfo> Candidates(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			if (cache.TryGetValue(key, out List<MethodInfo> list)) return list;
			list = new List<MethodInfo>();
			HashSet<MethodInfo> overridden = new HashSet<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length > 1) continue;
					MethodInfo baseDef = m.GetBaseDefinition();
					if (overridden.Contains(baseDef)) continue;
					overridden.Add(baseDef);
					list.Add(m);
				}
			cache[key] = list;
			return list;
		}

		/// <summary>The method to call for a message with this argument: a 1-parameter one that accepts it, else a parameterless one.</summary>
		internal static MethodInfo Find(Type type, string name, object value)
		{
			MethodInfo none = null, one = null;
			foreach (MethodInfo m in Candidates(type, name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) { if (none == null) none = m; }
				else if (one == null && (value == null || ps[0].ParameterType.IsInstanceOfType(value))) one = m;
			}
			if (value != null) return one ?? none;
			return none ?? one;
		}

		/// <summary>Calls a parameterless message (Awake, Start...) if the object has it; returns what it returned.</summary>
		internal static object Call(object target, string name)
		{
			MethodInfo m = null;
			foreach (MethodInfo c in Candidates(target.GetType(), name)) if (c.GetParameters().Length == 0) { m = c; break; }
			return m == null ? null : Run(m, target, null);
		}
		internal static bool Has(Type type, string name) { return Candidates(type, name).Count > 0; }

		internal static object Run(MethodInfo m, object target, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Engine.Report(e.InnerException ?? e); }
			catch (Exception e) { Engine.Report(e); }
			return null;
		}

		/// <summary>SendMessage to one object: every script on it that has the method (disabled ones too); none if the object is inactive.</summary>
		internal static bool Send(GameObject go, string name, object value)
		{
			if (!go || !go.activeInHierarchy) return false;
			bool any = false;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.destroyed) continue;
				MethodInfo m = Find(c.GetType(), name, value);
				if (m == null) continue;
				any = true;
				Run(m, c, m.GetParameters().Length == 0 ? null : new[] { value });
			}
			return any;
		}
		internal static void Require(bool any, string name, SendMessageOptions options)
		{
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
		}
	}
}
