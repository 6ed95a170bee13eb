/*
 * Computes MD5 digests of bytes or strings, returning the 16-byte hash raw, as text through
 * ByteArrayToHexString, or as Base64, with null for null or empty input.
 */
using System.Security.Cryptography;

namespace pellavel.crypto
{
	public static class MD5
	{
		public static byte[] Compute( byte[] data )
		{
			if ( data == null || data.Length == 0 )
				return null;

			CheckedCreate();

		    return m_md5.ComputeHash( data );
		}

		public static string Compute_Hex( string data )
		{
			if ( string.IsNullOrEmpty( data ) )
				return null;

			var bytes = Compute( utils.String.StringToBytes( data ) );

			if ( bytes == null )
				return null;

			return utils.String.ByteArrayToHexString( bytes );
		}

		public static string Compute_Base64( string data )
		{
			if ( string.IsNullOrEmpty( data ) )
				return null;

			var bytes = Compute( utils.String.StringToBytes( data ) );

			if ( bytes == null )
				return null;

			// A 16-byte digest always encodes to 24 Base64 characters.
			return System.Convert.ToBase64String( bytes );
		}

		static System.Security.Cryptography.MD5 m_md5;

		/// <summary>
		/// Creates the shared hasher on first use and reuses it afterwards.
		/// </summary>
		private static void CheckedCreate()
		{
			if ( m_md5 != null )
				return;

			m_md5 = new MD5CryptoServiceProvider();
		}
	}
}
