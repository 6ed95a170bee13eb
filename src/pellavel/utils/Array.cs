/*
 * Static helpers for arrays and lists: comparison, search, copying, building new arrays with
 * elements added or removed, swap-with-last removal, and packing int and float arrays into
 * big-endian bytes. Many helpers tolerate null arrays by returning false, default or the input.
 * The add and remove helpers never modify the input array, and the byte converters produce
 * big-endian bytes whatever the host order.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace pellavel.utils
{
	public static class Array
	{
		/// <summary>
		/// Order-insensitive comparison: each a1 element takes its own match in a2, so duplicates
		/// count, e.g. {1,1,2} does not match {1,2,2}.
		/// </summary>
		public static bool Compare<T>( T[] a1,
								 	   T[] a2 )
		{
			// Unlike ArraysEqual, two null arrays compare as false here. Each a1 element scans a2
			// for an unused match, so the cost grows with the product of the lengths.
			if ( a1 == null || a2 == null )
				return false;

			if ( a1.Length != a2.Length )
				return false;

			var used = new bool[ a2.Length ];
			for ( int i = 0; i < a1.Length; i++ )
		    {
		    	var value1 = a1[ i ];

		    	bool found = false;

		    	for ( int j = 0, len = a2.Length; j < len; j++ )
		    	{
		    		if ( !used[ j ] && EqualityComparer<T>.Default.Equals( a2[ j ], value1 ) )
		    		{
		    			used[ j ] = found = true;
		    			break;
		    		}
		    	}

		        if ( !found )
		        	return false;
		    }

		    return true;
		}

		/// <summary>
		/// The key repeats over the data, e.g. 5 data bytes with a 2-byte key use key indices
		/// 0,1,0,1,0; applying the same key twice restores the data.
		/// </summary>
		public static byte[] Xor( byte[] data, byte[] k )
		{
			byte[] output = new byte[ data.Length ];

			for ( int i = 0, j = 0; i < data.Length; i++, j++ )
			{
				if ( j >= k.Length )
					j = 0;

				output[ i ] = (byte)( data[ i ] ^ k[ j ] );
			}

			return output;
		}

		public static void Fill<T>( T[] array,
									T value )
		{
			for ( int i = 0, len = array.Length; i < len; i++ )
				array[ i ] = value;
		}

		public static bool ArraysEqual<T>( T[] a1, T[] a2 )
		{
		    // The same reference, including both null, is equal; otherwise elements are compared
		    // in order with the default comparer.
		    if ( a1 == a2 )
				return true;
				
		    if ( a1 == null || a2 == null )
				return false;
				
		    if ( a1.Length != a2.Length )
				return false;

		    EqualityComparer<T> comparer = EqualityComparer<T>.Default;
		    for ( int i = 0; i < a1.Length; i++ )
			{
				if ( !comparer.Equals( a1[ i ], a2[ i ] ) )
			    	return false;
			}

		    return true;
		}

		/// <summary>
		/// An out-of-range index gives default(T), e.g. null or 0, which a caller cannot tell apart
		/// from a stored default.
		/// </summary>
		public static T GetElement<T>( T[] array, int index )
		{
			if ( array == null )
				return default(T);

			if ( index < 0 || index >= array.Length )
				return default(T);

			return array[ index ];
		}

		/// <summary>
		/// Returns a new array every time, empty for null or empty input, so callers never receive
		/// null.
		/// </summary>
		public static T[] GetNonNull<T>( T[] array ) where T : class
		{
			if ( array == null || array.Length == 0 )
				return new T[ 0 ];

			var list = new List<T>( array.Length );

			foreach ( var item in array )
			{
				if ( item != null )
					list.Add( item );
			}

			return list.ToArray();
		}

		/// <summary>
		/// Appends to the caller's list, creating it when null; capacity is raised once for the
		/// case where no element is null.
		/// </summary>
		public static void GetNonNull<T>( ref List<T> to, T[] array ) where T : class
		{
			if ( to == null )
				to = new List<T>();

			if ( array == null || array.Length == 0 )
				return;

			if ( to.Capacity < to.Count + array.Length )
				to.Capacity = to.Count + array.Length;

			foreach ( var item in array )
			{
				if ( item != null )
					to.Add( item );
			}
		}

		public static bool Contain<T>( T[] array, T item )
		{
			if ( array == null || array.Length == 0 )
				return false;

			foreach ( var element in array )
			{
				if ( EqualityComparer<T>.Default.Equals( element, item ) )
					return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the input array itself, even null, when nothing is added; otherwise a new array
		/// with elements first, e.g. ({3,4}, 1, 2) gives {1,2,3,4}.
		/// </summary>
		public static T[] AddToBegin<T>( T[] array, params T[] elements )
		{
			int elementCount = elements != null ? elements.Length : 0;

			if ( elementCount == 0 )
				return array;

			int arrayLength = array != null ? array.Length : 0;

			T[] ext = new T[ arrayLength + elementCount ];

			for ( int i = 0; i < elementCount; i++ )
				ext[ i ] = elements[ i ];

			for ( int i = 0; i < arrayLength; i++ )
				ext[ elementCount + i ] = array[ i ];

			return ext;
		}

		/// <summary>
		/// Mirror of AddToBegin with elements appended, e.g. ({1,2}, 3) gives {1,2,3}.
		/// </summary>
		public static T[] AddToEnd<T>( T[] array, params T[] elements )
		{
			int elementCount = elements != null ? elements.Length : 0;

			if ( elementCount == 0 )
				return array;

			int arrayLength = array != null ? array.Length : 0;

			T[] ext = new T[ arrayLength + elementCount ];

			for ( int i = 0; i < arrayLength; i++ )
				ext[ i ] = array[ i ];

			for ( int i = 0; i < elementCount; i++ )
				ext[ arrayLength + i ] = elements[ i ];

			return ext;
		}

		public static T[] Remove<T>( T[] array, T element )
		{
			// object.Equals handles null on either side, so nulls can be removed too.
			return Remove<T>( array, o => object.Equals( o, element ) );
		}

		/// <summary>
		/// Runs pred twice per element, once to size the result and once to fill it, so it must
		/// give the same answer both times; the input is returned as is when nothing matches.
		/// </summary>
		public static T[] Remove<T>( T[] array, System.Func<T, bool> pred )
		{
			if ( array == null )
				return array;

			int len = array.Length;
			int numToRemove = 0;

			for ( int i = 0; i < len; i++ )
			{
				if ( pred( array[ i ] ) )
					++numToRemove;
			}

			if ( numToRemove == 0 )
				return array;

			T[] res = new T[ len - numToRemove ];

			int k = 0;
			for ( int i = 0; i < len; i++ )
			{
				var item = array[ i ];

				if ( !pred( item ) )
				{
					res[ k ] = item;
					++k;
				}
			}

			return res;
		}

		/// <summary>
		/// Constant-time removal that moves the last item into the gap, so order changes, e.g.
		/// [a,b,c,d] without index 1 becomes [a,d,c].
		/// </summary>
		public static void UnstableRemoveAt<T>( List<T> array,
												int     index )
		{
			if ( array == null || index < 0 || index >= array.Count )
				return;

			array[ index ] = array[ array.Count - 1 ];
			array.RemoveAt( array.Count - 1 );
		}

		/// <summary>
		/// Treats only the first realLength slots as live; returns the new length and clears the
		/// vacated slot so no reference is kept.
		/// </summary>
		public static int UnstableRemoveAt<T>( T[] array,
											   int index,
											   int realLength )
		{
			if ( array == null || realLength <= 0 || index < 0 || index >= realLength )
				return realLength;

			// E.g. realLength 4, index 1: slot 3 moves into slot 1, slot 3 is cleared and 3 is
			// returned.
			--realLength;
			array[ index ] = array[ realLength ];
			array[ realLength ] = default(T);
			return realLength;
		}

		/// <summary>
		/// Both Clone overloads throw for a null source or a range past its end, as BlockCopy and
		/// Array.Copy do.
		/// </summary>
		public static byte[] Clone( byte[] src, int srcOffset, int count )
		{
			byte[] result = new byte[count];
			System.Buffer.BlockCopy( src, srcOffset, result, 0, count );
			return result;
		}
		
		public static T[] Clone<T>( T[] src, int srcOffset, int count )
		{
			T[] result = new T[ count ];
			System.Array.Copy( src, srcOffset, result, 0, count );
			return result;
		}
		
		//=========================================================
		// int[]
		//=========================================================

		public static int ToBytes( int[] src, byte[] dst, int dstOffset = 0 )
		{
			// Returns src.Length * 4, the bytes written; dst must have that many bytes free from
			// dstOffset.
			int byteCount = src.Length * 4; // number of bytes

			// On a big-endian host memory order is already big-endian, so a raw block copy gives
			// the same bytes as the per-element loop below.
			if ( !System.BitConverter.IsLittleEndian )
			{
				System.Buffer.BlockCopy( src, 0, dst, dstOffset, byteCount );
				 return byteCount;
			}

			for ( int i = 0; i < src.Length; ++i )
			{
				ToBigEndian( src[ i ], dst, dstOffset );
				dstOffset += 4;
			}
			 
			return byteCount;
		}
		
		
		public static void FromBytes( byte[] src, int srcOffset,
									  int[] dst, int dstOffset, 
									  int count )
		{
			if ( !System.BitConverter.IsLittleEndian )
			{
				// dstOffset and count are in ints, while BlockCopy takes byte offsets, hence the
				// multiplication by 4.
				System.Buffer.BlockCopy( src, srcOffset, dst, dstOffset * 4, count * 4 );
				return;
			}

			for ( int i = 0; i < count; ++i )
			{
				dst[ dstOffset ] = FromBigEndian( src, srcOffset );
				srcOffset += 4;
				++dstOffset;
			}
		}
		
		//=========================================================
		// float[]
		//=========================================================
		
		public static int ToBytes( float[] src, byte[] dst, int dstOffset = 0 )
		{
			int byteCount = src.Length * 4; // number of bytes

			if ( !System.BitConverter.IsLittleEndian )
			{
				System.Buffer.BlockCopy( src, 0, dst, dstOffset, byteCount );
				return byteCount;
			}

			for ( int i = 0; i < src.Length; ++i )
			{
				ToBigEndian( src[ i ], dst, dstOffset );
				dstOffset += 4;
			}
			 
			return byteCount;
		}
		
		
		public static void FromBytes( byte[] src, int srcOffset,
									  float[] dst, int dstOffset, 
									  int count )
		{
			if ( !System.BitConverter.IsLittleEndian )
			{
				System.Buffer.BlockCopy( src, srcOffset, dst, dstOffset * 4, count * 4 );
				return;
			}

			for ( int i = 0; i < count; ++i )
			{
				dst[ dstOffset ] = FromBigEndian_Float( src, srcOffset );
				srcOffset += 4;
				++dstOffset;
			}
		}
		
		//=========================================================
		// bit converter
		//=========================================================
		
		public static void ToBigEndian( int value, byte[] dst, int dstOffset = 0 )
		{
			// Most significant byte first, e.g. 0x01020304 becomes 01 02 03 04.
			dst[ dstOffset ]	  = unchecked( (byte)( value >> 24 ) );
			dst[ dstOffset + 1 ]  = unchecked( (byte)( value >> 16 ) );
			dst[ dstOffset + 2 ]  = unchecked( (byte)( value >> 8 ) );
			dst[ dstOffset + 3 ]  = unchecked( (byte)value );
		}
		
		public static int FromBigEndian( byte[] src, int srcOffset )
		{
			// Each byte is promoted to int before shifting, and a top byte of 0x80 or more lands
			// in the sign bit, giving a negative int.
			return src[ srcOffset ] << 24 | src[ srcOffset + 1 ] << 16 | src[ srcOffset + 2 ] << 8 | src[ srcOffset + 3 ];
		}
		
		//=========================================================
		// bit converter
		//=========================================================
		
		[StructLayout( LayoutKind.Explicit )]
		public struct FloatUnion
		{
		    /// <summary>
		    /// Both fields share offset 0, so writing Value and reading Int yields the float's raw
		    /// IEEE 754 bits, e.g. 1.0f reads as 0x3F800000.
		    /// </summary>
		    [FieldOffset( 0 )]
		    public float Value;

		    [FieldOffset( 0 )]
		    public int Int;
		}
		
		public static void ToBigEndian( float value, byte[] dst, int dstOffset = 0 )
		{
			FloatUnion u = new FloatUnion();

			u.Value = value;

			ToBigEndian( u.Int, dst, dstOffset );
		}
		
		public static float FromBigEndian_Float( byte[] src, int srcOffset )
		{
			FloatUnion u = new FloatUnion();

			u.Int = FromBigEndian( src, srcOffset );

			return u.Value;
		}
	}
}
