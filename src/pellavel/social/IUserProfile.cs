/*
 * A player's id, name and scores, keyed by leaderboard id.
 */
using System.Collections.Generic;

namespace pellavel.social
{
	public interface IUserProfile
	{
		string id { get; }
		string name { get; }
		long GetScore( string leaderboardID );
		Dictionary<string, long> GetScores();
	}
}
