/*
 * Tests the social layer against Steam and Unity's Social. Start builds a pellavel.social.Social
 * with two achievements and one leaderboard, authenticates it and pumps frames. Each test then
 * adds progress or scores, pumps more frames through Frames, and checks the merged values, what
 * Steam holds and the saved state. The Unity collection keeps these tests from running in parallel
 * with others that share the same Unity state.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using pellavel.social;
using pellavel.unity;
using Steamworks;
using UnityEngine;
using Xunit;
using SocialAchievement = pellavel.social.unity.Achievement;
using UnitySocial = UnityEngine.Social;

namespace Tests.Social
{
	/// <summary>
	/// Board is a minimal leaderboard description whose title echoes its id.
	/// </summary>
	class Board : ILeaderboardParams
	{
		public Board( string id ) { this.id = id; }
		public string id { get; }
		public string title { get { return id; } }
		public string description { get { return ""; } }
	}

	[Collection( "Unity" )]
	public class SocialTests
	{
		/// <summary>
		/// Ach fills a fresh Achievement asset: value is the target that the percentage is measured
		/// against, and stat names the Steam stat that carries progress, or is null when there is
		/// none, as for the boss achievement.
		/// </summary>
		static IAchievementParams Ach( string id, double value, string stat = null )
		{
			var a = ScriptableObject.CreateInstance<SocialAchievement>();
			a._AchievementID = id;
			a._AchievementValue = value;
			a._StatID = stat;
			return a;
		}

		// The game's side: SteamManager on its object runs Steam's callbacks each frame; App's Update runs social.Update.
		static pellavel.social.Social Start( string idPrefix, object state = null )
		{
			// SteamManager is created once and reused, since every Start after the first finds
			// Steam already initialized.
			if ( !SteamManager.Initialized )
				new GameObject( "SteamManager" ).AddComponent<SteamManager>();
			var social = new pellavel.social.Social();
			// Each test passes its own prefix so its ids don't clash with what Steam keeps from
			// other tests; state, when given, is a GetState result to restore.
			social.Init( new[] { Ach( idPrefix + "kills", 120, idPrefix + "killsStat" ), Ach( idPrefix + "boss", 1 ) }, new ILeaderboardParams[] { new Board( idPrefix + "best" ) }, null, state );
			social.Authenticate( null );
			Frames( social );
			return social;
		}

		/// <summary>
		/// Each of the n frames runs Unity's player loop and then social.Update, in that order.
		/// </summary>
		static void Frames( pellavel.social.Social social, int n = 4 )
		{
			for ( int i = 0; i < n; ++i )
			{
				PlayerLoop.RunFrame();
				social.Update();
			}
		}

		[Fact]
		public void SteamProgressMergedAndSubmitted()
		{
			// Steam holds 30 for the stat before Start, so the achievement opens at 30 of 120,
			// which is 25 percent.
			SteamUserStats.SetStat( "s1_killsStat", 30 );
			var stored = new List<string>();
			Callback<UserAchievementStored_t>.Create( c => stored.Add( c.m_rgchAchievementName ) );
			var social = Start( "s1_" );

			var kills = social.GetAchivement( "s1_kills" );
			Assert.Equal( 25, kills.percentCompleted );
			Assert.Equal( 30, kills.currentValue );
			Assert.Equal( "s1_kills", kills.title );

			// Adding 60 gives 90 of 120, which is 75 percent, and the frames push 90 into the
			// Steam stat.
			social.AddAchievementProgress( "s1_kills", 60 );
			social.AddAchievementProgress( "s1_boss", 1 );
			Frames( social );
			Assert.Equal( 75, kills.percentCompleted );
			SteamUserStats.GetStat( "s1_killsStat", out int stat );
			Assert.Equal( 90, stat );
			SteamUserStats.GetAchievement( "s1_boss", out bool achieved );
			Assert.True( achieved );
			// Only the boss achievement reaches Steam's stored callback; kills, still below 100
			// percent, is not listed.
			Assert.Equal( new[] { "s1_boss" }, stored );
			Assert.True( social.GetAchivement( "s1_boss" ).achieved );

			// Each submission is answered once: an achievement's store does not answer the stat's again.
			var steam = new Social_Steam();
			steam.Init( new[] { Ach( "s5_kills", 10, "s5_killsStat" ), Ach( "s5_boss", 1 ) }, new ILeaderboardParams[0], null, null );
			var answers = new List<string>();
			// The provider is driven directly here, and Frame pumps Unity and the provider once.
			void Frame() { PlayerLoop.RunFrame(); steam.Update(); }
			Frame();
			// Each callback appends its label plus the error; the expected list has one entry per
			// submission, each with no error text.
			steam.SubmitAchievement( "s5_kills", 50, 5, e => answers.Add( "kills" + e ) );
			Frame();
			steam.SubmitAchievement( "s5_boss", 100, 1, e => answers.Add( "boss" + e ) );
			Frame();
			Frame();
			Assert.Equal( new[] { "kills", "boss" }, answers );
		}

		[Fact]
		public void ProgressCappedAt100AndIgnoredAtOrBelowZero()
		{
			var social = Start( "s2_" );
			// Zero and negative amounts leave both the percentage and the raw value at 0.
			social.AddAchievementProgress( "s2_kills", 0 );
			social.AddAchievementProgress( "s2_kills", -5 );
			var kills = social.GetAchivement( "s2_kills" );
			Assert.Equal( 0, kills.percentCompleted );
			Assert.Equal( 0, kills.currentValue );

			// 200 then 10 sum to a raw 210, while the percentage stops at 100 and the achievement
			// counts as achieved.
			social.AddAchievementProgress( "s2_kills", 200 );
			social.AddAchievementProgress( "s2_kills", 10 );
			Assert.Equal( 100, kills.percentCompleted );
			Assert.Equal( 210, kills.currentValue );
			Assert.True( kills.achieved );

			// No leaderboards given: Init still completes.
			var noBoards = new pellavel.social.Social();
			noBoards.Init( new[] { Ach( "s2_boss", 1 ) }, null, null, null );
			Assert.NotNull( noBoards.GetAchivement( "s2_boss" ) );
		}

		[Fact]
		public void LeaderboardKeepsBestAndStateComesBack()
		{
			var first = Start( "s3_" );
			// The later, lower score does not replace the best 120, and after the frames it is
			// marked uploaded.
			first.SetLeaderboardScore( "s3_best", 120 );
			first.SetLeaderboardScore( "s3_best", 100 );
			first.AddAchievementProgress( "s3_kills", 60 );
			Frames( first );
			Assert.Equal( 120, first.GetLeaderboard( "s3_best" ).value );
			Assert.True( first.GetLeaderboard( "s3_best" ).uploaded );

			// A better score saved before it reached Steam: the next start finds Steam's lower 120 and uploads it again.
			first.SetLeaderboardScore( "s3_best", 200 );
			// Saved as the game saves its data (a DataContract JSON file) and read back.
			object state = first.GetState();
			var json = new DataContractJsonSerializer( state.GetType() );
			var file = new MemoryStream();
			json.WriteObject( file, state );
			file.Position = 0;
			state = json.ReadObject( file );
			var second = Start( "s3_", state );
			// The restored 60 kills out of 120 give 50 percent.
			Assert.Equal( 50, second.GetAchivement( "s3_kills" ).percentCompleted );
			Assert.Equal( 200, second.GetLeaderboard( "s3_best" ).value );
			Frames( second );
			Assert.True( second.GetLeaderboard( "s3_best" ).uploaded );

			// Started with no saved state, the board still reads 200, so that value now comes from
			// Steam.
			var third = Start( "s3_" );
			Assert.Equal( 200, third.GetLeaderboard( "s3_best" ).value );
		}

		[Fact]
		public void AppSavesStateAtQuitAndHandsItBackAtNextStart()
		{
			MenuRun.Start();
			rpg.App.social.social.SetLeaderboardScore( "Halloween", 321 );
			Application.Quit();
			// quitRequested is reset after the quit so the second start does not see the earlier
			// one.
			PlayerLoop.quitRequested = false;
			MenuRun.Start( false );
			// The restarted app reads the 321 that was set before quitting.
			Assert.Equal( 321, rpg.App.social.GetLeaderboard( "Halloween" ).value );
		}

		[Fact]
		public void UnityProviderFiltersAchievementsAndLoadsScores()
		{
			// Progress goes straight to Unity's Social before the provider exists, including u_x,
			// which is not one of the provider's achievements.
			UnitySocial.localUser.Authenticate( null );
			UnitySocial.ReportProgress( "u_a", 50, null );
			UnitySocial.ReportProgress( "u_b", 100, null );
			UnitySocial.ReportProgress( "u_x", 10, null );

			var unity = new Social_Unity();
			unity.Init( new[] { Ach( "u_a", 10 ), Ach( "u_b", 1 ) }, new ILeaderboardParams[] { new Board( "u_best" ) }, null, null );
			IAchievement[] loaded = null;
			// Asking for u_a and u_x yields only u_a, since Init never named u_x; its 50 percent
			// of a target of 10 gives currentValue 5.
			unity.LoadAchievements( new[] { "u_a", "u_x" }, ( res, err ) => loaded = res );
			ILeaderboard board = null;
			string boardError = "none";
			unity.SubmitLeaderboard( "u_best", 300, null );
			unity.LoadLeaderboard( "u_best", ( lb, err ) => { board = lb; boardError = err; } );
			// ThreadHelper.Update runs before the asserts so that both load callbacks have
			// delivered their results.
			ThreadHelper.Update();

			var a = Assert.Single( loaded );
			Assert.Equal( "u_a", a.id );
			Assert.Equal( 5, a.currentValue );
			Assert.Equal( 300, board.value );
			Assert.Null( boardError );
			// The loaded score belongs to the provider's own profile.
			Assert.Equal( unity.profile.id, board.userID );
		}
	}
}
