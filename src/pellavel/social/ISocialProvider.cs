/*
 * Calls that reach the platform report back through a callback rather than a return value. Init
 * takes the declared achievements and leaderboards together with an opaque param and a state
 * object, and GetState hands out a state object. Update and Flush take no arguments and return
 * nothing. The two Show methods open the platform's own screens.
 */
using System;

namespace pellavel.social
{
	/// <summary>
	/// One platform's achievements, leaderboards and signed-in user, as Social drives it.
	/// </summary>
	public interface ISocialProvider
	{
		bool authenticated { get; }
		IUserProfile profile { get; }
		IUserProfile[] friends { get; }

		void Init( IAchievementParams[] achievements, ILeaderboardParams[] leaderboards, object param, object state );
		void Flush();
		object GetState();
		void Update();

		void Authenticate( Action<string> handler );
		void LoadFriends( Action<string> handler );
		void LoadAchievements( string[] ids, Action<IAchievement[], string> handler );
		void LoadLeaderboard( string id, Action<ILeaderboard, string> handler );
		void SubmitAchievement( string id, double percent, double currentValue, Action<string> handler );
		void SubmitLeaderboard( string id, long value, Action<string> handler );

		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}
}
