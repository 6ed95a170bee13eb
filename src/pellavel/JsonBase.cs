/*
 * Turns one boxed value from a parsed JSON tree into an int, float, bool or string, returning
 * false with a zero, false or empty default when the boxed type does not match; JsonValue inherits
 * these helpers.
 */
namespace pellavel
{
	public class JsonBase
	{
		protected bool GetInt( object obj, out int value )
		{
			value = 0;

			if ( obj is long )
			{
				value = (int)(long)obj;
				return true;
			}
			else if ( obj is double )
			{
				// The double cast truncates toward zero, e.g. 2.9 gives 2 and -2.9 gives -2.
				value = (int)(double)obj;
				return true;
			}

			return false;
		}

		protected bool GetFloat( object obj, out float value )
		{
			value = 0;

			if ( obj is double )
			{
				value = (float)(double)obj;
				return true;
			}
			else if ( obj is long )
			{
				value = (long)obj;
				return true;
			}

			return false;
		}

		protected bool GetBool( object obj, out bool value )
		{
			value = false;

			if ( !( obj is bool ) )
				return false;

			value = (bool)obj;

			return true;
		}

		protected bool GetString( object obj, out string value )
		{
			value = "";

			if ( !( obj is string ) )
				return false;

			value = (string)obj;

			return true;
		}
	}
}
