// Stand-in for UnityEngine.Vector2: a 2D vector of floats.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Vector2 : IEquatable<Vector2>
	{
		public float x;
		public float y;

		public Vector2( float x, float y )
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero => new Vector2( 0f, 0f );
		public static Vector2 one => new Vector2( 1f, 1f );

		public static implicit operator Vector2( Vector3 v ) => new Vector2( v.x, v.y );
		public static implicit operator Vector3( Vector2 v ) => new Vector3( v.x, v.y, 0f );

		public static Vector2 operator +( Vector2 a, Vector2 b ) => new Vector2( a.x + b.x, a.y + b.y );
		public static Vector2 operator -( Vector2 a, Vector2 b ) => new Vector2( a.x - b.x, a.y - b.y );
		public static Vector2 operator *( Vector2 a, float d ) => new Vector2( a.x * d, a.y * d );
		/// <summary>
		/// This stub compares the components exactly, unlike Unity, whose == counts vectors within
		/// a tiny distance as equal.
		/// </summary>
		public static bool operator ==( Vector2 a, Vector2 b ) => a.x == b.x && a.y == b.y;
		public static bool operator !=( Vector2 a, Vector2 b ) => !( a == b );

		public bool Equals( Vector2 o ) => this == o;
		public override bool Equals( object o ) => o is Vector2 v && this == v;
		public override int GetHashCode() => HashCode.Combine( x, y );
		public override string ToString() => string.Format( "({0:F1}, {1:F1})", x, y );
	}
}
