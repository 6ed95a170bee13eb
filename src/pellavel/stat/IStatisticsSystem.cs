/*
 * A statistics backend: it is told about pause and quit, and it is sent named events with a
 * property collection.
 */
namespace pellavel.stat
{
	public interface IStatisticsSystem
	{
		void OnPause( bool pause );
		void OnQuit();
		void SendEvent( string eventName, EventPropertyCollection collection );
	}
}
