// Stand-in for the Unity engine (UnityEngine): scene loading by name (Application.LoadLevelAdditiveAsync). Not the real engine; see README.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Scenes are built by the host: EngineHost.scenes maps a scene name to the code that builds its objects. A load asked
	/// for in one frame happens at the start of the next (its objects wake then, and start in that frame), and then its
	/// AsyncOperation is done. A name with no builder is not in the build: an error is logged and the load gives null.
	/// </summary>
	static class SceneLoads
	{
		class Load { internal string name; internal AsyncOperation operation; }
		static readonly List<Load> pending = new List<Load>();

		internal static AsyncOperation Queue(string name)
		{
			if (name == null || !EngineHost.scenes.ContainsKey(name))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			AsyncOperation operation = new AsyncOperation();
			pending.Add(new Load { name = name, operation = operation });
			return operation;
		}

		internal static void Run()
		{
			if (pending.Count == 0) return;
			Load[] loads = pending.ToArray();
			pending.Clear();
			foreach (Load load in loads)
			{
				try { EngineHost.scenes[load.name](); } catch (Exception e) { Engine.Report(e); }
				load.operation.Finish();
			}
		}

		internal static void Clear()
		{
			pending.Clear();
			EngineHost.scenes.Clear();
		}
	}
}
