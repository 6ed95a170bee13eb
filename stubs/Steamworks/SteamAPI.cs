// Stand-in for Steamworks.NET's SteamAPI, Callback<T> and CallResult<T>: one local user; answers wait for the next RunCallbacks.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamAPI
	{
		static List<Action> s_pending = new List<Action>();
		static ulong s_lastCall;

		internal static string userName { get; private set; }
		internal static CSteamID userID { get; private set; }

		/// <summary>
		/// Returns true even with no Steam client running, where Steamworks.NET's Init returns
		/// false, and the user ID is made by hashing the local user name instead of coming from a
		/// Steam login.
		/// </summary>
		public static bool Init()
		{
			userName = Environment.GetEnvironmentVariable( "USER" );
			if ( string.IsNullOrEmpty( userName ) )
				userName = Environment.UserName;
			uint account = 2166136261;
			foreach ( char c in userName )
				account = ( account ^ c ) * 16777619;
			userID = new CSteamID( 76561197960265728UL + account );
			return true;
		}

		public static void Shutdown()
		{
			lock ( s_pending )
				s_pending.Clear();
		}

		public static void RunCallbacks()
		{
			List<Action> due;
			lock ( s_pending )
			{
				due = s_pending;
				s_pending = new List<Action>();
			}
			foreach ( Action a in due )
				a();
		}

		internal static void Post<T>( T param ) where T : struct
		{
			lock ( s_pending )
				s_pending.Add( () => Callback<T>.Dispatch( param ) );
		}

		internal static SteamAPICall_t PostResult<T>( T result ) where T : struct
		{
			lock ( s_pending )
			{
				SteamAPICall_t call = new SteamAPICall_t( ++s_lastCall );
				s_pending.Add( () => CallResult<T>.Dispatch( call, result ) );
				return call;
			}
		}
	}

	public sealed class Callback<T> where T : struct
	{
		public delegate void DispatchDelegate( T param );

		static readonly List<Callback<T>> s_registered = new List<Callback<T>>();
		DispatchDelegate m_Func;

		public static Callback<T> Create( DispatchDelegate func )
		{
			Callback<T> cb = new Callback<T> { m_Func = func };
			lock ( s_registered )
				s_registered.Add( cb );
			return cb;
		}

		internal static void Dispatch( T param )
		{
			Callback<T>[] all;
			lock ( s_registered )
				all = s_registered.ToArray();
			foreach ( Callback<T> cb in all )
				cb.m_Func( param );
		}
	}

	public sealed class CallResult<T> where T : struct
	{
		public delegate void APIDispatchDelegate( T param, bool bIOFailure );

		static readonly Dictionary<ulong, CallResult<T>> s_waiting = new Dictionary<ulong, CallResult<T>>();
		APIDispatchDelegate m_Func;
		SteamAPICall_t m_hAPICall;

		public static CallResult<T> Create( APIDispatchDelegate func = null )
		{
			return new CallResult<T> { m_Func = func };
		}

		public void Set( SteamAPICall_t hAPICall, APIDispatchDelegate func = null )
		{
			if ( func != null )
				m_Func = func;
			lock ( s_waiting )
			{
				s_waiting.Remove( m_hAPICall.m_SteamAPICall );
				m_hAPICall = hAPICall;
				s_waiting[hAPICall.m_SteamAPICall] = this;
			}
		}

		internal static void Dispatch( SteamAPICall_t call, T result )
		{
			CallResult<T> cr;
			lock ( s_waiting )
				if ( !s_waiting.Remove( call.m_SteamAPICall, out cr ) )
					return;
			cr.m_hAPICall = default( SteamAPICall_t );
			// An I/O failure is never reported, since the flag is always false; the real
			// CallResult can pass true.
			if ( cr.m_Func != null )
				cr.m_Func( result, false );
		}
	}
}
