/*
 * An empty interface that declares no members.
 */
namespace pellavel.social
{
	public interface IXBoxToken
	{
	}
}
