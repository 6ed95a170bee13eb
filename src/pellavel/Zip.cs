/*
 * Gzip compression and decompression over in-memory byte arrays, either into caller-provided
 * buffers, where the Inplace variants report the byte count used, or into newly allocated arrays.
 * Every method returns false or null for null or empty input, and logs and swallows any exception
 * thrown by the streams.
 */
using System.IO;
using System.IO.Compression;

namespace pellavel
{
	public static class Zip
	{
		/// <summary>
		/// decompressed must be at least data.Length long.
		/// </summary>
		public static bool DecompressInplace( byte[] data,
		                                      byte[] decompressed,
		                                      out int decompressedSize )
		{
			decompressedSize = 0;

			if ( data == null || data.Length == 0 ||
				 decompressed == null || decompressed.Length < data.Length )
			{
				return false;
			}

			try
			{
				using ( var dataStream = new MemoryStream( data ) )
				using ( var decompressedStream = new GZipStream( dataStream, CompressionMode.Decompress, true ) )
				{
					int len;
					// Reads until the stream is exhausted or the output buffer is full, each read
					// filling from the current offset.
					while ( ( len = decompressedStream.Read( decompressed, decompressedSize, decompressed.Length - decompressedSize ) ) > 0 )
						decompressedSize += len;

					return decompressedSize > 0;
				}
			}
			catch ( System.Exception e )
			{
				LOG.Error( "Zip: " + e.Message );
				return false;
			}
		}

		/// <summary>
		/// Scratch buffer shared by every Decompress call; chunks of up to 128 KiB are copied from
		/// it into the growing output stream.
		/// </summary>
		private static byte[] m_buffer = new byte[128 * 1024];

		public static byte[] Decompress( byte[] data )
		{
			if ( data == null || data.Length == 0 )
				return null;

			try
			{
				using ( var dataStream = new MemoryStream( data ) )
				using ( var gzipStream = new GZipStream( dataStream, CompressionMode.Decompress, true ) )
				using ( var decompressedStream = new MemoryStream() )
				{
					int len;
					while ( ( len = gzipStream.Read( m_buffer, 0, m_buffer.Length ) ) > 0 )
					{
						decompressedStream.Write( m_buffer, 0, len );
					}

					return decompressedStream.ToArray();
				}
			}
			catch ( System.Exception e )
			{
				LOG.Error( "Zip: " + e.Message );
				return null;
			}
		}

		public static bool CompressInplace( byte[] data,
		                                    byte[] compressed,
		                                    out int compressedSize )
		{
			compressedSize = 0;

			if ( data == null || data.Length == 0 ||
				 compressed == null || compressed.Length == 0 )
			{
				return false;
			}

			try
			{
				// The MemoryStream wraps the caller's array at fixed size, so output larger than
				// compressed.Length throws, which is logged and reported as false.
				using ( var dataStream = new MemoryStream( compressed ) )
				{
					using ( var compressedStream = new GZipStream( dataStream, CompressionMode.Compress, true ) )
					{
						compressedStream.Write( data, 0, data.Length );
					}

					// The GZipStream must be disposed first so it writes its final block and
					// footer; leaveOpen keeps dataStream usable, and Position then equals the
					// compressed byte count.
					dataStream.Flush();

					compressedSize = (int)dataStream.Position;

					return compressedSize > 0;
				}
			}
			catch ( System.Exception e )
			{
				LOG.Error( "Zip: " + e.Message );
			}

			return false;
		}

		public static bool Compress( byte[] data,
		                             out byte[] compressed )
		{
			compressed = null;

			if ( data == null || data.Length == 0 )
				return false;

			try
			{
				using ( var dataStream = new MemoryStream() )
				{
					using ( var compressedStream = new GZipStream( dataStream, CompressionMode.Compress, true ) )
					{
						compressedStream.Write( data, 0, data.Length );
					}

					dataStream.Flush();

					// ToArray copies only the written bytes, not the stream's spare capacity.
					compressed = dataStream.ToArray();

					return compressed != null && compressed.Length != 0;
				}
			}
			catch ( System.Exception e )
			{
				LOG.Error( "Zip: " + e.Message );
			}

			return false;
		}
	}
}
