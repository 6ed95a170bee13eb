// Stand-in for Unity's local social platform: a local user that signs in, achievement progress and best scores kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SocialPlatforms
{
	public class LocalUser : ILocalUser
	{
		public string userName { get; internal set; }
		public string id { get; internal set; }
		public Texture2D image { get { return null; } }
		public bool authenticated { get; private set; }
		public IUserProfile[] friends { get; private set; } = new IUserProfile[0];

		public void Authenticate( Action<bool> callback )
		{
			authenticated = true;
			callback?.Invoke( true );
		}

		public void LoadFriends( Action<bool> callback )
		{
			callback?.Invoke( authenticated );
		}
	}

	public class Achievement : IAchievement
	{
		public string id { get; set; }
		public double percentCompleted { get; set; }
	}

	public class Score : IScore
	{
		public string leaderboardID { get; internal set; }
		public string userID { get; internal set; }
		public long value { get; internal set; }
	}

	public class Leaderboard : ILeaderboard
	{
		public string id { get; set; }
		public UserScope userScope { get; set; }
		public TimeScope timeScope { get; set; }
		public IScore[] scores { get; private set; }

		/// <summary>Scores here are the local user's (there are no friends and no time limits).</summary>
		public void LoadScores( Action<bool> callback )
		{
			scores = Local.scores.Where( s => s.leaderboardID == id ).ToArray();
			callback?.Invoke( true );
		}
	}

	internal static class Local
	{
		internal static readonly LocalUser user = new LocalUser();
		internal static readonly Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();
		internal static readonly List<Score> scores = new List<Score>();

		static Local()
		{
			user.userName = Environment.GetEnvironmentVariable( "USER" );
			if ( string.IsNullOrEmpty( user.userName ) )
				user.userName = Environment.UserName;
			user.id = user.userName;
		}
	}
}
