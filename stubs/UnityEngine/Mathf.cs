// Stand-in for UnityEngine.Mathf: float maths helpers.
using System;

namespace UnityEngine
{
	public struct Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static int Abs( int v ) => Math.Abs( v );
		public static float Abs( float v ) => Math.Abs( v );
		public static int Min( int a, int b ) => Math.Min( a, b );
		public static float Min( float a, float b ) => Math.Min( a, b );
		public static int Max( int a, int b ) => Math.Max( a, b );
		public static float Max( float a, float b ) => Math.Max( a, b );
		public static float Pow( float f, float p ) => (float)Math.Pow( f, p );
		public static float Log10( float f ) => (float)Math.Log10( f );
		public static int FloorToInt( float f ) => (int)Math.Floor( f );
		public static float Clamp( float v, float min, float max ) => v < min ? min : v > max ? max : v;
		public static int Clamp( int v, int min, int max ) => v < min ? min : v > max ? max : v;
		public static float Clamp01( float v ) => Clamp( v, 0f, 1f );
		public static int RoundToInt( float f ) => (int)Math.Round( f, MidpointRounding.ToEven );
	}
}
