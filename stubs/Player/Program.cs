// Stand-in for the Unity player: fills the scene table, loads the first scene and runs frames, driven by typed commands on stdin.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityPlayer
{
	public static class Program
	{
		/// <summary>Scene name → the game types of its root objects; the first scene starts.</summary>
		static readonly (string scene, string[] roots)[] s_scenes =
		{
			( "app", new[] { "rpg.App" } ),
			( "main_menu", new[] { "rpg.ui.MainMenu" } ),
			( "level_map", new[] { "rpg.ui.HUDMap" } ),
			( "final1", new[] { "rpg.ui.Final" } ),
			( "xbox_choose_user", new[] { "rpg.ui.XboxChooseUserScreen" } ),
			( "intro", new[] { "rpg.ui.Intro" } ),
			( "level_survival", new[] { "rpg.ui.HUDMap" } ),
		};

		static readonly Assembly s_game = Assembly.Load( "Game" );

		public static int Main( string[] args )
		{
			foreach( var s in s_scenes )
				SceneManager.AddScene( s.scene, s.roots.Select( n => s_game.GetType( n ) ).ToArray() );
			SceneManager.LoadScene( s_scenes[0].scene );
			PlayerLoop.RunFrame();
			string line;
			while( !PlayerLoop.quitRequested && ( line = Console.ReadLine() ) != null )
			{
				line = line.Trim();
				if( line.Length == 0 || line.StartsWith( "//" ) ) continue;
				Console.WriteLine( "> " + line );
				try
				{
					if( !Run( line ) ) break;
				}
				catch( Exception ex )
				{
					Console.WriteLine( "error: " + ( ex is TargetInvocationException t ? t.InnerException.ToString() : ex.Message ) );
				}
				// Frames run only when a command is read: one after each command. frames N runs
				// N-1 more before this one, so frames 10 advances 10 frames in all, where the
				// Unity player runs frames without pause.
				PlayerLoop.RunFrame();
			}
			Application.Quit();
			return 0;
		}

		static bool Run( string line )
		{
			string[] words = line.Split( ' ', 2 );
			string rest = words.Length > 1 ? words[1].Trim() : "";
			string[] pathAndRest = rest.Split( ' ', 2, StringSplitOptions.RemoveEmptyEntries );
			string afterPath = pathAndRest.Length > 1 ? pathAndRest[1] : null;
			switch( words[0] )
			{
				case "quit": return false;
				case "frames": PlayerLoop.RunFrames( int.Parse( rest ) - 1 ); break;
				case "load": SceneManager.LoadScene( rest ); break;
				case "key": Input.HoldKey( (KeyCode)Enum.Parse( typeof( KeyCode ), rest, true ) ); break;
				case "dump":
					foreach( GameObject go in rest.Length > 0 ? new[] { Find( rest ) } : Roots() )
						Dump( go, 0 );
					break;
				case "call": Call( Find( pathAndRest[0] ), afterPath ); break;
				case "click": Click( Find( rest ) ); break;
				case "set": Set( Find( pathAndRest[0] ), afterPath ?? "" ); break;
				default: Console.WriteLine( "unknown command: " + words[0] + " (frames N, call PATH METHOD [ARG], click PATH, set PATH VALUE, key KEYCODE, load SCENE, dump [PATH], quit)" ); break;
			}
			return true;
		}

		static IEnumerable<GameObject> Roots() { return GameObject.s_live.Where( g => g.transform.parent == null ).ToArray(); }

		/// <summary>Names from a root joined with '/'; a segment #N is the N-th child (or root).</summary>
		static GameObject Find( string path )
		{
			GameObject cur = null;
			foreach( string seg in path.Split( '/' ) )
			{
				List<GameObject> level = cur == null ? Roots().ToList() : cur.transform.m_children.Select( t => t.gameObject ).ToList();
				cur = seg.StartsWith( "#" ) && int.TryParse( seg.Substring( 1 ), out int n ) ? level.ElementAtOrDefault( n )
					: level.FirstOrDefault( g => g.name == seg && g.activeInHierarchy ) ?? level.FirstOrDefault( g => g.name == seg );
				if( cur == null ) throw new ArgumentException( "no object at " + path + " (missing " + seg + ")" );
			}
			return cur;
		}

		static void Call( GameObject go, string rest )
		{
			string[] p = ( rest ?? "" ).Split( ' ', 2 );
			string method = p[0];
			string arg = p.Length > 1 ? p[1] : null;
			foreach( Component c in go.GetComponents<Component>() )
			{
				MethodInfo m = c.GetType().GetMethods( BindingFlags.Public | BindingFlags.Instance )
					.FirstOrDefault( x => x.Name == method && x.GetParameters().Length == ( arg == null ? 0 : 1 ) );
				if( m == null ) continue;
				object[] args = arg == null ? null : new[] { Convert( arg, m.GetParameters()[0].ParameterType ) };
				object r = m.Invoke( c, args );
				if( m.ReturnType != typeof( void ) ) Console.WriteLine( "= " + r );
				return;
			}
			throw new ArgumentException( "no public method " + method + " on " + go.name );
		}

		static object Convert( string s, Type t )
		{
			if( t == typeof( string ) ) return s;
			if( t.IsEnum ) return Enum.Parse( t, s, true );
			return System.Convert.ChangeType( s, t, CultureInfo.InvariantCulture );
		}

		static void Click( GameObject go )
		{
			Button b = go.GetComponent<Button>() ?? throw new ArgumentException( go.name + " has no Button" );
			if( !b.isActiveAndEnabled || !b.interactable ) Console.WriteLine( go.name + " is not interactable" );
			else b.onClick.Invoke();
		}

		static void Set( GameObject go, string value )
		{
			if( go.GetComponent<Selectable>() is Selectable sel && ( !sel.isActiveAndEnabled || !sel.interactable ) )
				Console.WriteLine( go.name + " is not interactable" );
			else if( go.GetComponent<InputField>() is InputField f )
			{
				f.text = value;
				f.onEndEdit.Invoke( value );
			}
			else if( go.GetComponent<Toggle>() is Toggle t ) t.isOn = bool.Parse( value );
			else if( go.GetComponent<Slider>() is Slider s ) s.value = float.Parse( value, CultureInfo.InvariantCulture );
			else if( go.GetComponent<Dropdown>() is Dropdown d ) d.value = int.Parse( value );
			else throw new ArgumentException( go.name + " has no InputField, Toggle, Slider or Dropdown" );
		}

		static void Dump( GameObject go, int depth )
		{
			if( !go.activeInHierarchy ) return;
			var sb = new StringBuilder( new string( ' ', depth * 2 ) + go.name );
			var games = go.GetComponents<MonoBehaviour>().Where( c => c.GetType().Assembly == s_game ).Select( c => c.GetType().Name ).ToArray();
			if( games.Length > 0 ) sb.Append( " [" + string.Join( ", ", games ) + "]" );
			if( go.GetComponent<Text>() is Text tx ) sb.Append( " text=\"" + tx.text + "\"" );
			if( go.GetComponent<InputField>() is InputField f ) sb.Append( " input=\"" + f.text + "\"" );
			if( go.GetComponent<Toggle>() is Toggle t ) sb.Append( " isOn=" + t.isOn );
			if( go.GetComponent<Slider>() is Slider s ) sb.Append( " value=" + s.value );
			if( go.GetComponent<Dropdown>() is Dropdown d ) sb.Append( " caption=\"" + ( d.value >= 0 && d.value < d.options.Count ? d.options[d.value].text : "" ) + "\"" );
			if( go.GetComponent<Button>() is Button b ) sb.Append( " interactable=" + b.interactable );
			Type window = s_game.GetType( "rpg.ui.Window" );
			if( go.GetComponent( window ) is Component wc ) sb.Append( " open=" + window.GetProperty( "open" ).GetValue( wc ) );
			Console.WriteLine( sb );
			foreach( Transform ch in go.transform ) Dump( ch.gameObject, depth + 1 );
		}
	}
}
