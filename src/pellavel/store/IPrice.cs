/*
 * An empty base for prices, extended by IStorePrice.
 */
namespace pellavel.store
{
	public interface IPrice
	{
	}
}
