/*
 * Adds a ForEach to arrays that calls the action on each item in order.
 */
using System;

namespace pellavel
{
	public static class ArrayExtension
	{
		public static void ForEach<T>( this T[] array, Action<T> action )
		{
			foreach ( var item in array )
				action( item );
		}
	}
}
