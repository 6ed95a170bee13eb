// Stand-in for Unity's User Reporting SDK plugin (Unity.Cloud.UserReporting.Plugin): the shared client
// and the coroutine that pumps it.
using System.Collections;
using Unity.Cloud.UserReporting.Client;

namespace Unity.Cloud.UserReporting.Plugin
{
	public static class UnityUserReporting
	{
		public static UserReportingClient CurrentClient { get; private set; }

		public static void Configure()
		{
			if ( CurrentClient == null )
				CurrentClient = new UserReportingClient();
		}
	}

	public class UnityUserReportingUpdater : IEnumerator
	{
		private int m_step;

		public object Current { get { return null; } }

		public bool MoveNext()
		{
			if ( m_step > 0 )
				return false;
			m_step++;
			UnityUserReporting.CurrentClient?.Update();
			return true;
		}

		public void Reset()
		{
			m_step = 0;
		}
	}
}
