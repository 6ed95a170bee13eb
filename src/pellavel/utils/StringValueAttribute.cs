/*
 * Attaches a fixed string to a field; only fields can carry this attribute.
 */
using System;

namespace pellavel.utils
{
	[AttributeUsage( AttributeTargets.Field )]
	public class StringValueAttribute : Attribute
	{
		public StringValueAttribute( string value )
		{
			this.value = value;
		}

		public string value { get; }
	}
}
