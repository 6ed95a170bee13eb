// Stand-in for UnityEngine.Social: Unity's social API over the local platform in Local.cs.
using System;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		public static ILocalUser localUser { get { return Local.user; } }

		public static void LoadAchievements( Action<IAchievement[]> callback )
		{
			callback?.Invoke( Local.user.authenticated ? Local.achievements.Values.ToArray<IAchievement>() : null );
		}

		public static void ReportProgress( string achievementID, double progress, Action<bool> callback )
		{
			bool ok = Local.user.authenticated && !string.IsNullOrEmpty( achievementID );
			if ( ok )
				Local.achievements[achievementID] = new SocialPlatforms.Achievement { id = achievementID, percentCompleted = progress };
			callback?.Invoke( ok );
		}

		public static void ReportScore( long score, string board, Action<bool> callback )
		{
			bool ok = Local.user.authenticated && !string.IsNullOrEmpty( board );
			if ( ok )
			{
				Score s = Local.scores.FirstOrDefault( x => x.leaderboardID == board && x.userID == Local.user.id );
				if ( s == null )
					Local.scores.Add( s = new Score { leaderboardID = board, userID = Local.user.id, value = score } );
				s.value = Math.Max( s.value, score );
			}
			callback?.Invoke( ok );
		}

		public static ILeaderboard CreateLeaderboard()
		{
			return new SocialPlatforms.Leaderboard();
		}

		public static void ShowAchievementsUI()
		{
			// Unity opens the active platform's achievements screen here. This stub only logs each
			// stored achievement as its id and percent, separated by commas.
			Debug.Log( "Social: achievements " + string.Join( ", ", Local.achievements.Values.Select( a => a.id + " " + a.percentCompleted + "%" ) ) );
		}

		public static void ShowLeaderboardUI()
		{
			Debug.Log( "Social: scores " + string.Join( ", ", Local.scores.Select( s => s.leaderboardID + " " + s.value ) ) );
		}
	}
}
