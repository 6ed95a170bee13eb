using UnityEngine;

namespace pellavel
{
	/// <summary>
	/// Advances child particle systems with unscaled time so that effects keep playing while
	/// timeScale is 0.
	/// </summary>
	public class ParticlesUpdater : MonoBehaviour
	{
		private void Awake()
		{
			m_particles = gameObject.GetComponentsInChildren<ParticleSystem>();

			foreach ( var particle in m_particles )
			{
				// Starts in the playing state if any child plays on awake; the longest duration
				// decides when updating stops.
				m_isPlaying |= particle.main.playOnAwake;
				m_looped |= particle.main.loop;

				if ( m_duration < particle.main.duration )
					m_duration = particle.main.duration;
			}
		}

		public void Play()
		{
			foreach ( var particle in m_particles )
			{
				// Stop before Play restarts systems that are already running from the beginning.
				particle.Stop();
				particle.Play();
			}

			m_isPlaying = m_particles.Length > 0;
			m_time = 0;
		}

		private void Update()
		{
			if ( !m_isPlaying )
				return;

			float deltaTime = Time.unscaledDeltaTime;

			m_time += deltaTime;

			// Simulate is called with restart false, so each call advances from the current state.
			// Every system in m_particles is advanced on its own, so children are not advanced again
			// through their parent.
			foreach ( var particle in m_particles )
				particle.Simulate( deltaTime, false, false );

			// Looping effects never stop on their own.
			if ( !m_looped && m_time >= m_duration )
				m_isPlaying = false;
		}

		private ParticleSystem[] m_particles;
		private bool m_looped = false;
		private bool m_isPlaying = false;
		private float m_duration = 0;
		private float m_time = 0;
	}
}
