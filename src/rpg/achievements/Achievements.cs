/*
 * Reads the social configuration from the "social" text asset in Resources, turns each achievement
 * entry into an achievement parameter object and each leaderboard entry into leaderboard
 * parameters, and passes both to Social before requesting authentication. Init must run before the
 * other calls, because CompleteAchievement only looks in the array Init fills. After that, Update
 * forwards the per-frame tick, and completion, progress and leaderboard calls go to the same
 * Social instance.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using UnityEngine;
using pellavel;
using pellavel.social;
using Social = pellavel.social.Social;

namespace rpg.achievements
{
	/// <summary>
	/// The game's face over pellavel's Social: the achievements and leaderboards that
	/// Resources/social.json configures.
	/// </summary>
	public class Achievements
	{
		/// <summary>
		/// Any array missing from the JSON stays null here, and Init then uses an empty array in
		/// its place.
		/// </summary>
		[DataContract]
		class Config
		{
			[DataMember] public AchievementEntry[] achievements;
			[DataMember] public LeaderboardEntry[] leaderboards;
		}

		[DataContract]
		class AchievementEntry
		{
			[DataMember] public string id;
			[DataMember] public double value;
			[DataMember] public string statType;
			[DataMember] public string statID;
		}

		[DataContract]
		class LeaderboardEntry : ILeaderboardParams
		{
			[DataMember] public string id { get; set; }
			[DataMember] public string title { get; set; }
			[DataMember] public string description { get; set; }
		}

		private readonly Social m_social = new Social();
		/// <summary>
		/// Starts empty, so CompleteAchievement finds nothing and does nothing until Init has run.
		/// </summary>
		private IAchievementParams[] m_achievements = new IAchievementParams[0];

		public Social social { get { return m_social; } }

		public void Init( object state )
		{
			var config = new Config();
			var asset = Resources.Load<TextAsset>( "social" );
			// Without the asset, config keeps its null arrays and Social is initialised with no
			// achievements and no leaderboards.
			if ( asset != null )
			{
				using ( var s = new MemoryStream( Encoding.UTF8.GetBytes( asset.text ) ) )
					config = (Config)new DataContractJsonSerializer( typeof( Config ) ).ReadObject( s );
			}
			m_achievements = ( config.achievements ?? new AchievementEntry[0] ).Select( e =>
			{
				var a = ScriptableObject.CreateInstance<pellavel.social.unity.Achievement>();
				a._AchievementID = e.id;
				a._AchievementValue = e.value;
				a._StatID = e.statID;
				// An unparsable name leaves the stat type at the enum's default value, because
				// Enum.TryParse writes the default on failure.
				if ( !string.IsNullOrEmpty( e.statType ) )
					System.Enum.TryParse( e.statType, out a._StatType );
				return (IAchievementParams)a;
			} ).ToArray();
			m_social.Init( m_achievements, config.leaderboards ?? new LeaderboardEntry[0], null, state );
			m_social.Authenticate( user => LOG.LogF( "social: authenticated {0}", user ) );
		}

		public void Update()
		{
			m_social.Update();
		}

		public object GetState()
		{
			return m_social.GetState();
		}

		public bool IsAchievementComplete( string id )
		{
			var a = m_social.GetAchivement( id );
			return a != null && a.achieved;
		}

		public void CompleteAchievement( string id )
		{
			var a = m_achievements.FirstOrDefault( p => p.id == id );
			// Ids not in the config are ignored, and an achievement is only given progress while
			// it is not yet achieved. The progress added is its configured value.
			if ( a != null && !IsAchievementComplete( id ) )
				m_social.AddAchievementProgress( id, (float)a.value );
		}

		public void ShowLeaderboardUI( string id )
		{
			// The UI call takes no id, so the check only keeps the UI from opening for an unknown
			// leaderboard.
			if ( GetLeaderboard( id ) != null )
				m_social.ShowLeaderboardUI();
		}

		public Social.Leaderboard GetLeaderboard( string id )
		{
			return m_social.GetLeaderboard( id );
		}
	}
}
