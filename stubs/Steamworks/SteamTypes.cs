// Stand-in for Steamworks.NET (Steam client API, namespace Steamworks): the ids, result codes, callback structs and the warning hook's delegate that the game names. Not the real library; see README.
using System.Text;

namespace Steamworks
{
	public struct AppId_t
	{
		public static readonly AppId_t Invalid = new AppId_t(0);
		public uint m_AppId;

		public AppId_t(uint value) { m_AppId = value; }
	}

	// A game's id as Steam reports it in callbacks; for a Steam app it is the app id.
	public struct CGameID
	{
		public ulong m_GameID;

		public CGameID(AppId_t nAppID) { m_GameID = nAppID.m_AppId; }

		public static explicit operator ulong(CGameID gameID) { return gameID.m_GameID; }
	}

	/// <summary>
	/// Only two codes here; Steamworks.NET's EResult has many more.
	/// </summary>
	public enum EResult
	{
		k_EResultOK = 1,
		k_EResultInvalidParam = 8,
	}

	// the current user's stats and achievements arrived (answer to SteamUserStats.RequestCurrentStats)
	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	// SteamUserStats.StoreStats reached the server
	public struct UserStatsStored_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	// an achievement was stored on the server (max progress 0: a plain achievement, not a progress report)
	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
		public string m_rgchAchievementName;
		public uint m_nCurProgress;
		public uint m_nMaxProgress;
	}

	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);
}
