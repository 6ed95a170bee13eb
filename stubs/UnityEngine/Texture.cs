// Stand-in for UnityEngine's textures (Texture, Texture2D, RenderTexture, ImageConversion): sizes and update counts, no pixels.
using System;

namespace UnityEngine
{
	public enum TextureFormat
	{
		ARGB32 = 5,
		RGBA32 = 4
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Default = 7
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	public class Texture : Object
	{
		protected int m_width;
		protected int m_height;

		public virtual int width => m_width;
		public virtual int height => m_height;
		public TextureWrapMode wrapMode { get; set; }

		/// <summary>Counts the updates of the texture's contents (Apply, or a camera rendering into it).</summary>
		public uint updateCount { get; internal set; }
	}

	public sealed class Texture2D : Texture
	{
		internal byte[] m_encoded;

		private Texture2D() : this( 1, 1 )
		{
		}

		public Texture2D( int width, int height ) : this( width, height, TextureFormat.RGBA32, true )
		{
		}

		public Texture2D( int width, int height, TextureFormat textureFormat, bool mipChain )
		{
			m_width = width;
			m_height = height;
			format = textureFormat;
		}

		public TextureFormat format { get; private set; }

		/// <summary>Reads from RenderTexture.active; with nothing rendered there is nothing to copy.</summary>
		public void ReadPixels( Rect source, int destX, int destY )
		{
		}

		public void Apply( bool updateMipmaps, bool makeNoLongerReadable )
		{
			updateCount++;
		}

		internal bool Load( byte[] data )
		{
			// PNG: an 8-byte signature, then the IHDR chunk with big-endian width and height.
			if ( data == null || data.Length < 24 || data[ 0 ] != 0x89 || data[ 1 ] != (byte)'P' || data[ 12 ] != (byte)'I' )
				return false;
			m_width = ( data[ 16 ] << 24 ) | ( data[ 17 ] << 16 ) | ( data[ 18 ] << 8 ) | data[ 19 ];
			m_height = ( data[ 20 ] << 24 ) | ( data[ 21 ] << 16 ) | ( data[ 22 ] << 8 ) | data[ 23 ];
			m_encoded = data;
			updateCount++;
			return true;
		}
	}

	public static class ImageConversion
	{
		/// <summary>Takes a PNG's size; other data is refused.</summary>
		public static bool LoadImage( this Texture2D tex, byte[] data )
		{
			return tex.Load( data );
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture( int width, int height, int depth )
		{
			m_width = width;
			m_height = height;
		}

		public static RenderTexture active { get; set; }

		public static RenderTexture GetTemporary( int width, int height, int depthBuffer, RenderTextureFormat format )
		{
			return new RenderTexture( width, height, depthBuffer );
		}

		public static void ReleaseTemporary( RenderTexture temp )
		{
			if ( active == temp )
				active = null;
			Destroy( temp );
		}
	}
}
