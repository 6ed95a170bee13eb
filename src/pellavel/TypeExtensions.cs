/*
 * Method forms of Type's IsClass and IsEnum properties, callable as extensions.
 */
namespace pellavel
{
	public static class TypeExtensions
	{
		public static bool IsClass( this System.Type type )
		{
			return type.IsClass;
		}

		public static bool IsEnum( this System.Type type )
		{
			return type.IsEnum;
		}
	}
}
