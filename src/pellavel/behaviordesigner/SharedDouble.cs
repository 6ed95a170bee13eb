/*
 * A Behavior Designer shared variable that holds a double.
 */
using System;
using BehaviorDesigner.Runtime;

namespace pellavel.behaviordesigner
{
	[Serializable]
	public class SharedDouble : SharedVariable<double>
	{
	}
}
