/*
 * A store item that bundles several item packs under one price.
 */
namespace pellavel.store
{
	public interface IPack : IItem
	{
		IPrice price { get; }
		bool lifetime { get; }
		IItemPack[] itemPacks { get; }
	}
}
