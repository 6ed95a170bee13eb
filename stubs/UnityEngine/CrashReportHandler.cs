// Stand-in for UnityEngine.CrashReportHandler: keeps the metadata that a crash report would carry.
using System.Collections.Generic;

namespace UnityEngine.CrashReportHandler
{
	public static class CrashReportHandler
	{
		private static readonly Dictionary<string, string> s_metadata = new Dictionary<string, string>();

		public static void SetUserMetadata( string key, string value )
		{
			lock ( s_metadata )
				s_metadata[ key ] = value;
		}
	}
}
