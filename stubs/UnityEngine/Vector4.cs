// Stand-in for UnityEngine.Vector4: a 4D vector of floats (shader vectors).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Vector4 : IEquatable<Vector4>
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4( float x, float y, float z, float w )
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Vector4 zero => new Vector4( 0f, 0f, 0f, 0f );

		public static implicit operator Vector4( Vector3 v ) => new Vector4( v.x, v.y, v.z, 0f );
		public static implicit operator Vector3( Vector4 v ) => new Vector3( v.x, v.y, v.z );

		/// <summary>
		/// This stub compares the components exactly, unlike Unity, whose == counts vectors within
		/// a tiny distance as equal.
		/// </summary>
		public static bool operator ==( Vector4 a, Vector4 b ) => a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w;
		public static bool operator !=( Vector4 a, Vector4 b ) => !( a == b );

		public bool Equals( Vector4 o ) => this == o;
		public override bool Equals( object o ) => o is Vector4 v && this == v;
		public override int GetHashCode() => HashCode.Combine( x, y, z, w );
		public override string ToString() => string.Format( "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w );
	}
}
