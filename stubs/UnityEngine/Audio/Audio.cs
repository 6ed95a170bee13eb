// Stand-in for Unity's audio (AudioSource, AudioClip, AudioListener, AudioMixer, AudioMixerGroup): it plays nothing and records what was asked.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; internal set; }

		public static AudioClip Create( string name, int lengthSamples, int channels, int frequency, bool stream )
		{
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}
	}

	public class AudioListener : Behaviour
	{
	}

	public class AudioSource : Behaviour
	{
		float m_started = float.NaN;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		/// <summary>Every clip handed to PlayOneShot, in order (nothing is heard here).</summary>
		public List<AudioClip> oneShots { get; } = new List<AudioClip>();
		public int playCount { get; private set; }

		public float time => float.IsNaN( m_started ) ? 0f : Time.unscaledTime - m_started;

		public bool isPlaying => !float.IsNaN( m_started ) && ( loop || time <= ( clip ? clip.length : 0f ) );

		public void Play()
		{
			playCount++;
			m_started = Time.unscaledTime;
		}

		public void Stop() { m_started = float.NaN; }

		public void PlayOneShot( AudioClip clip ) { PlayOneShot( clip, 1f ); }
		/// <summary>
		/// volumeScale is ignored, while Unity scales the shot's volume by it.
		/// </summary>
		public void PlayOneShot( AudioClip clip, float volumeScale ) { oneShots.Add( clip ); }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> m_params = new Dictionary<string, float>();
		readonly Dictionary<string, AudioMixerGroup> m_groups = new Dictionary<string, AudioMixerGroup>();

		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		public bool SetFloat( string name, float value )
		{
			m_params[name] = value;
			return true;
		}

		public bool GetFloat( string name, out float value ) { return m_params.TryGetValue( name, out value ); }

		/// <summary>
		/// Any path gives exactly one group, made on its first request and named after its last
		/// segment; Unity's search can return no groups or several.
		/// </summary>
		public AudioMixerGroup[] FindMatchingGroups( string subPath )
		{
			if( !m_groups.TryGetValue( subPath, out AudioMixerGroup g ) )
				m_groups[subPath] = g = new AudioMixerGroup { name = subPath.Substring( subPath.LastIndexOf( '/' ) + 1 ) };
			return new[] { g };
		}
	}

	public class AudioMixerGroup : Object
	{
	}
}
