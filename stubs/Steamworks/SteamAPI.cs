// Stand-in for Steamworks.NET (Steam client API, namespace Steamworks): SteamAPI start/stop and the callback pump, SteamClient's warning hook, SteamUtils' app id. No Steam client runs here, so Init answers false unless a test says a client runs (SteamStandIn). Not the real library; see README.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	/// <summary>Stand-in only (not Steamworks.NET): the Steam client this machine would run. None runs here; a test
	/// may set clientRunning so that SteamAPI.Init succeeds. storedAchievements is what the Steam servers hold.</summary>
	public static class SteamStandIn
	{
		public static bool clientRunning;
		public static uint appID;
		public static readonly HashSet<string> storedAchievements = new HashSet<string>();

		/// <summary>No client, nothing stored, the API shut down and no callbacks registered.</summary>
		public static void Reset()
		{
			clientRunning = false;
			appID = 0;
			storedAchievements.Clear();
			SteamAPI.Shutdown();
			SteamAPI.handlers.Clear();
		}
	}

	public static class SteamAPI
	{
		internal static bool initialized;
		internal static readonly List<Action> pending = new List<Action>();
		internal static readonly List<Delegate> handlers = new List<Delegate>();

		// True when the game should quit and be relaunched by the Steam client: it takes a running client, and a
		// real app id to launch (this program is never started by Steam).
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
		{
			return SteamStandIn.clientRunning && unOwnAppID.m_AppId != AppId_t.Invalid.m_AppId;
		}

		// Connects to the running Steam client; false when there is none.
		public static bool Init()
		{
			initialized = SteamStandIn.clientRunning;
			return initialized;
		}

		public static void Shutdown()
		{
			initialized = false;
			pending.Clear();
			SteamUserStats.received = false;
			SteamUserStats.achieved.Clear();
		}

		// Delivers the callbacks that are due to the handlers registered for their type.
		public static void RunCallbacks()
		{
			if (!initialized) return;
			List<Action> due = new List<Action>(pending);
			pending.Clear();
			foreach (Action call in due) call();
		}

		internal static void Post<T>(T callback) where T : struct
		{
			pending.Add(() =>
			{
				foreach (Delegate handler in handlers.ToArray())
					if (handler is Callback<T>.DispatchDelegate dispatch) dispatch(callback);
			});
		}
	}

	public static class SteamClient
	{
		internal static SteamAPIWarningMessageHook_t warningHook;

		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { warningHook = pFunction; }
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID() { return SteamAPI.initialized ? new AppId_t(SteamStandIn.appID) : AppId_t.Invalid; }
	}

	// A handler for one callback type, called from SteamAPI.RunCallbacks.
	public sealed class Callback<T> where T : struct
	{
		public delegate void DispatchDelegate(T param);

		public static Callback<T> Create(DispatchDelegate func)
		{
			SteamAPI.handlers.Add(func);
			return new Callback<T>();
		}
	}
}
