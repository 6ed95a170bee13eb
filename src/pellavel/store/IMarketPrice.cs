/*
 * A market's price and currency, and whether the price is available.
 */
namespace pellavel.store
{
	public interface IMarketPrice
	{
		bool available { get; }
		string marketID { get; }
		float price { get; }
		string currency { get; }
	}
}
