// Stand-in for UnityEngine.Animator: records the state played and the parameters set; no state machine runs.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal int m_hash;

		public int shortNameHash => m_hash;

		public bool IsName( string name )
		{
			return Animator.StringToHash( name ) == m_hash;
		}
	}

	public class Animator : Behaviour
	{
		private int m_state;
		private readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
		private readonly HashSet<int> m_triggers = new HashSet<int>();

		/// <summary>FNV-1a of the name: the same name always gives the same hash.</summary>
		public static int StringToHash( string name )
		{
			uint h = 2166136261;
			foreach ( char c in name ?? "" )
				h = ( h ^ c ) * 16777619;
			return (int)h;
		}

		public void Play( string stateName ) { Play( StringToHash( stateName ) ); }
		public void Play( int stateNameHash ) { m_state = stateNameHash; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo( int layerIndex )
		{
			return new AnimatorStateInfo { m_hash = m_state };
		}

		public void SetBool( string name, bool value ) { m_bools[ StringToHash( name ) ] = value; }
		public bool GetBool( string name ) { return m_bools.TryGetValue( StringToHash( name ), out bool b ) && b; }
		public void SetTrigger( string name ) { m_triggers.Add( StringToHash( name ) ); }
	}
}
