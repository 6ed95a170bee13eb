/*
 * A price made up of item amounts, each one an IItemPrice.
 */
namespace pellavel.store
{
	public interface IStorePrice : IPrice
	{
		IItemPrice[] prices { get; }
	}
}
