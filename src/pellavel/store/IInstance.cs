/*
 * An empty marker interface that IGoodInstance extends.
 */
namespace pellavel.store
{
	public interface IInstance
	{
	}
}
