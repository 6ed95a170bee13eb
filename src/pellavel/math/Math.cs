/*
 * A modulo that wraps negatives into 0..length-1: Repeat(-1, 4) is 3.
 */
namespace pellavel.math
{
	public static class Math
	{
		public static int Repeat( int value, int length )
		{
			int r = value % length;
			return r < 0 ? r + length : r;
		}
	}
}
