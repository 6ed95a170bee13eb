using UnityEngine;

namespace pellavel.extension
{
	public static class Object
	{
		/// <summary>
		/// A destroyed Unity object counts as null, as Unity's own comparison has it.
		/// </summary>
		public static bool IsNull( this object obj )
		{
			if ( obj == null || ( obj is UnityEngine.Object && !(UnityEngine.Object)obj ) )
				return true;

			return false;
		}
	}
}
