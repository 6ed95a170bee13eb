// Stand-in for UnityEngine.MonoBehaviour: the scripted component whose messages the player loop sends.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_started;
		internal bool m_onEnabled;
		internal bool m_listed;

		public Coroutine StartCoroutine( IEnumerator routine ) { return PlayerLoop.StartCoroutine( this, routine ); }

		public void StopAllCoroutines() { PlayerLoop.StopCoroutines( this, c => true ); }

		public void Invoke( string methodName, float time ) { PlayerLoop.s_invokes.Add( ( this, methodName, Time.time + time ) ); }
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal object m_wait;
		internal float m_until;
		internal int m_frame;
		internal bool m_done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		public WaitForSeconds( float seconds ) { m_seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_until = -1;
		public float waitTime { get; set; }

		public WaitForSecondsRealtime( float time ) { waitTime = time; }

		public override bool keepWaiting
		{
			get
			{
				if( m_until < 0 ) m_until = Time.realtimeSinceStartup + waitTime;
				if( Time.realtimeSinceStartup < m_until ) return true;
				m_until = -1;
				return false;
			}
		}
	}
}
