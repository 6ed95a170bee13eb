/*
 * Drives the game's main menu end to end through its scene flow: MenuRun boots the app scene, runs
 * frames, and reaches the menu's private windows and slots by reflection to call the handlers its
 * buttons would. Saves and settings from one MenuRun.Start carry into the next only when clearData
 * is false, which is how tests continue, list and delete saves across restarts. Tests cover new
 * and continued single games, couch games, options persistence, loading-screen tips and hero
 * rendering. Work that needs a scene load is waited out with a fixed number of frames, mostly 40.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using rpg;
using rpg.game;
using rpg.gameitem;
using rpg.ui;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The menu as the program joins it: the first scene's App starts everything and loads the
	/// main menu; the tests call the handlers that the scene's buttons would.
	/// </summary>
	static class MenuRun
	{
		public static MainMenu Start( bool clearData = true )
		{
			if ( clearData )
				ClearData();
			// Root objects left by earlier runs are destroyed so FindObjectOfType finds only this
			// run's menu.
			foreach ( var go in UnityEngine.Object.FindObjectsOfType<GameObject>().Where( g => g.transform.parent == null ) )
				UnityEngine.Object.DestroyImmediate( go );
			// Scenes are registered by name with the component their root carries; the map scene
			// needs none.
			SceneManager.AddScene( "app", typeof( App ) );
			SceneManager.AddScene( App.MAIN_MENU_SCENE, typeof( MainMenu ) );
			SceneManager.AddScene( App.MAP_SCENE );
			SceneManager.LoadScene( "app" );
			// One frame lets App start and load the main menu before it is looked up.
			Frames( 1 );
			return UnityEngine.Object.FindObjectOfType<MainMenu>();
		}

		public static void ClearData()
		{
			// Removes the saves folder and the three JSON files the menu writes; File.Delete does
			// nothing for a file that doesn't exist.
			string dir = Application.persistentDataPath;
			if ( Directory.Exists( Path.Combine( dir, "saves" ) ) )
				Directory.Delete( Path.Combine( dir, "saves" ), true );
			foreach ( var f in new[] { "settings.json", "main_menu.json", "social_state.json" } )
				File.Delete( Path.Combine( dir, f ) );
		}

		public static void Frames( int n )
		{
			for ( int i = 0; i < n; i++ )
				PlayerLoop.RunFrame();
		}

		public static T FieldValue<T>( object o, string name )
		{
			// Reads a non-public instance field by name; a wrong name makes GetField return null
			// and this line throw.
			return (T)o.GetType().GetField( name, BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( o );
		}

		public static RectTransform Slots( MainMenu menu, string mode )
		{
			// The mode field, such as _Single or _Couch, holds an object whose public _GameSlots
			// field is the parent of the slot list.
			object m = FieldValue<object>( menu, mode );
			return (RectTransform)m.GetType().GetField( "_GameSlots" ).GetValue( m );
		}

		public static string[] SlotTexts( RectTransform slots )
		{
			// Slot labels in child order, read from each GameSlot's private _Text.
			return Enumerable.Range( 0, slots.childCount ).Select( i => FieldValue<Text>( slots.GetChild( i ).GetComponent<GameSlot>(), "_Text" ).text ).ToArray();
		}

		public static void Click( RectTransform slots, int index )
		{
			// Calls the slot's button handler directly instead of simulating a click.
			slots.GetChild( index ).GetComponent<GameSlot>().UI_OnButton();
		}

		/// <summary>A new single game from the menu, then the save's version and time rewritten.</summary>
		public static void MakeSave( MainMenu menu, string version, DateTime time )
		{
			var slots = Slots( menu, "_Single" );
			// The New game slot is picked by its label because its position depends on how many
			// saves exist.
			Click( slots, SlotTexts( slots ).ToList().IndexOf( "New game" ) );
			FieldValue<DifficultyWindow>( menu, "_DifficultyWindow" ).UI_Normal();
			FieldValue<CustomisationWindow>( menu, "_CustomisationWindow" ).UI_Done();
			string file = SavePath( App.game.saveIndex );
			string text = File.ReadAllText( file );
			// The save is on disk after UI_Done; the regexes replace its m_version string and
			// every Date(...) value with the given time in Unix milliseconds, and DateTimeOffset
			// reads a DateTime of unspecified kind as local time.
			text = System.Text.RegularExpressions.Regex.Replace( text, "\"m_version\":\"[^\"]*\"", "\"m_version\":\"" + version + "\"" );
			text = System.Text.RegularExpressions.Regex.Replace( text, @"Date\(\d+\)", "Date(" + new DateTimeOffset( time ).ToUnixTimeMilliseconds() + ")" );
			File.WriteAllText( file, text );
			// Forty frames let the map scene finish loading before the next Start.
			Frames( 40 );
		}

		public static string SavePath( int index )
		{
			return Path.Combine( Application.persistentDataPath, "saves", "save_" + index + ".json" );
		}
	}

	[Collection( "Unity" )]
	public class MenuTests
	{
		[Fact]
		public void StartShowsVersionSingleModeAndNewGame()
		{
			var menu = MenuRun.Start();
			// The version label is the application version with a leading v and a trailing s.
			Assert.Equal( "v" + Application.version + "s", MenuRun.FieldValue<Text>( menu, "_GameVersion" ).text );
			Assert.Equal( GameMode.Single, MenuRun.FieldValue<GameMode>( menu, "m_gameMode" ) );
			// With no saves the single list holds only New game.
			Assert.Equal( new[] { "New game" }, MenuRun.SlotTexts( MenuRun.Slots( menu, "_Single" ) ) );
		}

		[Fact]
		public void NewSingleGameGoesThroughDifficultyAndCustomisationToTheMap()
		{
			var menu = MenuRun.Start();
			// Slot 0 is New game; choosing difficulty comes first, then customisation.
			MenuRun.Click( MenuRun.Slots( menu, "_Single" ), 0 );
			var difficulty = MenuRun.FieldValue<DifficultyWindow>( menu, "_DifficultyWindow" );
			Assert.True( difficulty.open );
			difficulty.UI_Hard();
			var customisation = MenuRun.FieldValue<CustomisationWindow>( menu, "_CustomisationWindow" );
			Assert.True( customisation.open );
			// UI_Next steps the hair choice from 0 to 1, which the hero's customisation shows
			// afterwards.
			customisation.UI_Next( "hair" );
			customisation.UI_Done();
			MenuRun.Frames( 40 );

			Assert.Equal( App.MAP_SCENE, SceneManager.GetActiveScene().name );
			Assert.Equal( GameMode.Single, App.game.gameMode );
			Assert.Equal( GameDifficulty.Hard, App.game.difficulty );
			Assert.Single( App.game.heroes );
			Assert.Equal( 1, App.game.firstHero.customisation.hair );
			// Loading the hero from the save index gives the same instance ID, so the new game was
			// written to its save.
			Assert.Equal( App.game.firstHero.instanceID, App.LoadHeroFromSave( App.game.saveIndex ).instanceID );
		}

		[Fact]
		public void SavedHeroKeepsItsEquipmentSkillsQuickPanelAndBackpacks()
		{
			MenuRun.Start();
			// The game is started directly, with save index -1 and hair 2, without going through
			// the menu windows.
			App.StartSingle( -1, GameDifficulty.Normal, new Hero.Customisation { hair = 2 } );
			Hero hero = App.game.firstHero;
			hero.level = 6;
			hero.weapon = new Weapon { itemID = "sword", instanceID = "w1" };
			hero.weapon.weaponParams.damage = 12;
			hero.hat = new Hat { itemID = "cap", instanceID = "h1", armor = 3 };
			hero.shield = new Shield { itemID = "buckler", instanceID = "s1", block = 4 };
			hero.skills.Add( new HeroSkill( (Hero.SkillType)1, 2, 5 ) { skillLevel = 1 } );
			hero.quickSkills.Add( (Hero.SkillType)1 );
			// Quick panel slot 2 refers to the potion by its instance ID p1, and the backpack
			// holds three of it.
			hero.quickPanel.SetItem( 2, "p1" );
			hero.backpack.Put( new Item { itemID = "potion", instanceID = "p1", itemType = Item.ItemType.Heal, itemValue = 25 }, 3 );
			hero.campChest.Put( new Weapon { itemID = "axe", instanceID = "w2" }, 1 );
			App.SaveGame();

			Hero back = App.LoadHeroFromSave( App.game.saveIndex );
			Assert.Equal( ( 6, 2, 12, 3, 4 ), ( back.level, back.customisation.hair, back.weapon.weaponParams.damage, back.hat.armor, back.shield.block ) );
			var skill = back.GetSkill( (Hero.SkillType)1 );
			Assert.Equal( ( 1, 5 ), ( skill.skillLevel, skill.GetNextLevelParams().hero_level ) );
			// The quick skill is at index 0 as the only one added.
			Assert.Equal( ( 0, "p1" ), ( back.GetQuickSkillIndex( (Hero.SkillType)1 ), back.quickPanel.GetItem( 2 ) ) );
			var potion = back.backpack.Find( "p1" );
			Assert.Equal( ( Item.ItemType.Heal, 25, 3 ), ( Assert.IsType<Item>( potion.gameItem ).itemType, ( (Item)potion.gameItem ).itemValue, potion.amount ) );
			Assert.IsType<Weapon>( back.campChest.Find( "w2" ).gameItem );
		}

		[Fact]
		public void SavesAreListedNewestFirstAndContinueWithTheSavedHero()
		{
			var menu = MenuRun.Start();
			// Two saves with an older and a newer timestamp; Start(false) keeps the first save
			// while the second is made.
			MenuRun.MakeSave( menu, Application.version, new DateTime( 2020, 1, 1 ) );
			string older = App.game.firstHero.instanceID;
			MenuRun.MakeSave( MenuRun.Start( false ), Application.version, new DateTime( 2021, 1, 1 ) );

			menu = MenuRun.Start( false );
			var slots = MenuRun.Slots( menu, "_Single" );
			var texts = MenuRun.SlotTexts( slots );
			Assert.Equal( 4, texts.Length );
			// Four slots: the two saves newest first, save index 1 before 0, then New game and
			// Delete game.
			Assert.Equal( new[] { 1, 0 }, new[] { 0, 1 }.Select( i => slots.GetChild( i ).GetComponent<GameSlot>().saveIndex ) );
			Assert.Equal( new[] { "New game", "Delete game" }, texts.Skip( 2 ) );
			Assert.StartsWith( "Lv.1 [", texts[0] );

			// Slot 1 is therefore the older save, index 0, so continuing it restores that hero and
			// the Normal difficulty MakeSave chose.
			MenuRun.Click( slots, 1 );
			MenuRun.Frames( 40 );
			Assert.Equal( older, App.game.firstHero.instanceID );
			Assert.Equal( GameDifficulty.Normal, App.game.difficulty );
		}

		[Fact]
		public void SaveBeforeCustomisationVersionAsksForCustomisation()
		{
			var menu = MenuRun.Start();
			// The save is stamped with a version string older than the running one, so continuing
			// it opens the customisation window.
			MenuRun.MakeSave( menu, "0.9.90", new DateTime( 2019, 1, 1 ) );
			menu = MenuRun.Start( false );
			MenuRun.Click( MenuRun.Slots( menu, "_Single" ), 0 );
			var customisation = MenuRun.FieldValue<CustomisationWindow>( menu, "_CustomisationWindow" );
			Assert.True( customisation.open );
			customisation.UI_Next( "body" );
			customisation.UI_Done();
			MenuRun.Frames( 40 );
			Assert.Equal( 1, App.game.firstHero.customisation.body );

			// Once customised, the same save continues without the window.
			menu = MenuRun.Start( false );
			MenuRun.Click( MenuRun.Slots( menu, "_Single" ), 0 );
			Assert.False( MenuRun.FieldValue<CustomisationWindow>( menu, "_CustomisationWindow" ).open );
		}

		[Fact]
		public void DeletingSavesRemovesFilesAndSlotsAndFinallyTheDeleteSlot()
		{
			var menu = MenuRun.Start();
			MenuRun.MakeSave( menu, Application.version, new DateTime( 2020, 1, 1 ) );
			MenuRun.MakeSave( MenuRun.Start( false ), Application.version, new DateTime( 2021, 1, 1 ) );
			menu = MenuRun.Start( false );
			var slots = MenuRun.Slots( menu, "_Single" );
			// With two saves, Delete game is at index 3, after both saves and New game.
			MenuRun.Click( slots, 3 );
			var window = MenuRun.FieldValue<DeleteGameSaveWindow>( menu, "_DeleteGameSaveWindow" );
			Assert.True( window.open );

			window.UI_DeleteSave( 0 );
			Assert.False( App.HasSave( 0 ) );
			// Deleting save 0 removes its file and slot, leaving the other save, New game and
			// Delete game.
			Assert.Equal( new[] { "New game", "Delete game" }, MenuRun.SlotTexts( slots ).Skip( 1 ) );
			window.UI_DeleteSave( 1 );
			Assert.False( App.HasSave( 1 ) );
			// Deleting the last save removes the Delete game slot itself and closes the window.
			Assert.Equal( new[] { "New game" }, MenuRun.SlotTexts( slots ) );
			Assert.False( window.open );
		}

		[Fact]
		public void CouchGameGathersPlayersAndStartsWithTheirHeroes()
		{
			// A new couch game at Easy, then its save continued with new heroes: it keeps the save's difficulty.
			foreach ( bool continued in new[] { false, true } )
			{
				// In the continued pass slot 0 is the couch save from the first pass, so no
				// difficulty window is answered.
				var menu = MenuRun.Start( !continued );
				menu.UI_OnCouch();
				MenuRun.Click( MenuRun.Slots( menu, "_Couch" ), 0 );
				if ( !continued )
					MenuRun.FieldValue<DifficultyWindow>( menu, "_DifficultyWindow" ).UI_Easy();
				var couch = MenuRun.FieldValue<StartCouchWindow>( menu, "_StartCouchWindow" );
				Assert.True( couch.open );
				for ( int p = 0; p < 2; p++ )
				{
					// Each player joins by index, selects hero -1 and confirms its customisation;
					// two frames pass before the next player.
					couch.UI_Join( p );
					MenuRun.FieldValue<SelectHeroWindow>( menu, "_SelectHeroWindow" ).UI_SelectHero( -1 );
					MenuRun.FieldValue<CustomisationWindow>( menu, "_CustomisationWindow" ).UI_Done();
					MenuRun.Frames( 2 );
				}
				couch.UI_Start();
				MenuRun.Frames( 40 );
				Assert.Equal( GameMode.Couch, App.game.gameMode );
				Assert.Equal( ( GameDifficulty.Easy, 0 ), ( App.game.difficulty, App.game.saveIndex ) );
				Assert.Equal( 2, App.game.localHeroes.Count );
				// Player 1 is bound to the second keyboard input.
				Assert.Same( GameInput.keyboardInputs[1], GameInput.GetPlayerInput( 1 ) );
			}
			// After both passes the save file still holds the first pass's difficulty, and the log
			// holds the couch start stat line with two players.
			Assert.Contains( "\"difficulty\":1", File.ReadAllText( MenuRun.SavePath( 0 ) ) );
			Assert.Contains( "stat: QH_start_couch {players=2}", pellavel.LOG.GetLog() );
		}

		[Fact]
		public void OptionsAreSavedOnCloseAndRestoredAtTheNextStart()
		{
			var menu = MenuRun.Start();
			menu.UI_OpenOptions();
			var options = MenuRun.FieldValue<OptionsWindow>( menu, "m_options" );
			MenuRun.FieldValue<Slider>( options, "_SoundVolume" ).value = 0.5f;
			MenuRun.FieldValue<Toggle>( options, "_AutoAttack" ).isOn = false;
			MenuRun.FieldValue<Toggle>( options, "_Bloom" ).isOn = false;
			var name = MenuRun.FieldValue<InputField>( options, "_PlayerName" );
			name.text = "Ann";
			// Setting text doesn't raise onEndEdit, so it is invoked to make the options take the
			// name.
			name.onEndEdit.Invoke( "Ann" );
			var slots = MenuRun.FieldValue<RectTransform>( options, "_ControlsParent" );
			var up = slots.GetChild( 0 ).GetComponent<ControlSlot>();
			// Control slot 0 is Up; it listens on key index 2 and takes K on the next frame, and
			// the slot keeps its place in the list.
			up.UI_Listen( 2 );
			Input.HoldKey( KeyCode.K );
			MenuRun.Frames( 1 );
			Assert.Same( up.transform, slots.GetChild( 0 ) );
			// Closing the window saves the options, which the next Start with kept data restores.
			options.CloseWindow();

			menu = MenuRun.Start( false );
			// The volume is compared to three decimal places.
			Assert.Equal( 0.5f, Sound.soundVolume, 3 );
			Assert.False( App.settings.game.autoAttack );
			Assert.False( App.settings.graphics.bloom );
			Assert.Equal( "Ann", App.server.playerName );
			Assert.Equal( KeyCode.K, GameInput.GetKeys( ControlType.Up )[2] );
			options = MenuRun.FieldValue<OptionsWindow>( menu, "m_options" );
			options.UI_SetControlsToDefault();
			// Resetting to defaults leaves index 2 of Up unbound.
			Assert.Equal( KeyCode.None, GameInput.GetKeys( ControlType.Up )[2] );
			options.UI_SetLanguage( "de" );
			Assert.Equal( "de", App.settings.language );
			// Changing the language stores it in settings and replaces the menu with a new
			// MainMenu instance.
			Assert.NotSame( menu, UnityEngine.Object.FindObjectOfType<MainMenu>() );
		}

		[Fact]
		public void OptionsTabsWrapAndUnconfirmedResolutionRevertsAfterTenSeconds()
		{
			var menu = MenuRun.Start();
			menu.UI_OpenOptions();
			var options = MenuRun.FieldValue<OptionsWindow>( menu, "m_options" );
			MenuRun.Frames( 1 );
			// Q steps the tabs back, wrapping to the last tab, Language; E then steps forward and
			// wraps to Controls.
			Input.HoldKey( KeyCode.Q );
			MenuRun.Frames( 2 );
			Assert.Equal( new[] { false, false, false, false, true }, new[] { "_ToggleControls", "_ToggleGraphics", "_ToggleAudio", "_ToggleGame", "_ToggleLanguage" }.Select( t => MenuRun.FieldValue<Toggle>( options, t ).isOn ) );
			Input.HoldKey( KeyCode.E );
			MenuRun.Frames( 2 );
			Assert.True( MenuRun.FieldValue<Toggle>( options, "_ToggleControls" ).isOn );

			int before = App.settings.graphics.resolutionIndex;
			var resolution = MenuRun.FieldValue<ListControl>( options, "_Resolution" );
			// Any index other than the current one is chosen so that the change is real.
			resolution.selectedIndex = before == 0 ? 1 : 0;
			options.UI_ApplyGraphicsChanges();
			Assert.Equal( resolution.selectedIndex, App.settings.graphics.resolutionIndex );
			// At 60 frames a second, the unconfirmed resolution still holds after nine seconds;
			// after eleven it has reverted in both settings and list, and the confirm window has
			// closed.
			MenuRun.Frames( 9 * 60 );
			Assert.NotEqual( before, App.settings.graphics.resolutionIndex );
			MenuRun.Frames( 2 * 60 );
			Assert.Equal( before, App.settings.graphics.resolutionIndex );
			Assert.Equal( before, resolution.selectedIndex );
			Assert.False( MenuRun.FieldValue<YesNoWindow>( options, "_ConfirmGraphicsChangesWindow" ).open );
		}

		[Fact]
		public void ExitSavesSettingsAndQuits()
		{
			var menu = MenuRun.Start();
			string file = Path.Combine( Application.persistentDataPath, "settings.json" );
			// Data was cleared, so settings.json can only come from UI_Exit.
			Assert.False( File.Exists( file ) );
			try
			{
				menu.UI_Exit();
				Assert.True( File.Exists( file ) );
				Assert.True( PlayerLoop.quitRequested );
			}
			finally
			{
				// quitRequested is reset so the request doesn't carry into later tests in the same
				// process.
				PlayerLoop.quitRequested = false;
			}
		}

		[Fact]
		public void LoadingScreenShowsTipsInTurnAndWraps()
		{
			var menu = MenuRun.Start();
			// Counts the consecutive tip_N texts from tip_1, at most 99.
			int count = Enumerable.Range( 1, 99 ).TakeWhile( i => Localization.GetUIText( "tip_" + i, out _ ) ).Count();
			App.StartSingle( -1, GameDifficulty.Normal, null );
			// With the last tip number set to count-1, this loading screen shows the final tip and
			// the next one wraps to tip_1.
			App.game.lastTipNumber = count - 1;
			MenuRun.Frames( 1 );
			Assert.Equal( Localization.GetUIText( "tip_" + count ), MenuRun.FieldValue<Text>( UnityEngine.Object.FindObjectOfType<Tip>(), "_Text" ).text );
			MenuRun.Frames( 40 );
			App.LoadNonGameScene( App.MAP_SCENE );
			MenuRun.Frames( 1 );
			Assert.Equal( Localization.GetUIText( "tip_1" ), MenuRun.FieldValue<Text>( UnityEngine.Object.FindObjectOfType<Tip>(), "_Text" ).text );
			MenuRun.Frames( 40 );
		}

		[Fact]
		public void HeroRenderGivesATextureOfTheAskedSize()
		{
			MenuRun.Start();
			var render = ObjectCreator.CreateHeroRender();
			// Render before Init returns null.
			Assert.Null( render.Render( new Hero.Customisation() ) );
			render.Init( 64 );
			var texture = render.Render( new Hero.Customisation { hair = 2, body = 1 } );
			Assert.Equal( 64, texture.width );
			Assert.Equal( 64, texture.height );
			// Sprite names count from 1: hair 2 gives hair3, body 1 gives body2, and the default 0
			// gives glasses1 and face1.
			Assert.Equal( new[] { "HeroCustom_hair3", "HeroCustom_glasses1", "HeroCustom_face1", "HeroCustom_body2" },
				new[] { "_Hair", "_Glasses", "_Mask", "_Body" }.Select( n => MenuRun.FieldValue<Image>( render, n ).sprite.name ) );
		}
	}
}
