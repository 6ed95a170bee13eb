// Stand-in for UnityEngine.ParticleSystem: keeps its main settings and play state; Simulate advances its clock (and its children's, when asked), nothing is emitted.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public struct MainModule
		{
			internal ParticleSystem m_system;

			public float duration
			{
				get { return m_system.m_Duration; }
				set { m_system.m_Duration = value; }
			}

			public bool loop
			{
				get { return m_system.m_Looping; }
				set { m_system.m_Looping = value; }
			}

			public bool playOnAwake
			{
				get { return m_system.m_PlayOnAwake; }
				set { m_system.m_PlayOnAwake = value; }
			}
		}

		[SerializeField] private float m_Duration = 5f;
		[SerializeField] private bool m_Looping = true;
		[SerializeField] private bool m_PlayOnAwake = true;

		public MainModule main => new MainModule { m_system = this };

		public bool isPlaying { get; private set; }
		public float time { get; set; }

		/// <summary>
		/// Only this system starts playing here, while Unity's Play() also starts its child systems
		/// by default.
		/// </summary>
		public void Play() { isPlaying = true; }

		public void Stop()
		{
			isPlaying = false;
			time = 0f;
		}

		public void Simulate( float t, bool withChildren, bool restart )
		{
			if ( restart )
				time = 0f;
			time += t;
			if ( !m_Looping && time >= m_Duration )
				isPlaying = false;
			if ( withChildren )
				foreach ( var child in GetComponentsInChildren<ParticleSystem>() )
					if ( child != this )
						child.Simulate( t, false, restart );
		}
	}
}
