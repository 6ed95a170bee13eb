/*
 * The goods and the packs that a store lists.
 */
namespace pellavel.store
{
	public interface IStoreItems
	{
		IGood[] goods { get; }
		IPack[] packs { get; }
	}
}
