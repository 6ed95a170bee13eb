/*
 * The base of goods and packs, which carries only a string id.
 */
namespace pellavel.store
{
	public interface IItem
	{
		string id { get; }
	}
}
