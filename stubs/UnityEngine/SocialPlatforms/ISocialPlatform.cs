// Stand-in for UnityEngine.SocialPlatforms' interfaces and scopes (the ones the game calls).
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
		Texture2D image { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		IUserProfile[] friends { get; }
		void Authenticate( Action<bool> callback );
		void LoadFriends( Action<bool> callback );
	}

	public interface IAchievement
	{
		string id { get; set; }
		double percentCompleted { get; set; }
	}

	/// <summary>
	/// Unity's IScore also has date, formattedValue, rank and ReportScore, none of which exist
	/// here.
	/// </summary>
	public interface IScore
	{
		string leaderboardID { get; }
		string userID { get; }
		long value { get; }
	}

	public enum UserScope
	{
		Global,
		FriendsOnly,
	}

	public enum TimeScope
	{
		Today,
		Week,
		AllTime,
	}

	public interface ILeaderboard
	{
		string id { get; set; }
		UserScope userScope { get; set; }
		TimeScope timeScope { get; set; }
		IScore[] scores { get; }
		void LoadScores( Action<bool> callback );
	}
}
