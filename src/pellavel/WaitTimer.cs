/*
 * A countdown on real time, fixed at construction. timeLeft never goes below zero, and the timer
 * reads as true once time is up, or false when it is null.
 */
namespace pellavel
{
	public class WaitTimer
	{
		private readonly double m_endTime;

		public WaitTimer( float seconds )
		{
			m_endTime = GameTime.realTime + seconds;
		}

		public float timeLeft
		{
			get { return System.Math.Max( 0f, (float)( m_endTime - GameTime.realTime ) ); }
		}

		public static implicit operator bool( WaitTimer t )
		{
			return t != null && GameTime.realTime >= t.m_endTime;
		}
	}
}
