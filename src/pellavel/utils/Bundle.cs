/*
 * Packs the app version string into one int, giving each dotted part two decimal places, e.g.
 * 1.2.3 becomes 1020300.
 */
using UnityEngine;

namespace pellavel.utils
{
	public static class Bundle
	{
		public static int bundleVersionAsInt
		{
			get
			{
				var arr = Application.version.Split( '.' );
				var mult = new int[]
				{
					1000000,
					10000,
					100,
					1
				};

				if ( arr.Length > mult.Length )
				{
					LOG.Error( "invalid bundle version" );
					return 0;
				}

				int res = 0;

				for ( int i = 0; i < arr.Length; i++ )
				{
					int v;

					// A non-numeric part adds nothing instead of failing.
					if ( int.TryParse( arr[ i ], out v ) )
						res += v * mult[ i ];
				}

				return res;
			}
		}
	}
}
