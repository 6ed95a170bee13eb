/*
 * Calls string.Format with the invariant culture every time, so 1.5 never prints as 1,5.
 */
using System.Globalization;

namespace pellavel
{
	public static class StringExtensions
	{
		public static string FormatInvariant( this string format, params object[] args )
		{
			return string.Format( CultureInfo.InvariantCulture, format, args );
		}
	}
}
