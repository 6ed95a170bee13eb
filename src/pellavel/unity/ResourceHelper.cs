/*
 * Loads a resource by path and type. When it is missing, the result is null, and an error is
 * logged through LOG unless logError is false.
 */
using UnityEngine;

namespace pellavel.unity
{
	public static class ResourceHelper
	{
		public static T Load<T>( string path, bool logError = true ) where T : Object
		{
			T res = Resources.Load<T>( path );
			if ( !res && logError )
				LOG.ErrorF( "resource {0} ({1}) not found", path, typeof( T ).Name );
			return res;
		}
	}
}
