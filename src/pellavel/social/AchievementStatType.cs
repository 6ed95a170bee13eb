/*
 * The two kinds of achievement stat value: integer or float.
 */
namespace pellavel.social
{
	public enum AchievementStatType
	{
		Integer,
		Float,
	}
}
