// Stand-in for UnityEngine's component and inspector attributes (RequireComponent is honoured by AddComponent; the rest only annotate).
using System;

namespace UnityEngine
{
	[AttributeUsage( AttributeTargets.Class, AllowMultiple = true )]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent( Type requiredComponent ) { m_Type0 = requiredComponent; }
		public RequireComponent( Type requiredComponent, Type requiredComponent2 ) : this( requiredComponent ) { m_Type1 = requiredComponent2; }
		public RequireComponent( Type requiredComponent, Type requiredComponent2, Type requiredComponent3 ) : this( requiredComponent, requiredComponent2 ) { m_Type2 = requiredComponent3; }
	}

	[AttributeUsage( AttributeTargets.Field )]
	public sealed class HideInInspector : Attribute { }

	public abstract class PropertyAttribute : Attribute { }

	[AttributeUsage( AttributeTargets.Field, AllowMultiple = true )]
	public class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;
		public HeaderAttribute( string header ) { this.header = header; }
	}

	[AttributeUsage( AttributeTargets.Field )]
	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min, max;
		public RangeAttribute( float min, float max ) { this.min = min; this.max = max; }
	}

	[AttributeUsage( AttributeTargets.Field )]
	public class TooltipAttribute : PropertyAttribute
	{
		public readonly string tooltip;
		public TooltipAttribute( string tooltip ) { this.tooltip = tooltip; }
	}

	[AttributeUsage( AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = true )]
	public class SpaceAttribute : PropertyAttribute
	{
		public readonly float height;
		public SpaceAttribute() { height = 8; }
		public SpaceAttribute( float height ) { this.height = height; }
	}

	[AttributeUsage( AttributeTargets.Field )]
	public class TextAreaAttribute : PropertyAttribute
	{
		public TextAreaAttribute() { }
		public TextAreaAttribute( int minLines, int maxLines ) { }
	}
}
