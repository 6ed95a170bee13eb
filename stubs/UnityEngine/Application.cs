// Stand-in for UnityEngine.Application: version, data folder, platform, quitting and opening addresses.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Application
	{
		static string s_dataPath;
		static string s_version;

		internal static Assembly gameAssembly
		{
			get
			{
				Assembly a = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault( x => x.GetName().Name == "Game" );
				if( a != null ) return a;
				try { return Assembly.Load( "Game" ); }
				catch( Exception ) { return null; }
			}
		}

		/// <summary>The folder the Game assembly runs from (its Resources/ sit beside it).</summary>
		internal static string gameFolder
		{
			get
			{
				string loc = gameAssembly?.Location;
				return string.IsNullOrEmpty( loc ) ? AppContext.BaseDirectory : Path.GetDirectoryName( loc );
			}
		}

		public static string version
		{
			internal set { s_version = value; }
			get
			{
				if( s_version != null ) return s_version;
				Assembly a = gameAssembly;
				string v = a?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
				if( v == null ) return a?.GetName().Version.ToString( 3 ) ?? "0.0.0";
				int plus = v.IndexOf( '+' );
				return plus >= 0 ? v.Substring( 0, plus ) : v;
			}
		}

		public static string persistentDataPath
		{
			internal set { s_dataPath = value; }
			get
			{
				if( s_dataPath != null ) return s_dataPath;
				string p = Environment.GetEnvironmentVariable( "PERSISTENT_DATA_PATH" );
				if( string.IsNullOrEmpty( p ) )
					p = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.UserProfile ), ".config", "unity3d", "pellavel", "rpg" );
				Directory.CreateDirectory( p );
				return s_dataPath = p;
			}
		}


		public static RuntimePlatform platform
		{
			get
			{
				// The platform is read from the UNITY_PLATFORM variable and defaults to
				// LinuxPlayer, rather than being the platform the build runs on.
				string p = Environment.GetEnvironmentVariable( "UNITY_PLATFORM" );
				return Enum.TryParse( p, true, out RuntimePlatform r ) ? r : RuntimePlatform.LinuxPlayer;
			}
		}

		public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
		public static bool isConsolePlatform => platform == RuntimePlatform.XboxOne || platform == RuntimePlatform.PS4 || platform == RuntimePlatform.Switch || platform == RuntimePlatform.GameCoreXboxOne || platform == RuntimePlatform.GameCoreXboxSeries || platform == RuntimePlatform.PS5;

		public static void Quit()
		{
			if( PlayerLoop.quitRequested ) return;
			PlayerLoop.quitRequested = true;
			PlayerLoop.Broadcast( "OnApplicationQuit" );
		}

		/// <summary>
		/// The address is only logged; Unity's OpenURL opens it with the system's browser or
		/// handler.
		/// </summary>
		public static void OpenURL( string url ) { Debug.Log( "OpenURL: " + url ); }
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13,
		LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27,
		tvOS = 31, Switch = 32, Stadia = 34, GameCoreXboxSeries = 36, GameCoreXboxOne = 37, PS5 = 38
	}
}
