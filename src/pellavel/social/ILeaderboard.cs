/*
 * A user's score on one leaderboard, with an object holding a platform-specific id.
 */
namespace pellavel.social
{
	public interface ILeaderboard
	{
		string id { get; }
		string userID { get; }
		long value { get; }
		object platformSpecificID { get; }
	}
}
