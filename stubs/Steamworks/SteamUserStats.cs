// Stand-in for Steamworks.NET's SteamUserStats: the local user's stats, achievements and leaderboards, kept in memory.
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamUserStats
	{
		static readonly Dictionary<string, double> s_stats = new Dictionary<string, double>();
		static readonly HashSet<string> s_achieved = new HashSet<string>();
		static readonly List<string> s_unstoredAchievements = new List<string>();
		static readonly List<string> s_boardNames = new List<string>();
		static readonly List<Dictionary<ulong, int>> s_boardScores = new List<Dictionary<ulong, int>>();
		static readonly List<LeaderboardEntry_t[]> s_downloads = new List<LeaderboardEntry_t[]>();

		static ulong gameID { get { return (ulong)new CGameID( SteamUtils.GetAppID() ); } }

		public static bool RequestCurrentStats()
		{
			SteamAPI.Post( new UserStatsReceived_t { m_nGameID = gameID, m_eResult = EResult.k_EResultOK } );
			return true;
		}

		/// <summary>
		/// A stat name that was never set gives 0 and true here, whereas Steamworks returns false
		/// for a name the game does not define.
		/// </summary>
		public static bool GetStat( string pchName, out int pData )
		{
			double v;
			s_stats.TryGetValue( pchName, out v );
			pData = (int)v;
			return true;
		}

		public static bool GetStat( string pchName, out float pData )
		{
			double v;
			s_stats.TryGetValue( pchName, out v );
			pData = (float)v;
			return true;
		}

		public static bool SetStat( string pchName, int nData )
		{
			s_stats[pchName] = nData;
			return true;
		}

		public static bool SetStat( string pchName, float fData )
		{
			s_stats[pchName] = fData;
			return true;
		}

		public static bool GetAchievement( string pchName, out bool pbAchieved )
		{
			pbAchieved = s_achieved.Contains( pchName );
			return true;
		}

		public static bool SetAchievement( string pchName )
		{
			if ( s_achieved.Add( pchName ) )
				s_unstoredAchievements.Add( pchName );
			return true;
		}

		/// <summary>
		/// Any key but "name" gives an empty string, and "name" gives the API name itself rather
		/// than Steam's localized display name.
		/// </summary>
		public static string GetAchievementDisplayAttribute( string pchName, string pchKey )
		{
			return pchKey == "name" ? pchName : "";
		}

		public static bool StoreStats()
		{
			foreach ( string name in s_unstoredAchievements )
				SteamAPI.Post( new UserAchievementStored_t { m_nGameID = gameID, m_rgchAchievementName = name } );
			s_unstoredAchievements.Clear();
			SteamAPI.Post( new UserStatsStored_t { m_nGameID = gameID, m_eResult = EResult.k_EResultOK } );
			return true;
		}

		/// <summary>
		/// An unknown name makes a new empty board and is always reported found, as
		/// FindOrCreateLeaderboard would; the real FindLeaderboard reports such a board as not
		/// found.
		/// </summary>
		public static SteamAPICall_t FindLeaderboard( string pchLeaderboardName )
		{
			int index = s_boardNames.IndexOf( pchLeaderboardName );
			if ( index < 0 )
			{
				index = s_boardNames.Count;
				s_boardNames.Add( pchLeaderboardName );
				s_boardScores.Add( new Dictionary<ulong, int>() );
			}
			return SteamAPI.PostResult( new LeaderboardFindResult_t
			{
				m_hSteamLeaderboard = new SteamLeaderboard_t( (ulong)index + 1 ),
				m_bLeaderboardFound = 1,
			} );
		}

		public static string GetLeaderboardName( SteamLeaderboard_t hSteamLeaderboard )
		{
			int index = (int)hSteamLeaderboard.m_SteamLeaderboard - 1;
			return index >= 0 && index < s_boardNames.Count ? s_boardNames[index] : "";
		}

		/// <summary>Only KeepBest exists here: a lower score leaves the stored one.</summary>
		public static SteamAPICall_t UploadLeaderboardScore( SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount )
		{
			Dictionary<ulong, int> scores = s_boardScores[(int)hSteamLeaderboard.m_SteamLeaderboard - 1];
			ulong user = SteamUser.GetSteamID().m_SteamID;
			int best;
			if ( !scores.TryGetValue( user, out best ) || nScore > best )
				scores[user] = nScore;
			return SteamAPI.PostResult( new LeaderboardScoreUploaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_bSuccess = 1 } );
		}

		public static SteamAPICall_t DownloadLeaderboardEntriesForUsers( SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers )
		{
			Dictionary<ulong, int> scores = s_boardScores[(int)hSteamLeaderboard.m_SteamLeaderboard - 1];
			List<LeaderboardEntry_t> entries = new List<LeaderboardEntry_t>();
			for ( int i = 0; i < cUsers; ++i )
			{
				int score;
				if ( scores.TryGetValue( prgUsers[i].m_SteamID, out score ) )
					entries.Add( new LeaderboardEntry_t { m_steamIDUser = prgUsers[i], m_nScore = score } );
			}
			s_downloads.Add( entries.ToArray() );
			return SteamAPI.PostResult( new LeaderboardScoresDownloaded_t
			{
				m_hSteamLeaderboard = hSteamLeaderboard,
				m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t( (ulong)s_downloads.Count ),
				m_cEntryCount = entries.Count,
			} );
		}

		public static bool GetDownloadedLeaderboardEntry( SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax )
		{
			LeaderboardEntry_t[] entries = s_downloads[(int)hSteamLeaderboardEntries.m_SteamLeaderboardEntries - 1];
			bool found = index >= 0 && index < entries.Length;
			pLeaderboardEntry = found ? entries[index] : default( LeaderboardEntry_t );
			return found;
		}
	}
}
