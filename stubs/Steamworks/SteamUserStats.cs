// Stand-in for Steamworks.NET (Steam client API, namespace Steamworks): SteamUserStats, the current user's achievements as a plain in-memory store; StoreStats sends them to the "server" (SteamStandIn.storedAchievements). Not the real library; see README.
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamUserStats
	{
		internal static bool received;
		internal static readonly HashSet<string> achieved = new HashSet<string>();

		// Asks the client for the user's stats; UserStatsReceived_t follows on a later RunCallbacks.
		public static bool RequestCurrentStats()
		{
			if (!SteamAPI.initialized) return false;
			SteamAPI.pending.Add(() =>
			{
				received = true;
				achieved.UnionWith(SteamStandIn.storedAchievements);
			});
			SteamAPI.Post(new UserStatsReceived_t { m_nGameID = SteamStandIn.appID, m_eResult = EResult.k_EResultOK });
			return true;
		}

		// Unlocks an achievement locally; false until the user's stats have been received.
		public static bool SetAchievement(string pchName)
		{
			if (!SteamAPI.initialized || !received || string.IsNullOrEmpty(pchName)) return false;
			achieved.Add(pchName);
			return true;
		}

		// Sends what changed to the server; UserAchievementStored_t (for each newly stored achievement) and UserStatsStored_t follow.
		public static bool StoreStats()
		{
			if (!SteamAPI.initialized || !received) return false;
			foreach (string name in achieved)
			{
				if (SteamStandIn.storedAchievements.Add(name))
					SteamAPI.Post(new UserAchievementStored_t { m_nGameID = SteamStandIn.appID, m_rgchAchievementName = name });
			}
			SteamAPI.Post(new UserStatsStored_t { m_nGameID = SteamStandIn.appID, m_eResult = EResult.k_EResultOK });
			return true;
		}
	}
}
