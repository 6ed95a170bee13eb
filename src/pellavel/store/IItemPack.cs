/*
 * An item and how many of it, as listed in a pack's itemPacks.
 */
namespace pellavel.store
{
	public interface IItemPack
	{
		IItem item { get; }
		int amount { get; }
	}
}
