// Stand-in for UnityEngine.Input: keys and the mouse, fed by the host (the Player's typed commands), since no device is read.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
		static readonly Dictionary<KeyCode, int> s_release = new Dictionary<KeyCode, int>();

		public static Vector3 mousePosition { get; set; }

		/// <summary>The host holds a key down from the next frame for the given number of frames.</summary>
		public static void HoldKey( KeyCode key, int frames = 1 ) { s_release[key] = Time.frameCount + 1 + frames; }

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
		/// <summary>A console always has its gamepad; elsewhere none is plugged in.</summary>
		public static string[] GetJoystickNames() { return Application.isConsolePlatform ? new[] { "Controller (Gamepad)" } : new string[0]; }
	}
}
