// Stand-in for the Unity engine (UnityEngine coroutines): Coroutine, yield instructions, the coroutine runner. Not the real engine; see README.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	/// <summary>A running coroutine: a stack of enumerators (nested IEnumerators run inside it) and what it waits for.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int waitFrame;
		internal double waitUntil;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	/// <summary>Polled once a frame while keepWaiting is true (it is an IEnumerator, as in Unity).</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return predicate(); } }
	}
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
	}

	/// <summary>An operation that finishes later; a coroutine that yields it waits until isDone.</summary>
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_isDone;
		internal float m_progress;
		public bool isDone { get { return m_isDone; } }
		public float progress { get { return m_isDone ? 1f : m_progress; } }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
		public event Action<AsyncOperation> completed;
		internal void Finish() { m_isDone = true; completed?.Invoke(this); }
	}

	/// <summary>Runs coroutines: right away up to the first yield, then after Update each frame (WaitForEndOfFrame: at the end of the frame).</summary>
	static class Coroutines
	{
		internal static readonly List<Coroutine> all = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) { Debug.LogError("Coroutine couldn't be started: routine is null"); return null; }
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			c.stack.Push(routine);
			all.Add(c);
			Advance(c);
			return c;
		}

		internal static void Stop(Predicate<Coroutine> which)
		{
			foreach (Coroutine c in all) if (which(c)) c.done = true;
			all.RemoveAll(c => c.done);
		}

		internal static void Run(bool endOfFrame)
		{
			foreach (Coroutine c in all.ToArray())
			{
				if (c.done) continue;
				if (!c.owner || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
				if (Ready(c, endOfFrame)) Advance(c);
			}
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			if (c.wait is WaitForEndOfFrame) return endOfFrame && Engine.frameCount >= c.waitFrame;
			if (endOfFrame) return false;
			if (c.wait is WaitForSeconds) return Engine.frameCount > c.waitFrame && Engine.time + 1e-6 >= c.waitUntil;
			if (c.wait is Coroutine other) return other.done;
			if (c.wait is AsyncOperation op) return op.isDone;
			return Engine.frameCount > c.waitFrame;
		}

		static void Advance(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Engine.Report(e); Finish(c); return; }
				if (c.done) return;
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) { Finish(c); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
				c.wait = y;
				c.waitFrame = y is WaitForEndOfFrame && !Engine.inFrame ? Engine.frameCount + 1 : Engine.frameCount;
				if (y is WaitForSeconds w) c.waitUntil = Engine.time + w.m_Seconds;
				return;
			}
		}

		// A coroutine that waits for this one resumes at once, as in Unity.
		static void Finish(Coroutine c)
		{
			c.done = true;
			all.Remove(c);
			foreach (Coroutine w in all.ToArray())
				if (w.wait == c && !w.done && w.owner && w.owner.gameObject.activeInHierarchy) Advance(w);
		}
	}
}
