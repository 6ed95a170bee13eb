/*
 * Converts text to bytes as UTF-8 or ASCII, and bytes to lowercase hex: {0x0A, 0xFF} gives "0aff".
 */
using System.Text;

namespace pellavel.utils
{
	public static class String
	{
		public static byte[] StringToBytes( string s )
		{
			return Encoding.UTF8.GetBytes( s );
		}

		public static byte[] AsciiStringToBytes( string s )
		{
			return Encoding.ASCII.GetBytes( s );
		}

		public static string ByteArrayToHexString( byte[] bytes )
		{
			return System.Convert.ToHexString( bytes ).ToLowerInvariant();
		}
	}
}
