// Stand-in for UnityEngine's serialization attributes (the Unity engine is not rebuilt here).
using System;

namespace UnityEngine
{
	[AttributeUsage( AttributeTargets.Field )]
	public class SerializeField : Attribute
	{
	}
}
