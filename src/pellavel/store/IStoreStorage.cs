/*
 * Owned goods: lifetime flags and counts by id, and single instances by instanceID. Each add and
 * take method returns a bool.
 */
namespace pellavel.store
{
	public interface IStoreStorage
	{
		bool HasLifetime( string id );
		void SetLifetime( string id );
		int GetGoodAmount( string id );
		bool AddGoods( string id, int amount );
		bool TakeGoods( string id, int amount );
		IGoodInstance GetGoodInstance( string instanceID );
		bool AddGoodInstance( IGoodInstance instance );
		bool TakeGoodInstance( string instanceID );
	}
}
