/*
 * A good instance with parameters, each of which has an upgrade index that can be read and set by
 * parameterID.
 */
namespace pellavel.store
{
	public interface IUpgradableGood : IGoodInstance
	{
		IUpgradeParameter[] parameters { get; }
		IUpgradeParameter GetParameter( string parameterID );
		int GetUpgradeIndex( string parameterID );
		bool SetUpgradeIndex( string parameterID, int index );
	}
}
