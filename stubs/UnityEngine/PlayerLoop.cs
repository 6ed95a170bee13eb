// Stand-in for the Unity player loop: MonoBehaviour messages, coroutines, invokes and deferred destroys, one fixed frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<(Object obj, float due)> s_destroys = new List<(Object, float)>();
		internal static readonly List<(MonoBehaviour owner, string method, float due)> s_invokes = new List<(MonoBehaviour, string, float)>();
		static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>Set by Application.Quit; the host stops running frames.</summary>
		public static bool quitRequested { get; internal set; }

		public static void RunFrames( int count )
		{
			for( int i = 0; i < count && !quitRequested; i++ ) RunFrame();
		}

		public static void RunFrame()
		{
			Time.AdvanceFrame();
			Input.BeginFrame();
			foreach( MonoBehaviour b in s_behaviours.ToArray() )
				if( !b.m_started && Runs( b ) )
				{
					b.m_started = true;
					Message( b, "Start" );
				}
			// No FixedUpdate message is sent in this frame, unlike Unity's player loop, which
			// calls FixedUpdate at its fixed timestep.
			foreach( MonoBehaviour b in s_behaviours.ToArray() )
				if( b.m_started && Runs( b ) ) Message( b, "Update" );
			foreach( var i in s_invokes.ToArray() )
				if( i.due <= Time.time && s_invokes.Remove( i ) && !i.owner.m_destroyed ) Message( i.owner, i.method );
			StepCoroutines( false );
			foreach( MonoBehaviour b in s_behaviours.ToArray() )
				if( b.m_started && Runs( b ) ) Message( b, "LateUpdate" );
			StepCoroutines( true );
			foreach( var d in s_destroys.ToArray() )
				if( d.due <= Time.time )
				{
					s_destroys.Remove( d );
					Object.DestroyImmediate( d.obj );
				}
			s_behaviours.RemoveAll( b => b.m_destroyed );
			s_coroutines.RemoveAll( c => c.m_done );
		}

		internal static void Broadcast( string message )
		{
			foreach( MonoBehaviour b in s_behaviours.ToArray() )
				if( !b.m_destroyed ) Message( b, message );
		}

		static bool Runs( MonoBehaviour b ) { return !b.m_destroyed && b.isActiveAndEnabled; }

		internal static void ScheduleDestroy( Object obj, float t ) { s_destroys.Add( ( obj, Time.time + t ) ); }

		static void Message( MonoBehaviour b, string name )
		{
			MethodInfo m = FindMethod( b.GetType(), name );
			if( m == null ) return;
			try
			{
				object r = m.Invoke( b, null );
				if( r is IEnumerator e && name == "Start" ) b.StartCoroutine( e );
			}
			catch( TargetInvocationException ex )
			{
				Debug.LogException( ex.InnerException );
			}
		}

		static MethodInfo FindMethod( Type type, string name )
		{
			if( s_methods.TryGetValue( ( type, name ), out MethodInfo m ) ) return m;
			for( Type t = type; m == null && t != null && t != typeof( MonoBehaviour ); t = t.BaseType )
				foreach( MethodInfo mi in t.GetMethods( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
					if( mi.Name == name && mi.GetParameters().Length == 0 && !mi.IsGenericMethod ) { m = mi; break; }
			return s_methods[( type, name )] = m;
		}

		/// <summary>Awake (once) and OnEnable for a component whose object is active.</summary>
		internal static void Activate( Component c )
		{
			if( !( c is MonoBehaviour b ) || b.m_destroyed ) return;
			if( !b.m_awoken )
			{
				b.m_awoken = true;
				if( !b.m_listed )
				{
					b.m_listed = true;
					s_behaviours.Add( b );
				}
				Message( b, "Awake" );
			}
			if( b.enabled && !b.m_onEnabled && !b.m_destroyed && b.gameObject.activeInHierarchy )
			{
				b.m_onEnabled = true;
				Message( b, "OnEnable" );
			}
		}

		internal static void Deactivate( Component c )
		{
			if( !( c is MonoBehaviour b ) ) return;
			StopCoroutines( b, x => true );
			if( !b.m_onEnabled ) return;
			b.m_onEnabled = false;
			Message( b, "OnDisable" );
		}

		internal static void EnabledChanged( Behaviour c, bool value )
		{
			if( !( c is MonoBehaviour b ) ) return;
			if( value ) Activate( b );
			else if( b.m_onEnabled )
			{
				b.m_onEnabled = false;
				Message( b, "OnDisable" );
			}
		}

		internal static void Destroyed( Component c )
		{
			if( !( c is MonoBehaviour b ) ) return;
			StopCoroutines( b, x => true );
			if( b.m_awoken ) Message( b, "OnDestroy" );
		}

		/// <summary>Sends the activation or deactivation messages through a hierarchy whose activeInHierarchy changed.</summary>
		internal static void ActiveChanged( GameObject go, bool active )
		{
			if( go.activeInHierarchy != active ) return;
			foreach( Component c in go.m_components.ToArray() )
			{
				if( go.activeInHierarchy != active ) return;
				if( active ) Activate( c );
				else Deactivate( c );
			}
			foreach( Transform ch in go.transform.m_children.ToArray() )
				if( ch.gameObject.m_activeSelf && ch.parent == go.transform ) ActiveChanged( ch.gameObject, active );
		}

		internal static Coroutine StartCoroutine( MonoBehaviour owner, IEnumerator routine )
		{
			if( routine == null ) return null;
			var c = new Coroutine { m_owner = owner, m_routine = routine };
			if( !owner.gameObject.activeInHierarchy )
			{
				Debug.LogError( "Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!" );
				c.m_done = true;
				return c;
			}
			s_coroutines.Add( c );
			Advance( c );
			return c;
		}

		internal static void StopCoroutines( MonoBehaviour owner, Predicate<Coroutine> which )
		{
			foreach( Coroutine c in s_coroutines )
				if( c.m_owner == owner && which( c ) ) c.m_done = true;
		}

		static void Advance( Coroutine c )
		{
			bool more;
			try { more = c.m_routine.MoveNext(); }
			catch( Exception ex )
			{
				Debug.LogException( ex );
				more = false;
			}
			if( !more || c.m_done )
			{
				c.m_done = true;
				return;
			}
			object w = c.m_routine.Current;
			if( w is IEnumerator nested && !( w is CustomYieldInstruction ) ) w = StartCoroutine( c.m_owner, nested );
			c.m_wait = w;
			c.m_frame = Time.frameCount;
			if( w is WaitForSeconds s ) c.m_until = Time.time + s.m_seconds;
			else if( w is CustomYieldInstruction y ) _ = y.keepWaiting;
		}

		static bool Ready( Coroutine c, bool endOfFrame )
		{
			switch( c.m_wait )
			{
				case WaitForEndOfFrame _: return endOfFrame;
				case WaitForSeconds _: return !endOfFrame && Time.time >= c.m_until;
				case Coroutine other: return !endOfFrame && other.m_done;
				case CustomYieldInstruction y: return !endOfFrame && !y.keepWaiting;
				default: return !endOfFrame && Time.frameCount > c.m_frame;
			}
		}

		static void StepCoroutines( bool endOfFrame )
		{
			foreach( Coroutine c in s_coroutines.ToArray() )
			{
				if( c.m_done ) continue;
				if( c.m_owner.m_destroyed || !c.m_owner.gameObject.activeInHierarchy )
				{
					c.m_done = true;
					continue;
				}
				if( Ready( c, endOfFrame ) ) Advance( c );
			}
		}
	}
}
