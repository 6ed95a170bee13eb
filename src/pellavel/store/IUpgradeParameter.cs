/*
 * A parameter identified by parameterID, whose upgrades are fetched by index.
 */
namespace pellavel.store
{
	public interface IUpgradeParameter
	{
		string parameterID { get; }
		IUpgrade GetUpgrade( int upgradeIndex );
	}
}
