// Stand-in for UnityEngine.Input: keys and the mouse, fed by the host (the Player's typed commands), since no device is read.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
		static readonly Dictionary<KeyCode, int> s_release = new Dictionary<KeyCode, int>();
		static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; set; }
		public static bool anyKey => s_held.Count > 0;
		public static bool anyKeyDown => s_down.Count > 0;

		/// <summary>The host holds a key down from the next frame for the given number of frames.</summary>
		public static void HoldKey( KeyCode key, int frames = 1 ) { s_release[key] = Time.frameCount + 1 + frames; }

		/// <summary>The host sets an axis ("Horizontal", "Joy1 Axis 2", ...) until it sets it again.</summary>
		public static void SetAxis( string name, float value ) { s_axes[name] = value; }

		internal static void BeginFrame()
		{
			s_down.Clear();
			s_up.Clear();
			foreach( var kv in new List<KeyValuePair<KeyCode, int>>( s_release ) )
			{
				if( kv.Value > Time.frameCount )
				{
					if( s_held.Add( kv.Key ) ) s_down.Add( kv.Key );
				}
				else
				{
					s_release.Remove( kv.Key );
					if( s_held.Remove( kv.Key ) ) s_up.Add( kv.Key );
				}
			}
		}

		public static bool GetKey( KeyCode key ) { return s_held.Contains( key ); }
		public static bool GetKeyDown( KeyCode key ) { return s_down.Contains( key ); }
		public static bool GetKeyUp( KeyCode key ) { return s_up.Contains( key ); }
		public static bool GetMouseButton( int button ) { return GetKey( KeyCode.Mouse0 + button ); }
		public static bool GetMouseButtonDown( int button ) { return GetKeyDown( KeyCode.Mouse0 + button ); }
		public static bool GetMouseButtonUp( int button ) { return GetKeyUp( KeyCode.Mouse0 + button ); }

		public static float GetAxis( string axisName ) { return s_axes.TryGetValue( axisName, out float v ) ? v : 0f; }
		public static float GetAxisRaw( string axisName ) { return GetAxis( axisName ); }

		public static string[] GetJoystickNames() { return new string[0]; }
	}
}
