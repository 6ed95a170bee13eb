// Stand-in for UnityEngine.Vector3: a 3D vector of floats.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Vector3 : IEquatable<Vector3>
	{
		public float x;
		public float y;
		public float z;

		public Vector3( float x, float y, float z )
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vector3( float x, float y ) : this( x, y, 0f )
		{
		}

		public static Vector3 zero => new Vector3( 0f, 0f, 0f );
		public static Vector3 one => new Vector3( 1f, 1f, 1f );
		public static Vector3 up => new Vector3( 0f, 1f, 0f );
		public static Vector3 down => new Vector3( 0f, -1f, 0f );
		public static Vector3 forward => new Vector3( 0f, 0f, 1f );
		public static Vector3 right => new Vector3( 1f, 0f, 0f );

		public float sqrMagnitude => x * x + y * y + z * z;
		public float magnitude => (float)Math.Sqrt( sqrMagnitude );

		public Vector3 normalized
		{
			get
			{
				float m = magnitude;
				return m > 1e-5f ? this / m : zero;
			}
		}

		public static float Dot( Vector3 a, Vector3 b )
		{
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		public static Vector3 Cross( Vector3 a, Vector3 b )
		{
			return new Vector3( a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x );
		}

		/// <summary>The angle in degrees between two directions.</summary>
		public static float Angle( Vector3 from, Vector3 to )
		{
			float d = (float)Math.Sqrt( from.sqrMagnitude * to.sqrMagnitude );
			if ( d < 1e-15f )
				return 0f;
			return (float)( Math.Acos( Mathf.Clamp( Dot( from, to ) / d, -1f, 1f ) ) * Mathf.Rad2Deg );
		}

		/// <summary>Turns current toward target by at most maxRadiansDelta, and its length by at most maxMagnitudeDelta.</summary>
		public static Vector3 RotateTowards( Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta )
		{
			float curLen = current.magnitude;
			float tarLen = target.magnitude;
			float len = curLen + Mathf.Clamp( tarLen - curLen, -maxMagnitudeDelta, maxMagnitudeDelta );
			if ( curLen < 1e-5f || tarLen < 1e-5f )
				return target.normalized * len;
			Vector3 from = current / curLen;
			Vector3 to = target / tarLen;
			float angle = Angle( from, to ) * Mathf.Deg2Rad;
			if ( angle <= maxRadiansDelta || angle < 1e-6f )
				return to * len;
			float t = maxRadiansDelta / angle;
			float sin = (float)Math.Sin( angle );
			Vector3 dir = from * ( (float)Math.Sin( ( 1f - t ) * angle ) / sin ) + to * ( (float)Math.Sin( t * angle ) / sin );
			return dir.normalized * len;
		}

		public static Vector3 operator +( Vector3 a, Vector3 b ) => new Vector3( a.x + b.x, a.y + b.y, a.z + b.z );
		public static Vector3 operator -( Vector3 a, Vector3 b ) => new Vector3( a.x - b.x, a.y - b.y, a.z - b.z );
		public static Vector3 operator -( Vector3 a ) => new Vector3( -a.x, -a.y, -a.z );
		public static Vector3 operator *( Vector3 a, float d ) => new Vector3( a.x * d, a.y * d, a.z * d );
		public static Vector3 operator *( float d, Vector3 a ) => a * d;
		public static Vector3 operator /( Vector3 a, float d ) => new Vector3( a.x / d, a.y / d, a.z / d );
		public static bool operator ==( Vector3 a, Vector3 b ) => ( a - b ).sqrMagnitude < 1e-10f;
		public static bool operator !=( Vector3 a, Vector3 b ) => !( a == b );

		public bool Equals( Vector3 o ) => x == o.x && y == o.y && z == o.z;
		public override bool Equals( object o ) => o is Vector3 v && Equals( v );
		public override int GetHashCode() => HashCode.Combine( x, y, z );
		public override string ToString() => string.Format( "({0:F1}, {1:F1}, {2:F1})", x, y, z );
	}
}
