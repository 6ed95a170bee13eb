// Stand-in for UnityEngine.Shader: property IDs and the global shader values, kept so they can be read back.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
		private static readonly Dictionary<int, Vector4> s_vectors = new Dictionary<int, Vector4>();
		private static readonly Dictionary<int, Color> s_colors = new Dictionary<int, Color>();

		private Shader()
		{
		}

		/// <summary>Every shader name is known; the shader is a blank asset of that name.</summary>
		public static Shader Find( string name )
		{
			// Unity's Shader.Find returns null when no shader has the name, so a caller's null
			// check on the result never fires in this stub.
			return new Shader { name = name };
		}

		public static int PropertyToID( string name )
		{
			lock ( s_ids )
			{
				if ( !s_ids.TryGetValue( name, out int id ) )
					s_ids[ name ] = id = s_ids.Count + 1;
				return id;
			}
		}

		public static void SetGlobalColor( int nameID, Color value ) { s_colors[ nameID ] = value; }
		public static void SetGlobalColor( string name, Color value ) { SetGlobalColor( PropertyToID( name ), value ); }
		public static Color GetGlobalColor( int nameID ) { return s_colors.TryGetValue( nameID, out Color c ) ? c : Color.clear; }
		public static Color GetGlobalColor( string name ) { return GetGlobalColor( PropertyToID( name ) ); }

		public static void SetGlobalVector( int nameID, Vector4 value ) { s_vectors[ nameID ] = value; }
		public static void SetGlobalVector( string name, Vector4 value ) { SetGlobalVector( PropertyToID( name ), value ); }
		public static Vector4 GetGlobalVector( int nameID ) { return s_vectors.TryGetValue( nameID, out Vector4 v ) ? v : Vector4.zero; }
		public static Vector4 GetGlobalVector( string name ) { return GetGlobalVector( PropertyToID( name ) ); }
	}
}
