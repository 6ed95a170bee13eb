/*
 * A store item with a buy price, a sell price and a lifetime flag.
 */
namespace pellavel.store
{
	public interface IGood : IItem
	{
		IPrice price { get; }
		IStorePrice sellPrice { get; }
		bool lifetime { get; }
	}
}
