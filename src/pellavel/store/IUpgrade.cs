/*
 * One upgrade that a parameter offers at an index, carrying its price.
 */
namespace pellavel.store
{
	public interface IUpgrade
	{
		IPrice price { get; }
	}
}
