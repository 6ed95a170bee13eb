/*
 * An achievement's read-only state: whether it is achieved, its progress and current value, and
 * its texts.
 */
namespace pellavel.social
{
	public interface IAchievement
	{
		string id { get; }
		bool achieved { get; }
		double percentCompleted { get; }
		double currentValue { get; }
		string title { get; }
		string description { get; }
	}
}
