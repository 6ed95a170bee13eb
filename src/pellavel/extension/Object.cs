using UnityEngine;

namespace pellavel.extension
{
	public static class Object
	{
		/// <summary>
		/// Uses a plain reference null check, so a destroyed Unity object still counts as not null.
		/// </summary>
		public static bool IsNull( this object obj )
		{
			if ( obj == null )
				return true;

			return false;
		}
	}
}
