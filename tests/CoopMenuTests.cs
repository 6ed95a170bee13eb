/*
 * Drives the main menu end to end through the frame loop: creating and joining co-op games, news
 * and changelog, the story trophy, the survival event, user reports, intro controls and the
 * console user screen. Each test instance owns a temporary folder that serves as the data path,
 * with an environment variable pointing the lobby into it. Start registers the scenes and boots a
 * fresh App, and tests call it again to simulate a restart that rereads what was saved. Private UI
 * fields are reached by name through FieldValue, so renaming them breaks these tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using ExitGames.Client.Photon;
using pellavel.crypto;
using pellavel.social;
using rpg;
using rpg.game;
using rpg.gameitem;
using rpg.ui;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Lobby = PhotonStandInLobby;
using Object = UnityEngine.Object;

namespace Tests.CoopMenu
{
	/// <summary>
	/// Tests in one xUnit collection never run in parallel, which these need because they share the
	/// global App, scenes and player loop with the other Unity tests.
	/// </summary>
	[Collection( "Unity" )]
	public class CoopMenuTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own empty folder with
		/// no saves, settings or room files.
		/// </summary>
		readonly string m_dir = Path.Combine( Path.GetTempPath(), "coop-menu-tests-" + Guid.NewGuid() );

		public CoopMenuTests()
		{
			Directory.CreateDirectory( m_dir );
			// Set before any Start runs, so whatever reads this variable while the App boots sees
			// this test's folder.
			Environment.SetEnvironmentVariable( "PHOTON_STANDIN_DIR", Path.Combine( m_dir, "lobby" ) );
		}

		public void Dispose()
		{
			// Cleared first so a console platform set by one test does not reach the next test's
			// boot.
			Environment.SetEnvironmentVariable( "UNITY_PLATFORM", null );
			PlayerLoop.RunFrames( 40 );
			// The App and server are destroyed only after the 40 frames above have let pending
			// work run, and the folder is deleted last, once nothing is left to write into it.
			StopApp();
			PlayerLoop.RunFrames( 2 );
			Directory.Delete( m_dir, true );
		}

		// The program's start on a fresh App (its Awake reads the data folder), as the Player's first scene does.
		MainMenu Start()
		{
			// Lets an earlier App's pending frames run out before the data path is set and the App
			// rebuilt on a restart.
			PlayerLoop.RunFrames( 40 );
			// Must be set before the app scene loads, since the App reads this folder while it
			// starts.
			Application.persistentDataPath = m_dir;
			// Maps each scene name to the component type its scene carries, so the boot and later
			// scene changes can reach the menu, map, survival level, final and console-user
			// scenes.
			SceneManager.AddScene( "app", typeof( App ) );
			SceneManager.AddScene( App.MAIN_MENU_SCENE, typeof( MainMenu ) );
			SceneManager.AddScene( App.MAP_SCENE, typeof( HUDMap ) );
			SceneManager.AddScene( "level_survival", typeof( HUDMap ) );
			SceneManager.AddScene( App.FINAL_SCENE, typeof( Final ) );
			SceneManager.AddScene( App.CHOOSE_USER_SCENE, typeof( XboxChooseUserScreen ) );
			// Removes the App and server of an earlier Start, so the load below boots a fresh App
			// that rereads the files in the folder.
			StopApp();
			SceneManager.LoadScene( "app" );
			PlayerLoop.RunFrames( 3 );
			App.server.SetPlayerName( App.settings.playerName );
			// Gives null when the boot ends on another scene, which the console-user test relies
			// on.
			return Object.FindObjectOfType<MainMenu>();
		}

		static void StopApp()
		{
			foreach( var a in Object.FindObjectsOfType<App>() ) Object.DestroyImmediate( a.gameObject );
			foreach( var s in Object.FindObjectsOfType<PUNServer>() ) Object.DestroyImmediate( s.gameObject );
			PhotonNetwork.Disconnect();
		}

		static string[] Rooms()
		{
			// Searches subfolders as well, since rooms are saved under a region name such as lan;
			// gives an empty array while the folder does not exist yet.
			return Directory.Exists( Lobby.directory ) ? Directory.GetFiles( Lobby.directory, "*.json", SearchOption.AllDirectories ) : new string[0];
		}

		static T FieldValue<T>( object o, string name )
		{
			// An unknown name makes GetField return null and the call throw, a wrong T makes the
			// cast throw, and private fields declared on a base class are not found by this
			// lookup.
			return (T)o.GetType().GetField( name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance ).GetValue( o );
		}

		/// <summary>
		/// First throws when no Text child has that object name.
		/// </summary>
		static string Text( Component c, string child ) { return c.GetComponentsInChildren<Text>().First( t => t.name == child ).text; }

		// Closing the options saves the menu's data.
		static void SaveSettings( MainMenu menu )
		{
			menu.UI_OpenOptions();
			FieldValue<OptionsWindow>( menu, "m_options" ).CloseWindow();
		}

		static void NewHero( MainMenu menu, SelectHeroWindow select )
		{
			// Selects hero index -1, then confirms the customisation window with its default
			// choices.
			select.UI_SelectHero( -1 );
			FieldValue<CustomisationWindow>( menu, "_CustomisationWindow" ).UI_Done();
		}

		// The player-name prompt comes first when no name is set; its name goes to the settings and the server.
		static void EnterName( MainMenu menu, string name )
		{
			var prompt = FieldValue<EnterTextWindow>( menu, "_EnterPlayerNameWindow" );
			// Fails the test unless the flow stopped for the name prompt before going on.
			Assert.True( prompt.open );
			FieldValue<InputField>( prompt, "_InputField" ).text = name;
			prompt.UI_Submit();
			// Three frames let the submitted name reach the settings and the server before the two
			// checks.
			PlayerLoop.RunFrames( 3 );
			Assert.Equal( name, App.settings.playerName );
			Assert.Equal( name, App.server.playerName );
		}

		[Fact]
		public void Coop_CreateListsRoomAndStartsAsMaster()
		{
			// A first boot creates a single-player save at Easy with a level 4 hero, which the
			// co-op game below is created from.
			Start();
			App.StartSingle( -1, GameDifficulty.Easy, null );
			App.game.firstHero.level = 4;
			App.SaveGame();
			// Restarts so the menu reads that save.
			var menu = Start();
			menu.UI_OnCoop();
			PlayerLoop.RunFrames( 5 );
			Assert.True( App.server.connected && App.server.onlineMode );
			// Expected order: Auto first, then one entry per available region, each beginning with
			// the region's name followed by a space and a bracket.
			var regions = FieldValue<Dropdown>( menu, "_DropdownCoopRegions" ).options.Select( o => o.text ).ToArray();
			Assert.Equal( "Auto", regions[0] );
			Assert.Equal( App.server.GetAvailableRegions().Length + 1, regions.Length );
			Assert.StartsWith( PUNServer.GetRegionName( App.server.GetAvailableRegions()[0] ) + " [", regions[1] );

			menu.UI_CreateCoopGame();
			// Slot 0 is the save made above.
			FieldValue<SelectHeroWindow>( menu, "_CoopSelectSaveWindow" ).UI_SelectHero( 0 );
			var create = FieldValue<CreateCoopWindow>( menu, "_CreateCoopWindow" );
			Assert.True( create.open );
			FieldValue<InputField>( create, "_GameName" ).text = "Night raid";
			FieldValue<InputField>( create, "_Password" ).text = "secret";
			create.UI_Create();
			// No room exists yet: creating waits for the player-name prompt, which fresh settings
			// show because no name is set.
			Assert.Empty( Rooms() );
			EnterName( menu, "Alice" );

			Assert.True( App.isMaster && App.isCoop );
			Assert.Equal( GameDifficulty.Easy, App.game.difficulty );
			string file = Rooms().Single();
			// Rereads the room file on each call, so every later assert sees the properties most
			// recently published.
			Hashtable Props() => Lobby.GetProperties( JsonSerializer.Deserialize<Lobby.RoomFile>( File.ReadAllText( file ) ), true );
			Assert.Equal( "Night raid", Props()["gn"] );
			// The room holds MD5.Compute_Base64 of the password rather than its text; the join
			// test stores its room the same way.
			Assert.Equal( MD5.Compute_Base64( "secret" ), Props()["pw"] );

			// The map's party panel names the co-op hero.
			PlayerLoop.RunFrames( 3 );
			// Read as a plain Array so the test needs no access to the element type; entry 0
			// carries the name and level checked next.
			object party = FieldValue<Array>( Object.FindObjectOfType<HUDMap>(), "_CoopPlayers" ).GetValue( 0 );
			Assert.Equal( ( "Alice", "4" ), ( FieldValue<Text>( party, "_Name" ).text, FieldValue<Text>( party, "_HeroLevel" ).text ) );
			// The started game republishes the save's difficulty and hero level for the list.
			Assert.Equal( ( (byte)GameDifficulty.Easy, 4 ), ( Props()["gd"], Props()["hl"] ) );

			// The pause window's difficulty reaches the listed room at the next minute's republish.
			App.game.SetDifficulty( GameDifficulty.Hard );
			// At the 60 frames a second these tests run, 3700 frames are about 61.7 seconds, just
			// past the minute.
			PlayerLoop.RunFrames( 3700 );
			Assert.Equal( (byte)GameDifficulty.Hard, Props()["gd"] );
		}

		[Fact]
		public void Coop_JoinListedGameChecksPasswordAndStartsAsClient()
		{
			// A room written straight into the lobby as if another process hosted it: actor 1 is
			// master and the only player, the next actor id is 2, there are four seats, and five
			// properties are listed.
			var room = new Lobby.RoomFile { name = "other|1", maxPlayers = 4, master = 1, nextActor = 2, lobbyProperties = new[] { "gn", "pw", "hl", "gv", "gd" } };
			// gv is the running version, and gd is stored as a byte, the same form the create test
			// reads back.
			Lobby.SetProperties( room, new Hashtable { { "gn", "Cave" }, { "pw", MD5.Compute_Base64( "secret" ) }, { "hl", 7 },
				{ "gv", App.gameVersion.ToString() }, { "gd", (byte)GameDifficulty.Hard } } );
			room.players.Add( new Lobby.PlayerEntry { id = 1, name = "Bob", pid = Environment.ProcessId } );
			// Saved under lan, which is why the menu switches to mode 1 and the test checks
			// lanMode before looking for the slot.
			Lobby.Save( "lan", room );

			var menu = Start();
			menu.UI_OnCoop();
			PlayerLoop.RunFrames( 5 );
			menu.UI_OnCoopMode( 1 );
			PlayerLoop.RunFrames( 5 );
			Assert.True( App.server.lanMode );
			// The co-op panel is read as object because only its _GameSlots field is needed; child
			// 0 is the only listed room.
			var slot = FieldValue<RectTransform>( FieldValue<object>( menu, "_Coop" ), "_GameSlots" ).GetChild( 0 ).GetComponent<NetGameSlot>();
			Assert.Equal( "Cave", Text( slot, "_Name" ) );
			// One player of four seats; Hard and Lv.7 come from the gd and hl properties set
			// above.
			Assert.Equal( "1/4", Text( slot, "_Players" ) );
			Assert.Equal( "Hard", Text( slot, "_Difficulty" ) );
			Assert.Equal( "Lv.7", Text( slot, "_HeroLevels" ) );
			// A password room shows the lock yet keeps the slot clickable.
			Assert.True( FieldValue<GameObject>( slot, "_Lock" ).activeSelf && slot.button.interactable );

			var password = FieldValue<EnterPasswordWindow>( menu, "_EnterPasswordWindow" );
			var error = FieldValue<MessageWindow>( menu, "_ErrorWindow" );
			// The wrong try leaves the invalid-password text in the error window, checked after
			// the loop; the right try goes on to hero selection.
			foreach( string pw in new[] { "wrong", "secret" } )
			{
				slot.UI_OnButton();
				Assert.True( password.open );
				FieldValue<InputField>( password, "_Password" ).text = pw;
				password.UI_Submit();
			}
			Assert.Equal( Localization.GetUIText( "invalid_password" ), error.text );
			var select = FieldValue<SelectHeroWindow>( menu, "_SelectHeroWindow" );
			Assert.True( select.open );
			NewHero( menu, select );
			EnterName( menu, "Carol" );

			Assert.True( App.isCoop && !App.isMaster );
			Assert.Equal( GameDifficulty.Hard, App.game.difficulty );
			// The lobby file now lists two players, the host and the one who joined.
			Assert.Equal( 2, Lobby.Load( "lan", "other|1" ).players.Count );
			// The join is logged as a stat line carrying the new player count.
			Assert.Contains( "stat: QH_join_coop {players=2}", pellavel.LOG.GetLog() );
		}

		[Fact]
		public void News_ReadMarkingAndChangelogOncePerNewerVersion()
		{
			// News number 3 without auto-open; the changelog text describes a version newer than
			// the 1.0.6 written into the menu data below.
			File.WriteAllText( Path.Combine( m_dir, "server_config.json" ), "{\"news\":{\"newsNumber\":3,\"autoOpen\":false,\"text\":\"Event week\"}}" );
			File.WriteAllText( Path.Combine( m_dir, "changelog.txt" ), "v1.0.7: fixes" );
			var menu = Start();
			var news = FieldValue<NewsWindow>( menu, "_News" );
			var sign = FieldValue<GameObject>( menu, "_HasNewsSign" );
			var changelog = FieldValue<ChangelogWindow>( menu, "m_changeLog" );
			PlayerLoop.RunFrames( 2 );
			// A first start takes the running version as seen.
			Assert.True( sign.activeSelf && !news.open && !changelog.open );
			news.UI_Open();
			Assert.Equal( "Event week", Text( news, "_Text" ) );
			// Opening the news turns its sign off.
			Assert.False( sign.activeSelf );
			news.UI_Close();
			// Saving records news 3 as read, so the restart below shows no sign.
			SaveSettings( menu );

			menu = Start();
			Assert.False( FieldValue<GameObject>( menu, "_HasNewsSign" ).activeSelf );

			// Number 4 with auto-open, so the next start opens the news by itself.
			File.WriteAllText( Path.Combine( m_dir, "server_config.json" ), "{\"news\":{\"newsNumber\":4,\"autoOpen\":true,\"text\":\"Patch\"}}" );
			string menuData = Path.Combine( m_dir, "main_menu.json" );
			// Rewrites the saved version, matched as a quoted JSON string, to 1.0.6 so the next
			// start counts as the first on a newer version.
			File.WriteAllText( menuData, File.ReadAllText( menuData ).Replace( "\"" + App.gameVersion + "\"", "\"1.0.6\"" ) );
			menu = Start();
			news = FieldValue<NewsWindow>( menu, "_News" );
			changelog = FieldValue<ChangelogWindow>( menu, "m_changeLog" );
			Assert.True( news.open );
			PlayerLoop.RunFrames( 2 );
			// The changelog waits while the news is open and appears two frames after the news
			// closes.
			Assert.False( changelog.open );
			news.UI_Close();
			PlayerLoop.RunFrames( 2 );
			Assert.True( changelog.open );
			Assert.Equal( "v1.0.7: fixes", Text( changelog, "_Text" ) );
			changelog.CloseWindow();
			SaveSettings( menu );

			menu = Start();
			PlayerLoop.RunFrames( 2 );
			// A third start with nothing new opens neither window, so the changelog shows once per
			// newer version.
			Assert.False( FieldValue<ChangelogWindow>( menu, "m_changeLog" ).open || FieldValue<NewsWindow>( menu, "_News" ).open );
		}

		[Fact]
		public void StoryEnding_KeptForTheTrophyThatReplaysIt()
		{
			Start();
			// Hair 2 here becomes the sprite HeroCustom_hair3 in the replay below, so the sprite
			// number is one above the hair value.
			App.StartSingle( -1, GameDifficulty.Easy, new Hero.Customisation { hair = 2 } );
			PlayerLoop.RunFrames( 40 );
			// This quest variable is what the ending reads as the princess saved, checked through
			// princessSaved.
			App.game.gameVariables.SetGlobalQuestVariable( "princess_protected", true );
			App.LoadNonGameScene( App.FINAL_SCENE );
			PlayerLoop.RunFrames( 40 );
			var data = App.GetStoryCompleteData();
			Assert.True( data.princessSaved );
			Assert.Equal( 2, data.heroes.Single().customisation.hair );

			// Leaving the final scene for the menu shows the story trophy with its effect and
			// completes the achievement.
			Object.FindObjectOfType<Final>().UI_LoadMainMenu();
			var menu = Object.FindObjectOfType<MainMenu>();
			var trophy = FieldValue<MainMenu.Trophy>( menu, "_TrophyStory" );
			Assert.True( FieldValue<GameObject>( menu, "_TrophiesObject" ).activeSelf && trophy._Object.activeSelf && trophy._Effect.activeSelf );
			Assert.True( App.social.IsAchievementComplete( "questSavePrincessFinal" ) );

			// The replay opens the final scene with no game loaded, so it runs only on the kept
			// story data.
			menu.UI_StoryCompleteTrophy();
			PlayerLoop.RunFrames( 40 );
			var final = Object.FindObjectOfType<Final>();
			Assert.Null( App.game );
			Assert.True( FieldValue<GameObject>( final, "_Princess" ).activeSelf && !FieldValue<GameObject>( final, "_Ship" ).activeSelf );
			var avatars = FieldValue<rpg.gameobject.HeroAvatar[]>( final, "_HeroAvatars" );
			// One active avatar of four, matching the single hero in the kept data.
			Assert.Equal( new[] { true, false, false, false }, avatars.Select( a => a.gameObject.activeSelf ) );
			Assert.Equal( "HeroCustom_hair3", FieldValue<Image>( avatars[0], "_Hair" ).sprite.name );
			// The override is cleared once the replay has used it.
			Assert.Null( Final.overrideStoryData );
		}

		[Fact]
		public void Survival_OpensAtHeroLevelFiveAndStartsWithoutSave()
		{
			Start();
			// A level 4 hero is one short of the level five that opens the event, so the event
			// sign stays off.
			App.StartSingle( -1, GameDifficulty.Hard, new Hero.Customisation() );
			App.game.firstHero.level = 4;
			App.SaveGame();
			var menu = Start();
			Assert.False( FieldValue<GameObject>( menu, "_GameEventOn" ).activeSelf );

			// A second save, in slot 0, now reaches level 5, and the next start shows the event as
			// open.
			App.StartSingle( 0, GameDifficulty.None, null );
			App.game.firstHero.level = 5;
			App.SaveGame();
			// The leaderboard score is saved with the settings and shown on the menu after the
			// restart.
			App.social.social.SetLeaderboardScore( "Halloween", 1234 );
			App.SaveSettings();
			menu = Start();
			Assert.True( FieldValue<GameObject>( menu, "_GameEventOn" ).activeSelf && FieldValue<GameObject>( menu, "_GameEventOpenEffect" ).activeSelf );
			Assert.Equal( "1234", FieldValue<Text>( menu, "_GameEventScore" ).text );
			menu.UI_OpenLeaderboard( "Halloween" );
			// The menu's leaderboard button opens the Steam overlay on its Stats page.
			Assert.Equal( "Stats", Steamworks.SteamFriends.overlay );

			// Survival runs on a fresh hero: the game has save index -1, Normal difficulty and
			// level 1, and no save is written for slot 1.
			menu.UI_PlaySurvival( "level_survival" );
			FieldValue<CustomisationWindow>( menu, "_CustomisationWindow" ).UI_Done();
			PlayerLoop.RunFrames( 40 );
			Assert.Equal( "level_survival", SceneManager.GetActiveScene().name );
			Assert.Equal( -1, App.game.saveIndex );
			Assert.Equal( GameDifficulty.Normal, App.game.difficulty );
			Assert.Equal( 1, App.game.firstHero.level );
			Assert.False( App.HasSave( 1 ) );
			// The program's stats tracker (the log) got the event's start and the location entered.
			Assert.Contains( "stat: QH_start_event {eventName=level_survival}", pellavel.LOG.GetLog() );
			Assert.Contains( "stat: QH_location_enter {location=level_survival, heroLevel=1, gameMode=Single}", pellavel.LOG.GetLog() );
			// A quest-variable event sent during play is logged as a stat one frame later.
			QHEvents.SendM2M_SetQuestVariable( new QHEvents.SetQuestVariableParams { variable = "bridge", value = "down" } );
			PlayerLoop.RunFrames( 1 );
			Assert.Contains( "stat: QH_quest_variable {name=bridge, value=down}", pellavel.LOG.GetLog() );
		}

		[Fact]
		public void UserReport_EmptyFieldSendsNothingAndFirstTypeWins()
		{
			var menu = Start();
			menu.UI_ReportFrom2Z();
			PlayerLoop.RunFrames( 2 );
			var window = Object.FindObjectOfType<UserReportWindow>();
			FieldValue<InputField>( window, "_Subject" ).text = "Stuck";
			FieldValue<InputField>( window, "_Description" ).text = "The bridge does not open.";
			// Without an email the submit only marks the email field red, leaves the filled
			// subject white and writes nothing, so the reports folder is not even created.
			window.UI_Submit();
			PlayerLoop.RunFrames( 2 );
			Assert.Equal( Color.red, FieldValue<InputField>( window, "_Email" ).image.color );
			Assert.Equal( Color.white, FieldValue<InputField>( window, "_Subject" ).image.color );
			string reports = Path.Combine( m_dir, "UserReports" );
			Assert.False( Directory.Exists( reports ) );

			FieldValue<InputField>( window, "_Email" ).text = "player@example.com";
			// Performance is ticked before bug, and the report's Category ends up as bug.
			FieldValue<Toggle>( window, "_TypePerfomance" ).isOn = true;
			FieldValue<Toggle>( window, "_TypeBug" ).isOn = true;
			// The log becomes the report's only attachment, as asserted below.
			FieldValue<Toggle>( window, "_AttachLog" ).isOn = true;
			// A screenshot taken, then unticked, is not sent.
			FieldValue<Toggle>( window, "_AttachScreenshot" ).isOn = true;
			PlayerLoop.RunFrames( 1 );
			FieldValue<Toggle>( window, "_AttachScreenshot" ).isOn = false;
			window.UI_Submit();
			// Seventy frames cover the send, which the reporting client runs from its queued work,
			// and the window closing.
			PlayerLoop.RunFrames( 70 );
			Assert.False( Object.FindObjectOfType<UserReportWindow>() );
			var report = JsonDocument.Parse( File.ReadAllText( Directory.GetFiles( reports ).Single() ) ).RootElement;
			Assert.Equal( "Stuck", report.GetProperty( "Summary" ).GetString() );
			// Value of the named entry in the report's Fields array; First throws if the entry is
			// missing.
			string Field( string name ) => report.GetProperty( "Fields" ).EnumerateArray().First( f => f.GetProperty( "Name" ).GetString() == name ).GetProperty( "Value" ).GetString();
			Assert.Equal( "bug", Field( "Category" ) );
			Assert.Equal( "player@example.com", Field( "Email" ) );
			Assert.Single( report.GetProperty( "Attachments" ).EnumerateArray() );
			Assert.Empty( report.GetProperty( "Screenshots" ).EnumerateArray() );
		}

		[Fact]
		public void Intro_SkipControlsByPlatformAndFocusMovesToSkip()
		{
			SceneManager.AddScene( "intro", typeof( Intro ) );
			// Runs once with no platform variable, for the default controls, and once as XboxOne.
			foreach( string platform in new[] { null, "XboxOne" } )
			{
				Environment.SetEnvironmentVariable( "UNITY_PLATFORM", platform );
				SceneManager.LoadScene( "intro" );
				PlayerLoop.RunFrames( 1 );
				var intro = Object.FindObjectOfType<Intro>();
				// Each platform has its own group of controls; the other group's skip button stays
				// hidden.
				object shown = FieldValue<object>( intro, platform == null ? "_Default" : "_Xbox" );
				object hidden = FieldValue<object>( intro, platform == null ? "_Xbox" : "_Default" );
				Assert.True( FieldValue<Text>( shown, "_StartText" ).gameObject.activeSelf );
				Assert.False( FieldValue<Button>( hidden, "_SkipButton" ).gameObject.activeSelf );

				var showSkip = FieldValue<Button>( shown, "_ShowSkipButton" );
				var skip = FieldValue<Button>( shown, "_SkipButton" );
				// Hiding skip moves the selection to show-skip after one frame, and swapping them
				// back moves it to skip, so focus follows whichever button is active.
				skip.gameObject.SetActive( false );
				PlayerLoop.RunFrames( 1 );
				Assert.Equal( showSkip.gameObject, UI.selectedOrDelayedGameObject );
				showSkip.gameObject.SetActive( false );
				skip.gameObject.SetActive( true );
				PlayerLoop.RunFrames( 1 );
				Assert.Equal( skip.gameObject, UI.selectedOrDelayedGameObject );
			}
		}

		[Fact]
		public void ConsoleUser_ShowsTagPickerAndEveryStatusReturnsToScreen()
		{
			Environment.SetEnvironmentVariable( "UNITY_PLATFORM", "XboxOne" );
			// On the console platform the boot ends on the user-choice screen instead of the menu,
			// so Start finds no MainMenu.
			Assert.Null( Start() );
			var screen = Object.FindObjectOfType<XboxChooseUserScreen>();
			Assert.Equal( App.xboxUser.gameTag, FieldValue<Text>( screen, "_CurrentUserName" ).text );
			// The private state is read and set through this one FieldInfo in the steps below.
			FieldInfo state = typeof( XboxChooseUserScreen ).GetField( "m_state", BindingFlags.NonPublic | BindingFlags.Instance );

			screen.ShowUserPicker();
			PlayerLoop.RunFrames( 2 );
			Assert.Equal( "Default", state.GetValue( screen ).ToString() );
			Assert.Empty( Object.FindObjectsOfType<Tip>() );

			// The delegate behind OnUserSignedIn is taken from its field so every status can be
			// raised by hand.
			var signedIn = (MulticastDelegate)typeof( XBoxUser ).GetField( "OnUserSignedIn", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( App.xboxUser );
			foreach( XboxSignInStatus status in Enum.GetValues( typeof( XboxSignInStatus ) ) )
			{
				// Each status is raised from PickUser with a loading screen up, and every one must
				// bring the screen back to Default with no tip left.
				state.SetValue( screen, Enum.Parse( state.FieldType, "PickUser" ) );
				App.CreateLoading();
				signedIn.DynamicInvoke( App.xboxUser, status );
				PlayerLoop.RunFrames( 1 );
				Assert.Equal( "Default", state.GetValue( screen ).ToString() );
				Assert.Empty( Object.FindObjectsOfType<Tip>() );
			}

			// The silent and the interactive sign-in report to the screen too.
			foreach( Action signIn in new Action[] { App.xboxUser.SignInSilent, App.xboxUser.SignIn } )
			{
				state.SetValue( screen, Enum.Parse( state.FieldType, "PickUser" ) );
				signIn();
				Assert.Equal( "Default", state.GetValue( screen ).ToString() );
			}

			// Holding Return for three frames moves on to the main menu.
			Input.HoldKey( KeyCode.Return );
			PlayerLoop.RunFrames( 3 );
			Assert.NotNull( Object.FindObjectOfType<MainMenu>() );
		}
	}
}
