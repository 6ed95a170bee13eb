/*
 * A good that is also an instance, identified by its own instanceID.
 */
namespace pellavel.store
{
	public interface IGoodInstance : IGood, IInstance
	{
		string instanceID { get; }
	}
}
