/*
 * Exercises the multiplayer PUNServer component against a networking layer the tests drive frame
 * by frame, with the LAN lobby kept as room files in a temp directory per test instance. The
 * constructor points the lobby at that directory, builds the server and routes QHEvents' outgoing
 * sends into it; Dispose disconnects and deletes the directory. Rooms hosted by other program runs
 * are set up by writing their room files directly. Tests then connect, join or create games and
 * check event delivery, batching, serialization, room listing and the periodic republishing of
 * room properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExitGames.Client.Photon;
using pellavel.crypto;
using rpg;
using rpg.game;
using rpg.gameitem;
using UnityEngine;
using Xunit;
using Lobby = PhotonStandInLobby;

namespace Tests.Server
{
	[Collection( "Unity" )]
	public class ServerTests : IDisposable
	{
		readonly PUNServer m_server;
		readonly List<GameEvents.Event> m_got = new List<GameEvents.Event>();
		/// <summary>
		/// Each test gets its own lobby directory, since xUnit makes a new instance for each test.
		/// </summary>
		readonly string m_lobbyDir = Path.Combine( Path.GetTempPath(), "server-tests-" + Guid.NewGuid() );

		public ServerTests()
		{
			Environment.SetEnvironmentVariable( "PHOTON_STANDIN_DIR", m_lobbyDir );
			// Disconnecting and running two frames clears any connection a previous test left.
			PhotonNetwork.Disconnect();
			PlayerLoop.RunFrames( 2 );
			m_server = new GameObject( "server" ).AddComponent<PUNServer>();
			m_server.Init( App.gameVersion.ToString() );
			m_server.SetPlayerName( "tester" );
			// From here every QHEvents send goes through this server.
			QHEvents.sendEvent = m_server.SendGameEvent;
		}

		public void Dispose()
		{
			PhotonNetwork.Disconnect();
			PlayerLoop.RunFrames( 2 );
			UnityEngine.Object.Destroy( m_server.gameObject );
			if( Directory.Exists( m_lobbyDir ) ) Directory.Delete( m_lobbyDir, true );
		}

		void Subscribe( params QHEventType[] types )
		{
			foreach( QHEventType t in types )
				GameEvents.SubscribeForEvent( t, this, ( me, e ) => me.m_got.Add( (GameEvents.Event)e ) );
		}

		// A room that another run of the program made in the LAN lobby; actor 1 is its master.
		static Lobby.RoomFile OtherRunRoom( string name, string version, int heroLevels, string password, int players = 1 )
		{
			// nextActor is one past the players written; the password property is the Base64 MD5
			// of the password, or empty when there is none.
			var room = new Lobby.RoomFile { name = name, maxPlayers = 4, master = 1, nextActor = players + 1, lobbyProperties = new[] { "gn", "pw", "hl", "gv", "gd" } };
			Lobby.SetProperties( room, new Hashtable { { "gn", name }, { "pw", password == null ? "" : MD5.Compute_Base64( password ) },
				{ "hl", heroLevels }, { "gv", version }, { "gd", (byte)GameDifficulty.Hard }, { "fkick", false } } );
			for( int i = 1; i <= players; i++ )
				room.players.Add( new Lobby.PlayerEntry { id = i, name = "other" + i, pid = Environment.ProcessId } );
			Lobby.Save( "lan", room );
			return room;
		}

		void ConnectLan()
		{
			Assert.True( m_server.Connect( PUNServer.ConnectionType.Lan, "" ) );
			// Three frames let the LAN connection complete.
			PlayerLoop.RunFrames( 3 );
			Assert.True( m_server.connected );
		}

		[Fact]
		public void Offline_EventsReachGameEventsByReceiverGroup()
		{
			Assert.True( m_server.ConnectOffline() );
			PlayerLoop.RunFrames( 2 );
			Assert.True( m_server.CreateGameOffline() );
			PlayerLoop.RunFrames( 2 );
			Assert.True( m_server.offlineMode && m_server.isMaster && !m_server.isCoop );

			Subscribe( QHEventType.A2A_Dig, QHEventType.S2S_SetTarget, QHEventType.M2M_QuestEvent, QHEventType.A2O_ItemEquipped, QHEventType.A2A_BuyItem, QHEventType.LocalServerEvent );
			QHEvents.SendA2A_Dig( "h1", new Position( 1, 2, 3 ) );
			QHEvents.SendS2S_SetTarget( "h1", "orc" );
			QHEvents.SendM2M_QuestEvent( "bridge_down" );
			QHEvents.SendA2O_ItemEquipped( "h1", "sword" );
			QHEvents.SendA2A_BuyItem( "h1", "potion" );
			QHEvents.SendLocalServerEvent( new PUNServer.Event( 9, null, 0 ) );
			m_server.SendEvent( 8, "own", PUNServer.ReceiverGroup.All );
			// Sends are queued: nothing reaches subscribers until ProcessEvents.
			Assert.Empty( m_got );
			m_server.ProcessEvents();
			var own = m_server.PopEvent();
			Assert.Equal( ( (byte)8, "own" ), ( own.eventCode, own.obj ) );

			// The ItemEquipped event doesn't reach this client, and the A2A buy arrives as
			// S2S_BuyItem.
			Assert.Equal( new[] { QHEventType.A2A_Dig, QHEventType.S2S_SetTarget, QHEventType.M2M_QuestEvent, QHEventType.S2S_BuyItem, QHEventType.LocalServerEvent },
				m_got.Select( e => e.eventType ) );
			Assert.Equal( new Position( 1, 2, 3 ), m_got[0].data );
			Assert.Equal( "orc", m_got[1].data );
		}

		[Fact]
		public void Online_BatchMergedCompressedRaisedAndParsedBack()
		{
			// Actor 1 is the room's master, so joining leaves this client a non-master.
			OtherRunRoom( "host|1", App.gameVersion.ToString(), 3, null );
			ConnectLan();
			Assert.True( m_server.JoinGame( "host|1", "" ) );
			PlayerLoop.RunFrames( 2 );
			Assert.True( m_server.inGame );
			Assert.False( m_server.isMaster );

			var hero = new Hero { itemID = "hero", instanceID = "h2", needSave = true, level = 7 };
			QHEvents.SendA2A_Hit( "h2", new QHEvents.HitParams { target = "orc", damage = 12.5f, pushBackImpulse = new Position( 0, 1, 0 ) } );
			m_server.SendEvent( 8, "own", PUNServer.ReceiverGroup.Self );
			QHEvents.SendA2O_ItemDropped( "h2", new QHEvents.ItemDroppedParams { gameItem = hero, amount = 2, position = new Position( 4, 5, 6 ) } );
			m_server.SendEvent( 7, new[] { 1, 2, 3 }, PUNServer.ReceiverGroup.Others );
			QHEvents.SendA2M_PickItem( "h2", "drop7" );
			QHEvents.SendA2M_TakeToHandFromBackpack( "h2", new QHEvents.TakeToHandFromBackpackParams { type = Hero.BackpackType.CampChest, entityID = "torch" } );
			// Clearing the raised events first means only what SendEvents raises for this batch is
			// checked.
			PhotonNetwork.raisedEvents.Clear();
			m_server.ProcessEvents();
			m_server.SendEvents();

			// The hit to All and the custom event to Self reached this client at once; the rest went out in one batch per receiver group.
			Assert.Equal( QHEventType.A2A_Hit, m_server.PopEvent().As<GameEvents.Event>().eventType );
			var own = m_server.PopEvent();
			Assert.Equal( ( (byte)8, "own" ), ( own.eventCode, own.obj ) );
			Assert.Null( m_server.PopEvent() );
			var raised = PhotonNetwork.raisedEvents.ToArray();
			// The compressed batch goes to Others and the plain one to the master client; the
			// plain one stays under 150 bytes.
			Assert.Equal( new byte[] { (byte)PUNServer.Events.EventArray_Compressed, (byte)PUNServer.Events.EventArray }, raised.Select( r => r.eventCode ) );
			Assert.Equal( new[] { ReceiverGroup.Others, ReceiverGroup.MasterClient }, raised.Select( r => r.options.Receivers ) );
			Assert.True( ( (byte[])raised[1].content ).Length < 150 );

			// Feeding both batches back as if from actor 1 yields five events in raised order,
			// with field values, the nested hero item and the null targetPointID intact.
			foreach( var r in raised ) PhotonNetwork.ReceiveEvent( r.eventCode, r.content, 1 );
			PlayerLoop.RunFrame();
			var got = new List<PUNServer.Event>();
			for( var e = m_server.PopEvent(); e != null; e = m_server.PopEvent() ) got.Add( e );
			Assert.Equal( 5, got.Count );
			var hit = got[0].As<GameEvents.Event>().As<QHEvents.HitParams>();
			Assert.Equal( ( "orc", 12.5f, new Position( 0, 1, 0 ), (string)null ), ( hit.target, hit.damage, hit.pushBackImpulse, hit.targetPointID ) );
			var dropped = got[1].As<GameEvents.Event>().As<QHEvents.ItemDroppedParams>();
			var item = Assert.IsType<Hero>( dropped.gameItem );
			Assert.Equal( ( "hero", "h2", 7, 2, new Position( 4, 5, 6 ) ), ( item.itemID, item.instanceID, item.level, dropped.amount, dropped.position ) );
			Assert.Equal( 7, got[2].eventCode );
			Assert.Equal( new[] { 1, 2, 3 }, (int[])got[2].obj );
			Assert.Equal( "drop7", got[3].As<GameEvents.Event>().data );
			var take = got[4].As<GameEvents.Event>();
			Assert.Equal( ( QHEventType.A2M_TakeToHandFromBackpack, "h2", Hero.BackpackType.CampChest ), ( take.eventType, take.receiver, take.As<QHEvents.TakeToHandFromBackpackParams>().type ) );
		}

		[Fact]
		public void ItemParameter_KeepsTheItemsValuesThroughTheEventBytes()
		{
			var sword = new Weapon { itemID = "sword", instanceID = "w1", needSave = true };
			sword.weaponParams.damage = 12;
			var sent = QHEvents.ItemBoughtParams.Create( sword );
			var buf = new ByteStreamBuffer( 512 );
			// The token taken from the parameter selects its format; reading from a copy of the
			// written bytes rebuilds a Weapon with its fields.
			QHEvents.SerializeParameter( QHEvents.GetSerializationToken( sent ), sent, buf );
			var got = (QHEvents.ItemBoughtParams)QHEvents.DeserializeParameter( new ByteStreamBuffer( buf.CloneData() ) );
			var item = Assert.IsType<Weapon>( got.gameItem );
			Assert.Equal( ( "sword", "w1", 12 ), ( item.itemID, item.instanceID, item.weaponParams.damage ) );
		}

		[Fact]
		public void RoomList_GamesLevelsCanJoinPasswordAndFriendlyKick()
		{
			string version = App.gameVersion.ToString();
			// Hero levels pack one per byte: 5 | 12 << 8 is 5 + 3072 = 3077, listed as 5 and 12.
			var room = OtherRunRoom( "a|1", version, 5 | 12 << 8, "secret" );
			OtherRunRoom( "b|2", "1.0.6", 9, null );
			// Room b has a different version and room c is full with 4 of 4 players, so only room
			// a can be joined.
			OtherRunRoom( "c|3", version, 1, null, 4 );
			ConnectLan();

			var games = m_server.GetGameList().OrderBy( g => g.gameID ).ToArray();
			Assert.Equal( new[] { "a|1", "b|2", "c|3" }, games.Select( g => g.gameName ) );
			Assert.Equal( new[] { 5, 12 }, games[0].heroLevels );
			// The LAN lobby reports the region as -.
			Assert.Equal( ( GameDifficulty.Hard, true, 1, "-" ), ( games[0].difficulty, games[0].needPassword, games[0].playerCount, games[0].region ) );
			Assert.Equal( new[] { true, false, false }, games.Select( g => g.canJoin ) );
			Assert.True( m_server.CheckPassword( "a|1", "secret" ) );
			// Password checks are case-sensitive, and a wrong password refuses the join.
			Assert.False( m_server.CheckPassword( "a|1", "Secret" ) );
			Assert.False( m_server.JoinGame( "a|1", "wrong" ) );

			Assert.True( m_server.JoinGame( "a|1", "secret" ) );
			PlayerLoop.RunFrames( 2 );
			Assert.Equal( 2, PhotonNetwork.playerList.Length );
			m_server.SetFriendlyKick( true );
			// As a non-master this client can't set friendly kick: its flag and the room file both
			// stay false.
			Assert.False( m_server.friendlyKick );
			Assert.Equal( false, Lobby.GetProperties( Lobby.Load( "lan", "a|1" ), false )["fkick"] );

			room = Lobby.Load( "lan", "a|1" );
			Lobby.SetProperties( room, new Hashtable { { "fkick", true } } );
			Lobby.Save( "lan", room );
			// After another run sets the flag in the room file, the client reflects it within 61
			// frames.
			PlayerLoop.RunFrames( 61 );
			Assert.True( m_server.friendlyKick );
		}

		[Fact]
		public void Master_PublishesRoomAndRepublishesEvery60Seconds()
		{
			ConnectLan();
			m_server.SetPlayerID( "42" );
			Assert.True( m_server.CreateGame( "Castle", "pw1", GameDifficulty.Hard, 9, false ) );
			PlayerLoop.RunFrames( 2 );
			Assert.True( m_server.isMaster );
			Hashtable props = Lobby.GetProperties( Lobby.Load( "lan", PhotonNetwork.room.Name ), false );
			// The listed room carries the hashed password, the difficulty as a byte, the hero
			// levels and, in C0, the player ID with a prefix.
			Assert.Equal( ( "Castle", MD5.Compute_Base64( "pw1" ), (byte)GameDifficulty.Hard, 9, "steam42" ), ( props["gn"], props["pw"], props["gd"], props["hl"], props["C0"] ) );

			m_server.SetFriendlyKick( true );
			Assert.Equal( true, Lobby.GetProperties( Lobby.Load( "lan", PhotonNetwork.room.Name ), false )["fkick"] );

			// At 60 frames a second, ManualUpdate republishes once 60 seconds have passed: the
			// update after 3700 frames publishes, so the difficulty change made then is still
			// absent 3500 frames later and out after 160 more, 3660 in all.
			PlayerLoop.RunFrames( 3700 );
			m_server.ManualUpdate();
			m_server.UpdateCurrentGameParams( GameDifficulty.Easy, new[] { 9, 4 } );
			PlayerLoop.RunFrames( 3500 );
			m_server.ManualUpdate();
			Assert.Equal( (byte)GameDifficulty.Hard, PhotonNetwork.room.CustomProperties["gd"] );
			PlayerLoop.RunFrames( 160 );
			m_server.ManualUpdate();
			props = Lobby.GetProperties( Lobby.Load( "lan", PhotonNetwork.room.Name ), false );
			// The new levels pack as 9 | 4 << 8 = 1033.
			Assert.Equal( ( (byte)GameDifficulty.Easy, 9 | 4 << 8 ), ( props["gd"], props["hl"] ) );
		}

		[Fact]
		public void ServerView_WritesAndReadsPositionThenRotation()
		{
			var from = new GameObject( "from" ).AddComponent<PUNServerView>();
			var to = new GameObject( "to" ).AddComponent<PUNServerView>();
			from.transform.position = new Vector3( 1, 2, 3 );
			// The rotation is a unit quaternion, since 0.6² + 0.8² = 1.
			from.transform.rotation = new Quaternion( 0, 0.6f, 0, 0.8f );
			var write = new PhotonStream( true, null );
			from.OnPhotonSerializeView( write, new PhotonMessageInfo() );
			// Position is written first as a Vector3, then rotation, and the reading view takes
			// them back in that order.
			Assert.IsType<Vector3>( write.ToArray()[0] );
			to.OnPhotonSerializeView( new PhotonStream( false, write.ToArray() ), new PhotonMessageInfo() );
			Assert.Equal( ( from.transform.position, from.transform.rotation ), ( to.transform.position, to.transform.rotation ) );
		}
	}
}
