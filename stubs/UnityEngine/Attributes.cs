// Stand-in for UnityEngine's attributes: RequireComponent (honoured by AddComponent) and Header (it only annotates).
using System;

namespace UnityEngine
{
	[AttributeUsage( AttributeTargets.Class, AllowMultiple = true )]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type m_Type0;
		public RequireComponent( Type requiredComponent ) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage( AttributeTargets.Field, AllowMultiple = true )]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;
		public HeaderAttribute( string header ) { this.header = header; }
	}
}
