/*
 * Declares a leaderboard by id, title and description, as ISocialProvider.Init receives it.
 */
namespace pellavel.social
{
	public interface ILeaderboardParams
	{
		string id { get; }
		string title { get; }
		string description { get; }
	}
}
