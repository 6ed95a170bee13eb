/*
 * Each message goes to Unity's Debug log and is also appended to an in-memory text that GetLog
 * returns. Warnings and errors get a WARNING: or ERROR: prefix there, and every entry ends with a
 * newline. The formatted and exception forms all end in Log or Error. A lock guards the buffer, so
 * a read or a write from another thread never sees a half-appended entry.
 */
using System;
using System.Text;

namespace pellavel
{
	public static class LOG
	{
		static readonly StringBuilder m_log = new StringBuilder();
		static readonly object m_lock = new object();

		public static void Log( string message )
		{
			Write( "", message );
			UnityEngine.Debug.Log( message );
		}

		public static void LogF( string format, params object[] args )
		{
			Log( string.Format( format, args ) );
		}

		public static void Warning( string message )
		{
			Write( "WARNING: ", message );
			UnityEngine.Debug.LogWarning( message );
		}

		public static void Error( string message )
		{
			Write( "ERROR: ", message );
			UnityEngine.Debug.LogError( message );
		}

		public static void ErrorF( string format, params object[] args )
		{
			Error( string.Format( format, args ) );
		}

		public static void Exception( string context, Exception e )
		{
			// The exception's ToString follows the context after a space, so its type, message and
			// stack trace are all kept.
			Error( context + " " + e );
		}

		public static void ExceptionF( Exception e, string format, params object[] args )
		{
			Exception( string.Format( format, args ), e );
		}

		public static string GetLog()
		{
			lock ( m_lock )
				return m_log.ToString();
		}

		static void Write( string prefix, string message )
		{
			lock ( m_lock )
				m_log.Append( prefix ).Append( message ).Append( '\n' );
		}
	}
}
