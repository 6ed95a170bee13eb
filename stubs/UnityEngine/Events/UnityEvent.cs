// Stand-in for UnityEngine.Events: UnityAction and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>( T0 arg0 );

	[Serializable]
	public abstract class UnityEventBase<TAction> where TAction : Delegate
	{
		[NonSerialized] private List<TAction> m_calls;

		private List<TAction> calls => m_calls ?? ( m_calls = new List<TAction>() );

		/// <summary>
		/// Listeners can only be added, since there is no RemoveListener or RemoveAllListeners as
		/// in Unity.
		/// </summary>
		public void AddListener( TAction call ) { calls.Add( call ); }

		protected TAction[] Listeners() { return calls.ToArray(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase<UnityAction>
	{
		public void Invoke()
		{
			foreach ( UnityAction a in Listeners() )
				a();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
	{
		public void Invoke( T0 arg0 )
		{
			foreach ( UnityAction<T0> a in Listeners() )
				a( arg0 );
		}
	}
}
