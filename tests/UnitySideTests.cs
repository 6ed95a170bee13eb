/*
 * Tests Unity-side helpers: mixer volume conversion and prefab-based sound playback, the
 * SimpleLightManager that fills twelve shader light slots, particle spawning and the
 * ParticlesUpdater, and also bundle version, locale and URL escaping. Time is driven with
 * PlayerLoop.RunFrames, which by the ParticlesUpdater numbers advances 1/60 s per frame. Results
 * are read back through Unity objects, shader globals or the LOG text. Tests that change global
 * settings such as time scale, version or culture restore them in finally blocks, and objects that
 * tests create are destroyed at the end.
 */
using System.Globalization;
using System.Linq;
using pellavel;
using pellavel.utils;
using rpg;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Tests.UnitySide
{
	[Collection( "Unity" )]
	public class UnitySideTests
	{
		/// <summary>
		/// Clip makes a mono 44.1 kHz clip of the given length, so 1 s gives 44100 samples.
		/// </summary>
		static AudioClip Clip( float seconds ) { return AudioClip.Create( "clip", (int)( seconds * 44100 ), 1, 44100, false ); }

		[Fact]
		public void Sound_VolumeInDbAnd3DSoundsByRangeAnd2DSounds()
		{
			AudioMixer mixer = Resources.Load<AudioMixer>( "Tests/Mixer" );
			Sound.Init( mixer );

			// 0.5 lands near -20.7 dB in the mixer and reads back as 0.5, so the setters convert
			// both ways; 0 maps to -80 dB, and changing the music volume leaves the sound volume
			// as it was.
			Sound.soundVolume = 0.5f;
			Assert.True( mixer.GetFloat( "sound_volume", out float db ) );
			Assert.InRange( db, -20.9f, -20.5f );
			Assert.Equal( 0.5f, Sound.soundVolume, 4 );
			Sound.musicVolume = 0f;
			mixer.GetFloat( "music_volume", out db );
			Assert.Equal( -80f, db, 3 );
			Assert.Equal( 0f, Sound.musicVolume, 4 );
			Assert.Equal( 0.5f, Sound.soundVolume, 4 );

			AudioClip clip = Clip( 1f );
			var pos = new Vector3( 1, 2, 3 );
			// A far-range 3D sound is a clone of the game's far prefab, placed at the point and
			// routed to the sounds group.
			AutoSound far = Sound.PlaySoundAtPoint( clip, pos, 0.5f, false, Sound3DRange.Far );
			Assert.Equal( GlobalParams.game.far3DAudioSource.name + "(Clone)", far.name );
			AudioSource src = far.GetComponent<AudioSource>();
			Assert.True( far.transform.position == pos );
			Assert.Same( clip, src.clip );
			Assert.Same( Sound.soundsGroup, src.outputAudioMixerGroup );
			// With the 0.5 s delay, 20 frames (about 0.33 s) is too early and 40 (about 0.67 s)
			// has played the sound once; 60 more frames pass the clip's 1 s end, and by then the
			// object is destroyed.
			PlayerLoop.RunFrames( 20 );
			Assert.Equal( 0, src.playCount );
			PlayerLoop.RunFrames( 20 );
			Assert.Equal( 1, src.playCount );
			PlayerLoop.RunFrames( 60 );
			Assert.False( far );

			// Without a range the default prefab is used; the looped sound is still playing at 150
			// frames (2.5 s), well past the clip's length, so the test destroys it itself.
			AutoSound looped = Sound.PlaySoundAtPoint( clip, pos, 0f, true );
			Assert.StartsWith( GlobalParams.game.default3DAudioSource.name, looped.name );
			PlayerLoop.RunFrames( 150 );
			Assert.True( looped && looped.GetComponent<AudioSource>().isPlaying );
			Object.Destroy( looped.gameObject );

			// A null clip gives no object.
			Assert.Null( Sound.PlaySoundAtPoint( null, pos, 0f, false, Sound3DRange.Near ) );

			// The null call adds nothing, so the @Sound.2D source ends up with exactly one
			// one-shot.
			Sound.Play2DSound( clip );
			Sound.Play2DSound( null );
			AudioSource s2d = Object.FindObjectsOfType<AudioSource>().Single( s => s.oneShots.Contains( clip ) );
			Assert.Equal( "@Sound.2D", s2d.name );
			Assert.Equal( new[] { clip }, s2d.oneShots );
			Assert.Same( Sound.soundsGroup, s2d.outputAudioMixerGroup );
		}

		/// <summary>
		/// Every light made through Light is kept here so that the lights test can destroy them all
		/// at its end.
		/// </summary>
		static readonly System.Collections.Generic.List<SimpleLight> s_lights = new System.Collections.Generic.List<SimpleLight>();

		/// <summary>
		/// Light places a light on the x axis, sets a range only on ranged lights, and can create
		/// the light switched off.
		/// </summary>
		static T Light<T>( float x, float range = 0f, bool on = true ) where T : SimpleLight
		{
			T l = new GameObject( "light" + x ).AddComponent<T>();
			s_lights.Add( l );
			l.transform.position = new Vector3( x, 0, 0 );
			if ( l is SimpleLightRanged r )
				r._Range = range;
			l.enabled = on;
			return l;
		}

		/// <summary>
		/// The slot values are shader globals, so each read shows what the last ManualUpdate of any
		/// manager wrote.
		/// </summary>
		static Vector4 Pos( int slot ) { return Shader.GetGlobalVector( "_Light" + slot + "Pos" ); }
		static Color Col( int slot ) { return Shader.GetGlobalColor( "_Light" + slot + "Color" ); }

		[Fact]
		public void Lights_TwelveSlotsNearestRangedFirstAndSwitchedOffLightsBlack()
		{
			var manager = new SimpleLightManager();
			manager.Reinit();
			SimpleLight sun = Light<SimpleLight>( 50f );
			sun._Color = Color.red;
			sun._Intensity = 0.5f;
			// sun is added again below, yet it takes only slot 0.
			manager.AddLight( sun );
			manager.AddLight( Light<SimpleLight>( 60f ) );
			manager.AddLight( Light<SimpleLightRanged>( 0.5f, 1f, on: false ) );
			// Twelve lit ranged lights, added farthest first; the one at 12 reaches past the camera.
			for ( int x = 12; x >= 1; x-- )
				manager.AddLight( Light<SimpleLightRanged>( x, x == 12 ? 12.5f : 1f ) );
			manager.AddLight( sun );

			// With the camera at the origin, slot 0 gets the plain light at 50, its red scaled by
			// intensity 0.5 to (0.5, 0, 0, 0.5). Slot 1 gets the ranged light at 12, whose 12.5
			// range covers the origin, with w = 1 / 12.5² = 0.0064. Slots 2 to 11 get the ranged
			// lights at 1 to 10, each white with w 1. The plain light at 60, the ranged light at
			// 11 and the switched-off one appear in no slot.
			manager.ManualUpdate( Vector3.zero );

			Assert.True( Col( 0 ) == new Color( 0.5f, 0, 0, 0.5f ) );
			Assert.Equal( 50f, Pos( 0 ).x );
			Assert.Equal( 12f, Pos( 1 ).x );
			Assert.Equal( 1f / ( 12.5f * 12.5f ), Pos( 1 ).w, 5 );
			for ( int slot = 2; slot < 12; slot++ )
			{
				Assert.Equal( slot - 1f, Pos( slot ).x );
				Assert.Equal( 1f, Pos( slot ).w );
				Assert.True( Col( slot ) == Color.white );
			}

			var few = new SimpleLightManager();
			few.Reinit();
			SimpleLightRanged near = Light<SimpleLightRanged>( 1f, 2f );
			few.AddLight( near );
			few.AddLight( Light<SimpleLightRanged>( 0.5f, 2f, on: false ) );
			// The second manager overwrites the same globals: slot 1 holds the near light, the
			// switched-off light is skipped, and the unused slots 2 and 3 turn black, with slot 2
			// also at a zero position.
			few.ManualUpdate( Vector3.zero );
			Assert.Equal( 1f, Pos( 1 ).x );
			Assert.True( Col( 2 ) == Color.black && Pos( 2 ) == Vector4.zero );
			Assert.True( Col( 3 ) == Color.black );

			// Deactivating the light's object blacks out its slot on the next update.
			near.gameObject.SetActive( false );
			few.ManualUpdate( Vector3.zero );
			Assert.True( Col( 1 ) == Color.black && Col( 2 ) == Color.black );
			s_lights.ForEach( l => Object.Destroy( l.gameObject ) );
		}

		static ParticleSystem[] Clones( string name )
		{
			return Object.FindObjectsOfType<ParticleSystem>().Where( p => p.gameObject.name == name + "(Clone)" ).ToArray();
		}

		[Fact]
		public void Particles_EmitSpawnsThenDestroysAfterDuration_PrefabWithoutSystemIsDropped()
		{
			var prefab = new GameObject( "sparks" );
			var child = new GameObject( "system" );
			child.transform.SetParent( prefab.transform );
			ParticleSystem ps = child.AddComponent<ParticleSystem>();
			var main = ps.main;
			main.duration = 1f;

			var at = new Vector3( 4, 5, 6 );
			// The clone sits at the given point; with a 1 s duration it is alive at 55 frames
			// (about 0.92 s) and gone by 65 (about 1.08 s).
			Particles.EmitParticles( prefab, at );
			GameObject clone = GameObject.Find( "sparks(Clone)" );
			Assert.True( clone.transform.position == at );
			Assert.NotNull( clone.GetComponentInChildren<ParticleSystem>() );
			PlayerLoop.RunFrames( 55 );
			Assert.True( clone );
			PlayerLoop.RunFrames( 10 );
			Assert.False( clone );

			// A prefab with no particle system is still cloned, logs an error naming the clone,
			// and the clone is gone after one frame; the null prefab call must not throw before
			// the asserts run.
			var empty = new GameObject( "empty" );
			Particles.EmitParticles( empty, at );
			Particles.EmitParticles( null, at );
			Assert.True( GameObject.Find( "empty(Clone)" ) );
			Assert.Contains( "unable to find particle system in empty(Clone)", LOG.GetLog() );
			PlayerLoop.RunFrame();
			Assert.False( GameObject.Find( "empty(Clone)" ) );
			Object.Destroy( prefab );
			Object.Destroy( empty );
		}

		[Fact]
		public void ParticlesUpdater_PlaysWithUnscaledTimeUntilLongestDuration()
		{
			var root = new GameObject( "effect" );
			ParticleSystem shortOne = null, longOne = null;
			foreach ( float d in new[] { 0.5f, 1f } )
			{
				var go = new GameObject( "ps" + d );
				// The longer system is nested under the shorter one, and still plays at its own pace.
				go.transform.SetParent( shortOne ? shortOne.transform : root.transform );
				var ps = go.AddComponent<ParticleSystem>();
				var main = ps.main;
				main.duration = d;
				main.loop = false;
				main.playOnAwake = d < 1f;
				if ( d < 1f ) shortOne = ps; else longOne = ps;
			}
			var updater = root.AddComponent<ParticlesUpdater>();
			float scale = Time.timeScale;
			try
			{
				// Time scale 0 stops scaled time, yet the long system reaches 0.5 s in 30 frames,
				// so it runs on unscaled time at 1/60 s per frame. After 70 frames it stops at its
				// 1 s duration rather than going on to about 1.17.
				Time.timeScale = 0f;
				PlayerLoop.RunFrames( 30 );
				Assert.Equal( 0.5f, longOne.time, 3 );
				PlayerLoop.RunFrames( 40 );
				Assert.Equal( 1f, longOne.time, 1 );
				float stopped = longOne.time;
				PlayerLoop.RunFrames( 5 );
				Assert.Equal( stopped, longOne.time );

				// Play restarts both systems from zero, so 12 frames give 0.2 s.
				updater.Play();
				Assert.True( shortOne.isPlaying && longOne.isPlaying );
				PlayerLoop.RunFrames( 12 );
				Assert.Equal( 0.2f, longOne.time, 3 );
			}
			finally
			{
				Time.timeScale = scale;
				Object.Destroy( root );
			}
		}

		[Fact]
		public void Bundle_VersionAsInt()
		{
			try
			{
				Application.version = "1.2.3";
				Assert.Equal( 1020300, Bundle.bundleVersionAsInt );
				Application.version = "2.10.0.7";
				Assert.Equal( 2100007, Bundle.bundleVersionAsInt );
				Application.version = "1.2.3.4.5";
				Assert.Equal( 0, Bundle.bundleVersionAsInt );
				Assert.Contains( "invalid bundle version", LOG.GetLog() );
			}
			finally
			{
				Application.version = null;
			}
		}

		[Fact]
		public void Locale_FromCultureWithEnglishFallback()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			try
			{
				// A regional culture gives the full tag and its two-letter language, and the
				// invariant culture falls back to en-US and en.
				CultureInfo.CurrentCulture = new CultureInfo( "de-AT" );
				Locale.Init();
				Assert.Equal( "de-AT", Locale.languageFull );
				Assert.Equal( "de", Locale.language );
				CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
				Locale.Init();
				Assert.Equal( "en-US", Locale.languageFull );
				Assert.Equal( "en", Locale.language );
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void Url_EscapesSpacesAsPercent20()
		{
			// Spaces become %20 rather than +, the characters + ? = & are percent-escaped, and é
			// is escaped as its two UTF-8 bytes.
			Assert.Equal( "dark%20woods%2Bco%3Fa%3D1%26b%3D%C3%A9", Url.EscapeURL( "dark woods+co?a=1&b=é" ) );
		}
	}
}
