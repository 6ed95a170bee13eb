/*
 * Drives the in-game windows under a stepped Unity player loop and reads their private fields
 * through reflection to check what they show. Each test either starts a whole single game through
 * StartGame to get the map HUD and its pause window, or sets App.game with NewGame and makes each
 * window from a Resources prefab with Make, then calls its handlers directly. App.game, input and
 * the static event hook are shared globals, so a test sets them before the window reads them.
 * DestroyAll clears every root object before StartGame and after each test, so no scene object
 * outlives its test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Coop;
using pellavel;
using rpg;
using rpg.game;
using rpg.gameitem;
using rpg.ui;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.InGame
{
	/// <summary>
	/// The in-game windows as their callers use them: a started game for the map HUD and the pause
	/// window; the item, drop, dialog and journal parts are made on their own and the tests call
	/// their handlers directly, as the inventory and dialogue screens would.
	/// </summary>
	[Collection( "Unity" )]
	public class InGameTests : IDisposable
	{
		/// <summary>No object of a test (the started App above all) lives on into the next.</summary>
		public void Dispose()
		{
			DestroyAll();
		}

		/// <summary>
		/// Only root objects are destroyed, and their children go with them. DestroyImmediate
		/// removes them at once, so the next test starts on an empty scene instead of waiting for
		/// the end of a frame.
		/// </summary>
		static void DestroyAll()
		{
			foreach ( var go in Object.FindObjectsOfType<GameObject>().Where( g => g.transform.parent == null ) )
				Object.DestroyImmediate( go );
		}

		/// <summary>
		/// Loads the prefab named after the component type, e.g. Make&lt;DropWindow&gt;() loads
		/// "InGameTests/DropWindow", and returns a copy, so tests change the copy and not the
		/// loaded asset.
		/// </summary>
		static T Make<T>() where T : Component
		{
			return Object.Instantiate( Resources.Load<T>( "InGameTests/" + typeof( T ).Name ) );
		}

		/// <summary>
		/// GetField on a derived type does not return private fields declared in a base class, so
		/// the loop walks up the base types until one declares the name. A name found nowhere
		/// throws MissingFieldException, so a renamed field fails the test instead of passing
		/// quietly.
		/// </summary>
		static T FieldValue<T>( object o, string name )
		{
			for ( Type t = o.GetType(); t != null; t = t.BaseType )
			{
				FieldInfo f = t.GetField( name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
				if ( f != null )
					return (T)f.GetValue( o );
			}
			throw new MissingFieldException( name );
		}

		/// <summary>
		/// Reads the field as a Component, so it fits fields typed as Text, Button and the like but
		/// not GameObject fields, which the tests read with FieldValue&lt;GameObject&gt; instead.
		/// activeSelf is the object's own flag and ignores its parents.
		/// </summary>
		static bool On( object o, string name )
		{
			return FieldValue<Component>( o, name ).gameObject.activeSelf;
		}

		static void Frames( int n )
		{
			PlayerLoop.RunFrames( n );
		}

		static Hero NewHero( string id, int level = 1 )
		{
			// The fractional health shows how the item window rounds it: 41.5 is displayed as
			// "42".
			var hero = new Hero { itemID = "hero", instanceID = id, level = level, maxHealth = 100, health = 41.5f };
			// The default weapon's instance ID derives from the hero's, e.g. "h1_fists", and it
			// starts out equipped.
			hero.defaultWeapon = new Weapon { itemID = "fists", instanceID = id + "_fists" };
			hero.weapon = hero.defaultWeapon;
			return hero;
		}

		static Game NewGame( params Hero[] local )
		{
			// App.game is a static global, so this has to run before any window that reads the
			// game is used. The location may be changed later by a test.
			var game = new Game { currentLocationID = "level_c1_village", difficulty = GameDifficulty.Normal };
			game.heroes.AddRange( local );
			game.localHeroes.AddRange( local );
			App.game = game;
			// Every local hero gets the same single-player input, one entry per hero.
			GameInput.ResetInput( local.Select( h => GameInput.singlePlayerInput ).ToArray() );
			return game;
		}

		static Item NewItem( Item.ItemType type, int value, string id = "potion" )
		{
			// A Guid in "N" form adds 32 hex digits without hyphens, so two items with the same
			// id, such as "potion", never share an instance ID.
			return new Item { itemID = id, instanceID = id + Guid.NewGuid().ToString( "N" ), itemType = type, itemValue = value };
		}

		static UIItem InSlot( GameItem gi, int amount, UISlot.SlotType type, Hero hero )
		{
			// The slot's type is set before the item is initialised with it, and the item is
			// placed in the slot last, so the slot type decides which buttons the item window
			// offers.
			UISlot slot = Make<UISlot>();
			slot.SetSlotType( type );
			UIItem item = Make<UIItem>();
			item.Init( slot, hero, gi, amount );
			slot.SetItem( item );
			return item;
		}

		/// <summary>
		/// Every name starts with "_" and ends with "Button"; Buttons strips both to get a label.
		/// </summary>
		static readonly string[] ITEM_BUTTONS = { "_EquipButton", "_UnequipButton", "_UseButton", "_ToChestButton", "_ToInventoryButton", "_DropButton" };

		static string Buttons( InventoryItemWindow w, UIItem item, Hero hero )
		{
			w.SetItem( item, hero );
			// Labels follow the order of ITEM_BUTTONS and only active buttons count. Substring(1,
			// Length - 7) removes one leading and six trailing characters: "_EquipButton", 12
			// long, gives Substring(1, 5) = "Equip". No active button gives "".
			return string.Join( " ", ITEM_BUTTONS.Where( b => On( w, b ) ).Select( b => b.Substring( 1, b.Length - 7 ) ) );
		}

		static void Press( KeyCode key )
		{
			Input.HoldKey( key );
			// The key is held first and three frames run afterwards, so the assertions see the
			// windows after those frames.
			Frames( 3 );
		}

		/// <summary>The program's start (the first scene's App), then a single game as the menu starts it.</summary>
		static HUDMap StartGame( GameDifficulty difficulty )
		{
			// Leftovers are cleared first because this builds scenes and the App from scratch.
			DestroyAll();
			// Each scene is registered with the component type its root carries; only "app" is
			// loaded by hand, then one frame lets the App start before the game is.
			SceneManager.AddScene( "app", typeof( App ) );
			SceneManager.AddScene( App.MAIN_MENU_SCENE, typeof( MainMenu ) );
			SceneManager.AddScene( App.MAP_SCENE, typeof( HUDMap ) );
			SceneManager.LoadScene( "app" );
			Frames( 1 );
			App.StartSingle( -1, difficulty, null );
			// Five frames let the single game load the map scene, whose HUDMap is then looked up.
			Frames( 5 );
			return Object.FindObjectOfType<HUDMap>();
		}

		/// <summary>
		/// A plain player with settable values lets the co-op HUD be fed players without any
		/// network.
		/// </summary>
		class RemotePlayer : IPlayer
		{
			public int playerID { get; set; }
			public int coopID { get; set; }
			public string name { get; set; }
			public Hero hero { get; set; }
			public int health { get; set; }
			public int maxHealth { get; set; }
		}

		[Fact]
		public void MapHudPausesOnCancelAndPauseShowsThePartyAndTheLostServer()
		{
			HUDMap hud = StartGame( GameDifficulty.Normal );
			var pause = FieldValue<PauseWindow>( hud, "_PauseWindow" );
			// Escape opens the pause window and pauses the HUD; a second Escape closes it, and P
			// toggles it the same way.
			Press( KeyCode.Escape );
			Assert.True( pause.open && hud.paused );
			Press( KeyCode.Escape );
			Assert.False( pause.open );
			Press( KeyCode.P );
			Assert.True( pause.open );
			Press( KeyCode.P );
			Assert.False( pause.open || hud.paused );
			// In a single game the co-op panel stays hidden.
			Assert.False( FieldValue<GameObject>( hud, "_CoopObject" ).activeSelf );

			App.game.gameMode = GameMode.Coop;
			Hero local = App.game.firstHero;
			local.maxHealth = 90;
			local.health = 50;
			Hero remote = NewHero( "remote", 7 );
			App.game.heroes.Add( remote );
			// Player with co-op ID 1 on a level-7 hero, 30 of 80 health.
			var player = new RemotePlayer { playerID = 2, coopID = 1, name = "Bob", hero = remote, health = 30, maxHealth = 80 };
			App.coop.AddPlayer( player );
			Frames( 1 );
			// The player is removed after the frame has drawn it; the checks below expect slot 1
			// still to show what that frame put there.
			App.coop.RemovePlayer( 2 );
			Array slots = FieldValue<Array>( hud, "_CoopPlayers" );
			object p0 = slots.GetValue( 0 ), p1 = slots.GetValue( 1 );
			// The local hero's slot takes health 50, level 1 and bar maximum 90 from the hero
			// itself.
			Assert.Equal( ( "50", "1", 90f ), ( FieldValue<Text>( p0, "_Health" ).text, FieldValue<Text>( p0, "_HeroLevel" ).text, FieldValue<Slider>( p0, "_HealthBar" ).maxValue ) );
			Assert.False( FieldValue<Text>( p0, "_Name" ).gameObject.activeSelf );
			Assert.Equal( ( "Bob", "30", "7", 80f, 30f ), ( FieldValue<Text>( p1, "_Name" ).text, FieldValue<Text>( p1, "_Health" ).text, FieldValue<Text>( p1, "_HeroLevel" ).text, FieldValue<Slider>( p1, "_HealthBar" ).maxValue, FieldValue<Slider>( p1, "_HealthBar" ).value ) );
			// The indicator sprite is picked by co-op ID: ID 1 takes sprite 1.
			Assert.Same( FieldValue<Sprite[]>( hud, "_CoopIndicators" )[1], FieldValue<Image>( p1, "_CoopIndicator" ).sprite );
			Assert.NotNull( FieldValue<Image>( p1, "_Icon" ).sprite );
			// Only the first two of the four slots are active, one per hero.
			Assert.Equal( new[] { true, true, false, false }, Enumerable.Range( 0, 4 ).Select( i => FieldValue<GameObject>( slots.GetValue( i ), "_Object" ).activeSelf ) );
			// The local hero's slot shows the name and indicator once it has a co-op player.
			App.coop.AddPlayer( player );
			// The local hero gets a co-op player with ID 0.
			App.coop.AddPlayer( new RemotePlayer { playerID = 1, coopID = 0, name = "Ann", hero = local, health = 50, maxHealth = 90 } );
			Frames( 1 );
			Assert.True( FieldValue<Text>( p0, "_Name" ).gameObject.activeSelf && FieldValue<Image>( p0, "_CoopIndicator" ).gameObject.activeSelf );
			App.game.gameMode = GameMode.Single;

			Assert.False( FieldValue<Window>( hud, "_DisconnectedWindow" ).open );
			// Losing the server opens the disconnected window within three frames.
			App.server.Disconnect( null );
			Frames( 3 );
			Assert.True( FieldValue<Window>( hud, "_DisconnectedWindow" ).open );
		}

		[Fact]
		public void PauseWindowSetsDifficultyFollowsOpenLevelsAndOpensOptionsRateUsAndReport()
		{
			HUDMap hud = StartGame( GameDifficulty.Hard );
			var pause = FieldValue<PauseWindow>( hud, "_PauseWindow" );
			var difficulty = FieldValue<ListControl>( pause, "_Difficulty" );
			pause.OpenWindow();
			// The difficulty list shows the difficulty the game was started with.
			Assert.Equal( "Hard", FieldValue<Text>( difficulty, "_Value" ).text );
			// Stepping the list back writes the new difficulty straight into App.game.
			difficulty.UI_Prev();
			Assert.Equal( GameDifficulty.Normal, App.game.difficulty );
			Assert.True( FieldValue<Button>( difficulty, "_Prev" ).interactable );
			Assert.True( On( pause, "_GoCamp" ) );
			// The camp button is shown but disabled while the camp level is closed; the tavern and
			// swamp buttons stay hidden.
			Assert.False( FieldValue<Button>( pause, "_GoCamp" ).interactable || On( pause, "_GoTavern" ) || On( pause, "_GoSwamp" ) );
			pause.CloseWindow();

			// With camp and tavern opened and the game in the survival graveyard, reopening the
			// pause window disables stepping the difficulty back and enables both camp and tavern.
			App.game.gameVariables.OpenLevel( "level_camp" );
			App.game.gameVariables.OpenLevel( Game.TAVERN_LEVEL );
			App.game.currentLocationID = "level_survival_graveyard";
			pause.OpenWindow();
			Assert.False( FieldValue<Button>( difficulty, "_Prev" ).interactable );
			Assert.True( FieldValue<Button>( pause, "_GoCamp" ).interactable && On( pause, "_GoTavern" ) && FieldValue<Button>( pause, "_GoTavern" ).interactable );
			Assert.False( On( pause, "_GoSwamp" ) );
			// The location is set back so later steps run as on the map.
			App.game.currentLocationID = App.MAP_SCENE;

			pause.UI_OpenOptions();
			var options = Object.FindObjectOfType<OptionsWindow>();
			// Options opens as a child of the pause window.
			Assert.True( options.open && options.transform.parent == pause.transform );
			// Cancel is consumed by closing the open options alone; the pause window stays open.
			Assert.True( pause.OnCancel() );
			Assert.False( options.open );
			Assert.True( pause.open );

			pause.UI_RateUs();
			// Rate-us writes a stat line tagged with the map pause as its place.
			Assert.EndsWith( "stat: QH_rate_us {place=map_pause}\n", LOG.GetLog() );
			pause.UI_Report();
			var report = Object.FindObjectOfType<UserReportWindow>();
			Assert.True( report.open );
			// Closed while its screenshot is pending: the capture, answered later, still gives the pause window back.
			Frames( 1 );
			FieldValue<Toggle>( report, "_AttachScreenshot" ).isOn = true;
			// Asking for a screenshot hides the pause window.
			Assert.False( pause.gameObject.activeSelf );
			report.UI_Cancel();
			pause.UI_Report();
			Frames( 2 );
			Assert.True( pause.gameObject.activeSelf );
		}

		/// <summary>
		/// Item window buttons and values per item type and slot: the same sword gets Equip from
		/// the inventory and Unequip from the weapon slot.
		/// </summary>
		[Fact]
		public void ItemWindowShowsValuesAndButtonsPerTypeAndSetsTheQuickPanel()
		{
			Hero hero = NewHero( "h1" );
			NewGame( hero );
			var w = Make<InventoryItemWindow>();
			var inv = UISlot.SlotType.Inventory;

			var sword = new Weapon { itemID = "sword", instanceID = "sword1" };
			sword.weaponParams.damage = 12;
			Assert.Equal( "Equip Drop", Buttons( w, InSlot( sword, 1, inv, hero ), hero ) );
			Assert.Equal( "12", FieldValue<Text>( w, "_DamageValue" ).text );
			Assert.True( On( w, "_DamageValue" ) );
			// A weapon shows damage and hides armor.
			Assert.False( On( w, "_ArmorValue" ) );
			Assert.Equal( "Unequip Drop", Buttons( w, InSlot( sword, 1, UISlot.SlotType.Weapon, hero ), hero ) );

			Assert.Equal( "Equip Drop", Buttons( w, InSlot( new Hat { itemID = "cap", armor = 3 }, 1, inv, hero ), hero ) );
			Assert.Equal( "3", FieldValue<Text>( w, "_ArmorValue" ).text );
			// A shield's block value is shown in the same armor field as a hat's armor.
			Assert.Equal( "Unequip Drop", Buttons( w, InSlot( new Shield { itemID = "buckler", block = 4 }, 1, UISlot.SlotType.Shield, hero ), hero ) );
			Assert.Equal( "4", FieldValue<Text>( w, "_ArmorValue" ).text );

			UIItem heal = InSlot( NewItem( Item.ItemType.Heal, 25 ), 3, inv, hero );
			Assert.Equal( "Use Drop", Buttons( w, heal, hero ) );
			Assert.Equal( InventoryItemWindow.UseType.Heal, w.useType );
			Assert.Equal( "25", FieldValue<Text>( w, "_UseValue" ).text );
			// 41.5 health is shown as "42".
			Assert.Equal( "42", FieldValue<Text>( w, "_HealthValue" ).text );
			Assert.Equal( "3", FieldValue<Text>( w, "_ItemAmount" ).text );
			Assert.True( On( w, "_ItemAmount" ) && On( w, "_QuickPanel" ) && FieldValue<GameObject>( w, "_Heal" ).activeSelf );

			// A negative heal value makes the item a poison; the heal mark and the stack count, a
			// count of 1 here against 3 above, are then hidden.
			Assert.Equal( "Use Drop", Buttons( w, InSlot( NewItem( Item.ItemType.Heal, -10 ), 1, inv, hero ), hero ) );
			Assert.Equal( InventoryItemWindow.UseType.Poison, w.useType );
			Assert.False( FieldValue<GameObject>( w, "_Heal" ).activeSelf || On( w, "_ItemAmount" ) );
			Assert.Equal( "Use Drop", Buttons( w, InSlot( NewItem( Item.ItemType.Explosion, 50 ), 1, inv, hero ), hero ) );
			Assert.Equal( InventoryItemWindow.UseType.Explosion, w.useType );
			Assert.Equal( "Use Drop", Buttons( w, InSlot( NewItem( Item.ItemType.Trap, 50 ), 1, inv, hero ), hero ) );
			Assert.Equal( InventoryItemWindow.UseType.Trap, w.useType );

			int calls = 0;
			// All six handlers share one counting delegate, so six calls mean each button called
			// its own delegate once.
			w.drop = w.use = w.equip = w.unequip = w.toChest = w.toInventory = () => calls++;
			w.UI_Drop(); w.UI_Use(); w.UI_Equip(); w.UI_Unequip(); w.UI_ToChest(); w.UI_ToInventory();
			Assert.Equal( 6, calls );

			// A quick-panel slot assigns the item; pressing the slot that holds it clears it.
			var sent = new List<(string id, QHEventType type, object p)>();
			// Events are caught in a list instead of being sent.
			QHEvents.sendEvent = ( id, type, p ) => sent.Add( ( id, type, p ) );
			hero.backpack.Put( heal.gameItem, 3 );
			w.SetItem( heal, hero );
			QuickPanel panel = FieldValue<QuickPanel>( w, "_QuickPanel" );
			panel.slots[2].button.onClick.Invoke();
			// Single() fails unless the click sent exactly one event.
			var set = (QHEvents.SetQuickPanelItemParams)sent.Single().p;
			Assert.Equal( ( "h1", QHEventType.S2S_SetQuickPanelItem ), ( sent[0].id, sent[0].type ) );
			// The event carries slot 2 and the item's instance ID, under the hero's ID "h1".
			Assert.Equal( ( 2, heal.gameItem.instanceID ), ( set.slot, set.entityID ) );

			// The click only sent the event, so the assignment is recorded on the hero itself
			// before the window is refreshed.
			hero.quickPanel.SetItem( 2, heal.gameItem.instanceID );
			w.SetItem( heal, hero );
			// The panel slot takes its amount, 3, from the backpack.
			Assert.Equal( 3, panel.slots[2].item.amount );
			FieldValue<Animator>( w, "_Animator" ).Play( "On" );
			// Alpha3 is the third key, i.e. slot 2, which already holds the item, so pressing it
			// sends a second event that clears the slot.
			Input.HoldKey( KeyCode.Alpha3 );
			UI.SetInput( GameInput.singlePlayerInput );
			Frames( 1 );
			w.ManualUpdate();
			Assert.Null( ( (QHEvents.SetQuickPanelItemParams)sent[1].p ).entityID );
			Assert.Equal( 2, ( (QHEvents.SetQuickPanelItemParams)sent[1].p ).slot );
		}

		[Fact]
		public void ItemWindowKeepsTheDefaultWeaponAndHidesTransfersThatDoNotFit()
		{
			Hero hero = NewHero( "h1" );
			NewGame( hero );
			var w = Make<InventoryItemWindow>();

			// The default weapon offers no button at all.
			Assert.Equal( "", Buttons( w, InSlot( hero.defaultWeapon, 1, UISlot.SlotType.Weapon, hero ), hero ) );
			// An item without an instance ID can be equipped but is offered no Drop.
			Assert.Equal( "Equip", Buttons( w, InSlot( new Weapon { itemID = "quest_sword" }, 1, UISlot.SlotType.Inventory, hero ), hero ) );

			w.chest = true;
			Item potion = NewItem( Item.ItemType.Heal, 10 );
			// With a chest open, inventory items also get ToChest and chest items get ToInventory.
			Assert.Equal( "Use ToChest Drop", Buttons( w, InSlot( potion, 2, UISlot.SlotType.Inventory, hero ), hero ) );
			Assert.Equal( "ToChest Drop", Buttons( w, InSlot( new Hat { itemID = "cap" }, 1, UISlot.SlotType.Inventory, hero ), hero ) );
			Assert.Equal( "Use ToInventory Drop", Buttons( w, InSlot( potion, 2, UISlot.SlotType.Chest, hero ), hero ) );

			hero.backpack.Put( NewItem( Item.ItemType.Heal, 10 ), 1 );
			// Together with the potion, this fills every backpack place.
			for ( int i = 1; i < Hero.BACKPACK_SIZE; i++ )
				hero.backpack.Put( new Hat { itemID = "cap" + i }, 1 );
			// With the backpack full, a potion, whose id matches the one held, still offers
			// ToInventory, while a hat offers only Drop.
			Assert.Equal( "Use ToInventory Drop", Buttons( w, InSlot( potion, 2, UISlot.SlotType.Chest, hero ), hero ) );
			Assert.Equal( "Drop", Buttons( w, InSlot( new Hat { itemID = "cap" }, 1, UISlot.SlotType.Chest, hero ), hero ) );
		}

		[Fact]
		public void DropWindowStartsAtTheStackAndStepsFasterWhileHeld()
		{
			var w = Make<DropWindow>();
			int dropped = 0;
			w.drop = n => dropped = n;
			Sprite icon = Sprite.Create( new Texture2D( 4, 4 ), new Rect( 0, 0, 4, 4 ), Vector2.zero );
			// The amount starts at the whole stack, so dropping at once drops all 7.
			w.Reset( icon, 7 );
			Assert.Equal( "7", FieldValue<Text>( w, "_Amount" ).text );
			Assert.Same( icon, FieldValue<Image>( w, "_ItemIcon" ).sprite );
			w.UI_Drop();
			Assert.Equal( 7, dropped );

			w.Reset( icon, 1000 );
			// Starting at 1 leaves room for a long run of steps up to 1000.
			FieldValue<Slider>( w, "_AmountSlider" ).value = 1;
			w.OpenWindow();
			UI.SetInput( GameInput.singlePlayerInput );
			var steps = new List<int>();
			Input.HoldKey( KeyCode.RightArrow, 400 );
			for ( int i = 0; i < 400; i++ )
			{
				Frames( 1 );
				int before = (int)FieldValue<Slider>( w, "_AmountSlider" ).value;
				// The window is advanced by hand with each frame's time, and only frames where the
				// slider moved are recorded.
				w.ManualUpdate( Time.deltaTime );
				int step = (int)FieldValue<Slider>( w, "_AmountSlider" ).value - before;
				if ( step != 0 )
					steps.Add( step );
			}
			// Holding steps by 1 six times, then by 5 six times, then by 25 six times, then by
			// 100: 1 + 6 + 30 + 150 + 100 = 287 after these 19 steps. Later steps are not checked,
			// only that the value ends at the 1000 maximum.
			Assert.Equal( Enumerable.Repeat( 1, 6 ).Concat( Enumerable.Repeat( 5, 6 ) ).Concat( Enumerable.Repeat( 25, 6 ) ).Concat( new[] { 100 } ), steps.Take( 19 ) );
			Assert.Equal( 1000f, FieldValue<Slider>( w, "_AmountSlider" ).value );

			Frames( 2 );
			w.ManualUpdate( Time.deltaTime );
			// After the right arrow has run out, one frame of left arrow takes one step down, so
			// 999 is dropped.
			Input.HoldKey( KeyCode.LeftArrow, 1 );
			Frames( 1 );
			w.ManualUpdate( Time.deltaTime );
			w.UI_Drop();
			Assert.Equal( 999, dropped );
		}

		static QHEvents.DialogSpeechParams Speech( string text, bool branch, bool hero = false, string sender = null )
		{
			// The hero flag picks the hero's actor ID, otherwise "npc".
			return new QHEvents.DialogSpeechParams { text = text, branch = branch, actorID = hero ? QHEvents.DialogSpeechParams.HERO_ID : "npc", senderID = sender };
		}

		[Fact]
		public void DialogFillsLineAndAnswersJournalsTheChoiceAndListsGotItems()
		{
			Hero hero = NewHero( "h1" );
			NewGame( hero );
			var dialog = Make<Dialog>();
			var conversation = new Journal.Conversation();
			var chosen = new List<string>();
			// The NPC's name field shows its ID, and the icon path puts one child under the icon
			// holder.
			dialog.ReinitDialog( new QHEvents.StartDialogParams { heroID = "h1", npcID = "npc_smith", npcIcon = "Icons/NPC/smith" }, conversation, s => chosen.Add( s ) );
			Assert.Equal( "npc_smith", FieldValue<Text>( dialog, "_NPCName" ).text );
			Assert.Equal( 1, FieldValue<RectTransform>( dialog, "_NPCIcon" ).childCount );

			dialog.SetSpeech( Speech( "Lv.", true ), "npc1" );
			Assert.Equal( "Lv.", FieldValue<Text>( dialog, "_Text" ).text );
			// Four hero answers are given but the window has three answer fields; all three show,
			// the third with "answer_3".
			for ( int i = 1; i <= 4; i++ )
				dialog.SetSpeech( Speech( "answer_" + i, false, true ), "sender" + i );
			var answers = new[] { 1, 2, 3 }.Select( i => FieldValue<DialogAnswer>( dialog, "_AnswerText" + i ) ).ToArray();
			Assert.All( answers, a => Assert.True( a.gameObject.activeSelf ) );
			Assert.Equal( "answer_3", FieldValue<Text>( answers[2], "_Text" ).text );

			FieldValue<Button>( answers[1], "_Button" ).onClick.Invoke();
			// Clicking the second answer passes its sender to the callback.
			Assert.Equal( new[] { "sender2" }, chosen );
			// The conversation records the NPC line and then the chosen answer as a hero speech,
			// and the answers are hidden.
			Assert.Equal( new[] { ( false, "Lv." ), ( true, "answer_2" ) }, conversation.speeches.Select( s => ( s.hero, s.text ) ) );
			Assert.All( answers, a => Assert.False( a.gameObject.activeSelf ) );

			var got = Make<GotItemsWindow>();
			got.AddItem( new Hat { itemID = "cap" }, 2 );
			got.AddItem( NewItem( Item.ItemType.Heal, 5 ), 1 );
			Transform slots = FieldValue<Transform>( got, "_Slots" );
			// Each added item gets its own slot under the holder.
			Assert.Equal( 2, slots.childCount );
			UISlot first = slots.GetChild( 0 ).GetComponent<UISlot>();
			// Gained items are shown in slots that cannot be pressed.
			Assert.Equal( ( UISlot.SlotType.NonInteractable, 2, "cap" ), ( first.slotType, first.item.amount, first.item.gameItem.itemID ) );
			Assert.False( first.button.interactable );
		}

		[Fact]
		public void DialogAnswersOnlyForTheOwningLocalHeroAndSkipsRoadAndEmptyLines()
		{
			NewGame( NewHero( "h1" ) );
			UI.SetInput( GameInput.singlePlayerInput );
			var dialog = Make<Dialog>();
			var conversation = new Journal.Conversation();
			var chosen = new List<string>();
			var answer1 = FieldValue<DialogAnswer>( dialog, "_AnswerText1" );

			// The dialog belongs to a hero that is not local, so neither Next, a click nor the Z
			// key chooses an answer.
			dialog.ReinitDialog( new QHEvents.StartDialogParams { heroID = "remote", npcID = "npc_smith" }, conversation, s => chosen.Add( s ) );
			dialog.SetSpeech( Speech( "answer_1", false, true ), "s1" );
			Assert.False( FieldValue<Button>( dialog, "_ButtonNext" ).interactable );
			FieldValue<Button>( answer1, "_Button" ).onClick.Invoke();
			Input.HoldKey( KeyCode.Z );
			Frames( 1 );
			dialog.ManualUpdate( 0 );
			Assert.Empty( chosen );

			Frames( 2 );
			// For the local hero "h1" the Z key chooses the first answer; only that answer is
			// recorded, since no NPC line came first.
			dialog.ReinitDialog( new QHEvents.StartDialogParams { heroID = "h1", npcID = "npc_smith" }, conversation, s => chosen.Add( s ) );
			dialog.SetSpeech( Speech( "answer_1", false, true ), "s1" );
			Input.HoldKey( KeyCode.Z );
			Frames( 1 );
			dialog.ManualUpdate( 0 );
			Assert.Equal( new[] { "s1" }, chosen );
			Assert.Single( conversation.speeches );

			// Neither an empty NPC line nor a line spoken in the road-encounter location is added
			// to the conversation.
			dialog.SetSpeech( Speech( "", true ), "npc" );
			App.game.currentLocationID = "level_c2_road_encounter_first_warrior";
			dialog.SetSpeech( Speech( "npc_line", true ), "npc" );
			Assert.Single( conversation.speeches );
		}

		[Fact]
		public void SkillSlotShowsLevelAvailabilityAndMarksOrHidesItself()
		{
			var slot = Make<UIHeroSkillSlot>();
			Hero hero = NewHero( "h1", 3 );
			// Skill at level 1 whose hero-level requirements are 2, 4 and 6; the hero is level 3
			// and has the skill in the quick panel.
			var skill = new HeroSkill( slot.skillType, 2, 4, 6 ) { skillLevel = 1 };
			hero.skills.Add( skill );
			hero.quickSkills.Add( slot.skillType );

			slot.UpdateSlot( hero );
			Assert.True( slot.gameObject.activeSelf );
			Assert.Equal( "1", FieldValue<Text>( slot, "_SkillLevel" ).text );
			// The needed hero level shown is that of the next skill level: level 1 shows "Lv.4".
			Assert.Equal( "Lv.4", FieldValue<Text>( slot, "_NeededHeroLevel" ).text );
			Assert.Equal( Color.white, FieldValue<Image>( slot, "_SkillIcon" ).color );
			// The fields mix GameObjects and components, so each is read by the matching check.
			// The level and quick-panel marks show; ready-to-upgrade and needed level are hidden.
			Assert.Equal( new[] { true, true, false, false }, new[] { "_SkillLevelObject", "_InQuickPanelObject", "_ReadyToUpgradeObject", "_NeededHeroLevel" }.Select( n => FieldValue<object>( slot, n ) is GameObject g ? g.activeSelf : On( slot, n ) ) );

			// At hero level 4 with a skill point the upgrade mark shows.
			hero.level = 4;
			hero.skillPoints = 1;
			slot.UpdateSlot( hero );
			Assert.True( FieldValue<GameObject>( slot, "_ReadyToUpgradeObject" ).activeSelf );

			// An unlearned skill shows "Lv.2", hides its marks and tints its icon with the
			// not-available color.
			skill.skillLevel = 0;
			hero.level = 1;
			hero.quickSkills.Clear();
			slot.UpdateSlot( hero );
			Assert.Equal( "Lv.2", FieldValue<Text>( slot, "_NeededHeroLevel" ).text );
			Assert.True( On( slot, "_NeededHeroLevel" ) );
			Assert.False( FieldValue<GameObject>( slot, "_SkillLevelObject" ).activeSelf || FieldValue<GameObject>( slot, "_InQuickPanelObject" ).activeSelf || FieldValue<GameObject>( slot, "_ReadyToUpgradeObject" ).activeSelf );
			Assert.Equal( FieldValue<Color>( slot, "_NotAvailableSkillColor" ), FieldValue<Image>( slot, "_SkillIcon" ).color );

			// A hero without the skill hides the slot; a hero with it shows it again.
			slot.UpdateSlot( NewHero( "h2" ) );
			Assert.False( slot.gameObject.activeSelf );
			slot.UpdateSlot( hero );
			Assert.True( slot.gameObject.activeSelf );
		}

		[Fact]
		public void FogOfWarRecordsCellsAndRendersOnlyAfterANewOne()
		{
			var bounds = new Bounds( new Vector3( 0, 0, 0 ), new Vector3( 20, 2, 10 ) );
			var data = new FogOfWarData( bounds, 2 );
			var fog = new FogOfWarRender();
			// Init builds a named marker object holding 32 markers.
			fog.Init( bounds, 64, data );
			var texture = (Texture2D)fog.texture;
			Transform markers = GameObject.Find( "@FogOfWarRenderer" ).transform;
			Assert.Equal( 32, markers.childCount );

			fog.UpdateTexture();
			// The first update always renders.
			Assert.Equal( 1u, texture.updateCount );
			fog.SetPoint( new Vector3( -9, 0, -4 ) );
			fog.UpdateTexture();
			Assert.Equal( 2u, texture.updateCount );
			// The recorded point moves the first marker to height 101; unused markers wait at
			// height 1000.
			Assert.Equal( new Vector3( -9, 101, -4 ), markers.GetChild( 0 ).position );
			Assert.Equal( 1000, markers.GetChild( 1 ).position.y );

			// This point lies in the cell already recorded for (-9, -4), so nothing is rendered.
			// CheckPosition confirms it: a point near the corner counts as seen, one at x -7 does
			// not.
			fog.SetPoint( new Vector3( -8.5f, 0, -3.2f ) );
			fog.UpdateTexture();
			Assert.Equal( 2u, texture.updateCount );
			Assert.True( data.CheckPosition( new Position( -9.9f, 0, -4.9f ) ) );
			Assert.False( data.CheckPosition( new Position( -7, 0, -4 ) ) );

			// A new cell renders again and takes the second marker.
			fog.SetPoint( new Vector3( 9, 0, 4 ) );
			fog.UpdateTexture();
			Assert.Equal( 3u, texture.updateCount );
			Assert.Equal( new Vector3( 9, 101, 4 ), markers.GetChild( 1 ).position );
			Object.Destroy( markers.gameObject );
		}

		[Fact]
		public void JournalEntriesAndSmallPartsDoWhatTheyOffer()
		{
			// A journal entry's click hands the entry itself on.
			var dialogEntry = Make<JournalDialog>();
			JournalDialog selectedDialog = null;
			dialogEntry.onSelect += d => selectedDialog = d;
			dialogEntry.UI_OnSelect();
			Assert.Same( dialogEntry, selectedDialog );
			var task = Make<JournalTask>();
			JournalTask selectedTask = null;
			task.onSelect += t => selectedTask = t;
			task.UI_OnSelect();
			Assert.Same( task, selectedTask );

			// The password and text prompts enable submit only while their text is not empty.
			var prompt = Make<EnterTextWindow>();
			prompt.OpenWindow();
			Assert.False( FieldValue<Button>( prompt, "_ButtonSubmit" ).interactable );
			// Submit is re-checked only on the next ManualUpdate.
			prompt.SetText( "Alice" );
			prompt.ManualUpdate( 0 );
			Assert.True( FieldValue<Button>( prompt, "_ButtonSubmit" ).interactable );
			var password = Make<EnterPasswordWindow>();
			// Text set before the window opens does not enable submit.
			FieldValue<InputField>( password, "_Password" ).text = "old";
			password.OpenWindow();
			password.ManualUpdate( 0 );
			Assert.False( FieldValue<Button>( password, "_ButtonSubmit" ).interactable );

			// A save slot's icon is made from the hero's portrait.
			var slot = Make<GameSlot>();
			var portrait = new Texture2D( 8, 8 );
			slot.Init( "Lv.2", 3, null, portrait, null );
			Assert.Same( portrait, FieldValue<Image>( slot, "_Icon" ).sprite.texture );
		}
	}
}
