/*
 * Sets up and plays game audio through one AudioMixer. Init has to run first: it finds the Sound
 * and Music groups and creates a listener, a template 3D AudioSource and a shared 2D source, all
 * kept across scene loads. Positioned sounds are new instances of AutoSound prefabs chosen by
 * range. 2D clips play as one-shots on the shared source. The volume properties map 0 to 1 onto
 * decibel mixer parameters through a logarithmic curve.
 */
using pellavel;
using UnityEngine;
using UnityEngine.Audio;

namespace rpg
{
    public static class Sound
    {

        private static AudioListener m_listener = null;
        private static AudioMixer m_mixer = null;
        private static AudioSource m_defaultAudioSource = null;

        /// <summary>
        /// One shared source for all 2D sounds; PlayOneShot lets clips overlap on it.
        /// </summary>
        private static AudioSource m_2DSoundSource = null;
        
        public static AudioMixerGroup soundsGroup { get; private set; }
        public static AudioMixerGroup musicGroup { get; private set; }


        /// <summary>
        /// Stored in the mixer as the exposed parameter "sound_volume" in decibels, so reads go
        /// through FromDb.
        /// </summary>
        public static float soundVolume
        {
            get { return GetVolume( "sound_volume" ); }
            set { SetVolume( "sound_volume", value ); }
        }

        public static float musicVolume
        {
            get { return GetVolume( "music_volume" ); }
            set { SetVolume( "music_volume", value ); }
        }

        public static void Init( AudioMixer mixer )
        {
            m_mixer = mixer;

            AudioMixerGroup[] grps;
            grps = mixer.FindMatchingGroups( "Master/Sound" );
            // Takes the first group whose path matches; the same applies to Music below.
            soundsGroup = grps[0];
            grps = mixer.FindMatchingGroups( "Master/Music" );
            musicGroup = grps[0];

            // Sends AutoEffect audio through the Sound group as well.
            AutoEffect.audioMixerGroup = soundsGroup;
            
            GameObject go = new GameObject( "@sound_listener" );
            GameObject.DontDestroyOnLoad( go );
            m_listener = go.AddComponent<AudioListener>();
            // The prefab copy is used only as a template for CreateDefaultAudioSource; its
            // AutoSound component is destroyed so it never plays or removes itself.
            AutoSound s = GameObject.Instantiate<AutoSound>( GlobalParams.game.default3DAudioSource );
            m_defaultAudioSource = s.GetComponent<AudioSource>();
            m_defaultAudioSource.gameObject.name = "@Sound.Default3DAudioSource";
            m_defaultAudioSource.playOnAwake = false;
            GameObject.DontDestroyOnLoad( m_defaultAudioSource.gameObject );
            GameObject.Destroy( s );

            GameObject go2d = new GameObject( "@Sound.2D" );
            m_2DSoundSource = go2d.AddComponent<AudioSource>();
            m_2DSoundSource.playOnAwake = false;
            m_2DSoundSource.outputAudioMixerGroup = soundsGroup;
            GameObject.DontDestroyOnLoad( m_2DSoundSource.gameObject );
        }

        public static void SetListenerPos(Vector3 pos, Quaternion rot)
        {
            m_listener.transform.position = pos;
            m_listener.transform.rotation = rot;
        }


        public static void PlaySoundAtPoint(AudioClip clip, Vector3 position, Sound3DRange range)
        {
            PlaySoundAtPoint( clip, position, 0, false, range );
        }

        public static void PlaySoundAtPoint(AudioClip clip, Vector3 position, bool loop)
        {
            PlaySoundAtPoint( clip, position, 0, loop, Sound3DRange.Default );
        }
        
        /// <summary>
        /// A null clip returns null and creates nothing. Otherwise each call instantiates a new
        /// AutoSound from the prefab for the range and starts it at volume 1 in the Sound group.
        /// </summary>
        public static AutoSound PlaySoundAtPoint(AudioClip clip, Vector3 position, float delay = 0f, bool loop = false, Sound3DRange range = Sound3DRange.Default)
        {
            if( !clip ) return null;
            AutoSound s = GameObject.Instantiate<AutoSound>( GetAudioSource( range ) );
            s.Init( clip, position, delay, 1, loop, soundsGroup );
            return s;
        }

        public static AudioSource CreateDefaultAudioSource()
        {
            // Returns a new copy of the template built in Init; the caller owns the copy.
            return GameObject.Instantiate<AudioSource>( m_defaultAudioSource );
        }

        public static void Play2DSound( AudioClip clip )
        {
            if( clip ) m_2DSoundSource.PlayOneShot( clip );
        }
        
        private static float GetVolume( string paramName )
        {
            // If the mixer parameter is missing GetFloat returns false and db stays 0, which
            // reads back as 1.
            m_mixer.GetFloat( paramName, out float db );
            return FromDb( db );
        }

        private static void SetVolume( string paramName, float volume )
        {
            m_mixer.SetFloat( paramName, ToDb( volume ) );
        }

        private static float ToDb( float volume )
        {
            // Volume 1 maps to log10(1)*80 = 0 dB, 0 maps to log10(0.1)*80 = -80 dB, and 0.5 maps
            // to log10(0.55)*80 ≈ -20.8 dB.
            return Mathf.Log10( volume * 0.9f + 0.1f ) * 80f;
        }

        private static float FromDb( float db )
        {
            // Inverse of ToDb: -80 dB gives (0.1 - 0.1)/0.9 = 0, and 0 dB gives 1.
            return (Mathf.Pow( 10f, db / 80f ) - 0.1f) / 0.9f;
        }

        private static AutoSound GetAudioSource( Sound3DRange range )
        {
            // Near and Far select their own prefabs; Default or any other value falls through to
            // the default prefab.
            switch( range )
            {
                case Sound3DRange.Near: return GlobalParams.game.near3DAudioSource;
                case Sound3DRange.Far: return GlobalParams.game.far3DAudioSource;
            }
            return GlobalParams.game.default3DAudioSource;
        }
        
    }   
    
}
