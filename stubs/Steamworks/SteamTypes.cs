// Stand-in for Steamworks.NET's handle types, enums and callback structs (those the game reads).
using System;

namespace Steamworks
{
	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t( uint value ) { m_AppId = value; }
	}

	public struct CGameID
	{
		public ulong m_GameID;
		public CGameID( AppId_t nAppID ) { m_GameID = nAppID.m_AppId; }
		public static explicit operator ulong( CGameID that ) { return that.m_GameID; }
	}

	public struct CSteamID
	{
		public ulong m_SteamID;
		public CSteamID( ulong value ) { m_SteamID = value; }
	}

	public struct SteamAPICall_t
	{
		public ulong m_SteamAPICall;
		public SteamAPICall_t( ulong value ) { m_SteamAPICall = value; }
	}

	public struct SteamLeaderboard_t
	{
		public ulong m_SteamLeaderboard;
		public SteamLeaderboard_t( ulong value ) { m_SteamLeaderboard = value; }
	}

	public struct SteamLeaderboardEntries_t
	{
		public ulong m_SteamLeaderboardEntries;
		public SteamLeaderboardEntries_t( ulong value ) { m_SteamLeaderboardEntries = value; }
	}

	public struct HAuthTicket
	{
		public static readonly HAuthTicket Invalid = new HAuthTicket( 0 );
		public uint m_HAuthTicket;
		public HAuthTicket( uint value ) { m_HAuthTicket = value; }
	}

	/// <summary>
	/// Only k_EResultOK is defined; Steamworks.NET's EResult also has many failure codes.
	/// </summary>
	public enum EResult
	{
		k_EResultOK = 1,
	}

	public enum ELeaderboardUploadScoreMethod
	{
		k_ELeaderboardUploadScoreMethodKeepBest = 1,
	}

	[Flags]
	public enum EFriendFlags
	{
		k_EFriendFlagImmediate = 0x04,
	}

	public enum EPersonaState
	{
		k_EPersonaStateOffline = 0,
		k_EPersonaStateOnline = 1,
		k_EPersonaStateLookingToPlay = 6,
	}

	public enum EGamepadTextInputMode
	{
		k_EGamepadTextInputModeNormal = 0,
	}

	public enum EGamepadTextInputLineMode
	{
		k_EGamepadTextInputLineModeSingleLine = 0,
	}

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserStatsStored_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
		public string m_rgchAchievementName;
		public uint m_nCurProgress;
		public uint m_nMaxProgress;
	}

	public struct LeaderboardFindResult_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public byte m_bLeaderboardFound;
	}

	public struct LeaderboardScoresDownloaded_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
		public int m_cEntryCount;
	}

	public struct LeaderboardScoreUploaded_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public byte m_bSuccess;
	}

	/// <summary>
	/// Only the user and score are kept; the Steamworks.NET struct also carries the global rank,
	/// detail count and UGC handle.
	/// </summary>
	public struct LeaderboardEntry_t
	{
		public CSteamID m_steamIDUser;
		public int m_nScore;
	}

	public struct GetAuthSessionTicketResponse_t
	{
		public HAuthTicket m_hAuthTicket;
		public EResult m_eResult;
	}
}
