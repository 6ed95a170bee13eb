// Stand-in for UnityEngine.Quaternion: rotations (Unity's left-handed axes).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Quaternion : IEquatable<Quaternion>
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion( float x, float y, float z, float w )
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity => new Quaternion( 0f, 0f, 0f, 1f );

		public static Quaternion LookRotation( Vector3 forward ) => LookRotation( forward, Vector3.up );

		/// <summary>The rotation whose forward (z) axis is forward and whose up axis leans toward upwards.</summary>
		public static Quaternion LookRotation( Vector3 forward, Vector3 upwards )
		{
			Vector3 f = forward.normalized;
			// A zero forward gives identity silently here, while Unity also logs that the look
			// rotation viewing vector is zero.
			if ( f.sqrMagnitude < 1e-10f )
				return identity;
			Vector3 r = Vector3.Cross( upwards, f );
			if ( r.sqrMagnitude < 1e-10f )
				r = Vector3.Cross( new Vector3( 0f, 0f, f.y < 0f ? 1f : -1f ), f );
			r = r.normalized;
			Vector3 u = Vector3.Cross( f, r );
			float trace = r.x + u.y + f.z;
			Quaternion q;
			if ( trace > 0f )
			{
				float s = (float)Math.Sqrt( trace + 1f ) * 2f;
				q = new Quaternion( ( u.z - f.y ) / s, ( f.x - r.z ) / s, ( r.y - u.x ) / s, 0.25f * s );
			}
			else if ( r.x > u.y && r.x > f.z )
			{
				float s = (float)Math.Sqrt( 1f + r.x - u.y - f.z ) * 2f;
				q = new Quaternion( 0.25f * s, ( u.x + r.y ) / s, ( f.x + r.z ) / s, ( u.z - f.y ) / s );
			}
			else if ( u.y > f.z )
			{
				float s = (float)Math.Sqrt( 1f + u.y - r.x - f.z ) * 2f;
				q = new Quaternion( ( u.x + r.y ) / s, 0.25f * s, ( f.y + u.z ) / s, ( f.x - r.z ) / s );
			}
			else
			{
				float s = (float)Math.Sqrt( 1f + f.z - r.x - u.y ) * 2f;
				q = new Quaternion( ( f.x + r.z ) / s, ( f.y + u.z ) / s, 0.25f * s, ( r.y - u.x ) / s );
			}
			return q;
		}

		public static Quaternion operator *( Quaternion a, Quaternion b )
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z );
		}

		public static Vector3 operator *( Quaternion q, Vector3 v )
		{
			Vector3 u = new Vector3( q.x, q.y, q.z );
			Vector3 t = Vector3.Cross( u, v ) * 2f;
			return v + t * q.w + Vector3.Cross( u, t );
		}

		/// <summary>
		/// Comparing the absolute dot product makes q and -q equal here, while Unity compares the
		/// signed dot product, so they are unequal there.
		/// </summary>
		public static bool operator ==( Quaternion a, Quaternion b ) => Math.Abs( a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w ) > 0.999999f;
		public static bool operator !=( Quaternion a, Quaternion b ) => !( a == b );

		public bool Equals( Quaternion o ) => x == o.x && y == o.y && z == o.z && w == o.w;
		public override bool Equals( object o ) => o is Quaternion q && Equals( q );
		public override int GetHashCode() => HashCode.Combine( x, y, z, w );
		public override string ToString() => string.Format( "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w );
	}
}
