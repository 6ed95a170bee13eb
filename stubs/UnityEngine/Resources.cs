// Stand-in for UnityEngine.Resources and TextAsset: text from Resources/ beside the Game assembly, blank prefabs and assets for the rest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<(Type, string), Object> s_prefabs = new Dictionary<(Type, string), Object>();

		public static T Load<T>( string path ) where T : Object { return (T)Load( path, typeof( T ) ); }

		public static Object Load( string path ) { return Load( path, typeof( Object ) ); }

		public static Object Load( string path, Type type )
		{
			if( type == typeof( TextAsset ) || type == typeof( Object ) )
			{
				foreach( string ext in new[] { ".txt", ".json", ".bytes", ".xml", ".csv" } )
				{
					string file = Path.Combine( Application.gameFolder, "Resources", path + ext );
					if( File.Exists( file ) ) return new TextAsset( File.ReadAllBytes( file ) ) { name = Path.GetFileName( path ) };
				}
				if( type == typeof( TextAsset ) ) return null;
				type = typeof( GameObject );
			}
			// Any path without a text file gives a blank placeholder here and never null, whereas
			// Unity's Load returns null when nothing exists at the path.
			string name = Path.GetFileName( path );
			if( !typeof( Component ).IsAssignableFrom( type ) && type != typeof( GameObject ) ) return Serialization.BlankAsset( type, name );
			if( s_prefabs.TryGetValue( ( type, path ), out Object p ) && p ) return p;
			p = type == typeof( GameObject ) ? new GameObject( name, true, typeof( RectTransform ) ) : (Object)Serialization.Materialize( type, name, null, true );
			return s_prefabs[( type, path )] = p;
		}

		/// <summary>
		/// Nothing is unloaded in this stub, whereas Unity frees the asset's memory.
		/// </summary>
		public static void UnloadAsset( Object assetToUnload ) { }
	}

	public class TextAsset : Object
	{
		readonly byte[] m_bytes;

		public TextAsset() : this( "" ) { }
		public TextAsset( string text ) { m_bytes = Encoding.UTF8.GetBytes( text ); }
		internal TextAsset( byte[] bytes ) { m_bytes = bytes; }

		public string text => Encoding.UTF8.GetString( m_bytes ).TrimStart( '\uFEFF' );
		public override string ToString() { return text; }
	}
}
