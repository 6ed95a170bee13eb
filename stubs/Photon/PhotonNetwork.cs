// Stand-in for PUN classic's PhotonNetwork: offline mode in memory; online and LAN through PhotonStandInLobby's files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork
{
	public delegate void EventCallback( byte eventCode, object content, int senderId );

	public class RaisedEvent
	{
		public byte eventCode;
		public object content;
		public bool sendReliable;
		public RaiseEventOptions options;
	}

	const int POLL_FRAMES = 60;

	public static event EventCallback OnEventCall;
	public static HashSet<GameObject> SendMonoMessageTargets;
	public static AuthenticationValues AuthValues { get; set; }
	public static NetworkingPeer networkingPeer = new NetworkingPeer();
	/// <summary>
	/// Starts null and nothing here loads it, while PUN loads the PhotonServerSettings asset from
	/// Resources. ConnectUsingSettings reads its HostType, so code must set this first.
	/// </summary>
	public static ServerSettings PhotonServerSettings;

	// What this client raised to the others; no other client runs here to receive it.
	public static readonly List<RaisedEvent> raisedEvents = new List<RaisedEvent>();

	static ConnectionState m_state = ConnectionState.Disconnected;
	static bool m_offline;
	static string m_server;
	static CloudRegionCode m_region = CloudRegionCode.none;
	static TypedLobby m_lobby;
	static string m_roomListSignature;
	static RoomInfo[] m_roomList = new RoomInfo[0];
	static List<TypedLobbyInfo> m_lobbyStatistics = new List<TypedLobbyInfo>();
	static Room m_room;
	static readonly PhotonPlayer m_player = new PhotonPlayer { ID = -1, IsLocal = true };
	static readonly List<KeyValuePair<int, Action>> m_pending = new List<KeyValuePair<int, Action>>();
	static PhotonHandler m_handler;
	static int m_lastPoll;

	static PhotonNetwork()
	{
		AppDomain.CurrentDomain.ProcessExit += ( s, e ) => LeaveRoomFile();
	}

	public static bool connecting { get { return m_state == ConnectionState.Connecting; } }
	public static bool connected { get { return m_state == ConnectionState.Connected; } }
	public static ConnectionState connectionState { get { return m_state; } }
	public static bool offlineMode { get { return m_offline; } }
	public static bool inRoom { get { return m_room != null; } }
	public static Room room { get { return m_room; } }
	public static PhotonPlayer player { get { return m_player; } }
	public static CloudRegionCode CloudRegion { get { return m_region; } }
	public static List<TypedLobbyInfo> LobbyStatistics { get { return m_lobbyStatistics; } }

	public static string playerName
	{
		get { return m_player.NickName; }
		set { m_player.NickName = value; }
	}

	public static bool isMasterClient
	{
		get { return m_offline || ( m_room != null && m_room.masterClientId == m_player.ID ); }
	}

	public static PhotonPlayer masterClient
	{
		get { return m_room == null ? null : m_room.players.Find( p => p.ID == m_room.masterClientId ); }
	}

	public static PhotonPlayer[] playerList
	{
		get { return m_room == null ? new PhotonPlayer[0] : m_room.players.ToArray(); }
	}

	public static PhotonPlayer[] otherPlayers
	{
		get { return m_room == null ? new PhotonPlayer[0] : m_room.players.Where( p => !p.IsLocal ).ToArray(); }
	}

	// The lobby is on this machine: every region answers at once.
	public static int GetPing()
	{
		return 0;
	}

	public static RoomInfo[] GetRoomList()
	{
		return m_roomList;
	}

	public static void OverrideBestCloudServer( CloudRegionCode region )
	{
		networkingPeer.bestRegion = region;
	}

	/// <summary>
	/// gameVersion is ignored, so runs with different versions share rooms; PUN keeps the players
	/// of each app version apart.
	/// </summary>
	public static bool ConnectUsingSettings( string gameVersion )
	{
		if( m_state != ConnectionState.Disconnected ) return false;
		ServerSettings settings = PhotonServerSettings;
		raisedEvents.Clear();
		switch( settings.HostType )
		{
			case ServerSettings.HostingOption.OfflineMode:
				m_offline = true;
				m_state = ConnectionState.Connected;
				Later( () => Send( "OnConnectedToMaster" ) );
				return true;
			// ServerAddress and AppID are not read. Every SelfHosted run on the machine shares the
			// "lan" folder of room files, where PUN connects to the given server address.
			case ServerSettings.HostingOption.SelfHosted:
				m_region = CloudRegionCode.none;
				m_server = "lan";
				break;
			case ServerSettings.HostingOption.PhotonCloud:
			case ServerSettings.HostingOption.BestRegion:
				// Every ping is 0 and OrderBy keeps ties in enum order, so the best region becomes
				// eu unless OverrideBestCloudServer set one; PUN pings the regions.
				networkingPeer.AvailableRegions = Enum.GetValues( typeof( CloudRegionCode ) ).Cast<CloudRegionCode>()
					.Where( c => c != CloudRegionCode.none ).Select( c => new Region { Code = c, Ping = GetPing() } ).ToList();
				if( networkingPeer.bestRegion == CloudRegionCode.none )
					networkingPeer.bestRegion = networkingPeer.AvailableRegions.OrderBy( r => r.Ping ).First().Code;
				m_region = settings.HostType == ServerSettings.HostingOption.BestRegion ? networkingPeer.bestRegion : settings.PreferredRegion;
				m_server = m_region.ToString();
				break;
			default:
				return false;
		}
		m_state = ConnectionState.Connecting;
		Later( () =>
		{
			m_state = ConnectionState.Connected;
			Send( "OnConnectedToPhoton" );
			Send( "OnConnectedToMaster" );
		} );
		return true;
	}

	public static void Disconnect()
	{
		if( m_state == ConnectionState.Disconnected ) return;
		LeaveRoomFile();
		m_room = null;
		m_lobby = null;
		m_roomList = new RoomInfo[0];
		m_offline = false;
		m_region = CloudRegionCode.none;
		m_player.ID = -1;
		m_state = ConnectionState.Disconnected;
		Later( () => Send( "OnDisconnectedFromPhoton" ) );
	}

	public static bool JoinLobby()
	{
		return JoinLobby( TypedLobby.Default );
	}

	public static bool JoinLobby( TypedLobby lobby )
	{
		if( m_offline || !connected || m_room != null ) return false;
		m_lobby = lobby ?? TypedLobby.Default;
		m_roomListSignature = null;
		Later( () =>
		{
			Send( "OnJoinedLobby" );
			PollLobby();
		} );
		return true;
	}

	public static bool CreateRoom( string roomName )
	{
		return CreateRoom( roomName, null, null );
	}

	public static bool CreateRoom( string roomName, RoomOptions options, TypedLobby lobby )
	{
		options = options ?? new RoomOptions();
		if( m_offline ) return EnterOfflineRoom( roomName, options );
		if( !connected || m_room != null ) return false;
		roomName = roomName ?? Guid.NewGuid().ToString();
		if( PhotonStandInLobby.Load( m_server, roomName ) != null )
		{
			Later( () => Send( "OnPhotonCreateRoomFailed", new object[] { (short)32766, "A game with the specified id already exist." } ) );
			return true;
		}
		lobby = lobby ?? m_lobby ?? TypedLobby.Default;
		var file = new PhotonStandInLobby.RoomFile
		{
			name = roomName,
			lobby = lobby.Name,
			lobbyType = (byte)lobby.Type,
			maxPlayers = options.MaxPlayers,
			lobbyProperties = options.CustomRoomPropertiesForLobby ?? new string[0],
			master = 1,
			nextActor = 2,
		};
		PhotonStandInLobby.SetProperties( file, options.CustomRoomProperties );
		file.players.Add( NewEntry( 1 ) );
		PhotonStandInLobby.Save( m_server, file );
		Later( () =>
		{
			EnterRoom( file, 1 );
			Send( "OnCreatedRoom" );
			Send( "OnJoinedRoom" );
		} );
		return true;
	}

	public static bool JoinRoom( string roomName )
	{
		if( m_offline ) return EnterOfflineRoom( roomName, new RoomOptions() );
		if( !connected || m_room != null ) return false;
		PhotonStandInLobby.RoomFile file = PhotonStandInLobby.Load( m_server, roomName );
		if( file == null || ( file.maxPlayers > 0 && file.players.Count >= file.maxPlayers ) )
		{
			object[] codeAndMsg = file == null ? new object[] { (short)32758, "Game does not exist" } : new object[] { (short)32765, "Game full" };
			Later( () => Send( "OnPhotonJoinRoomFailed", codeAndMsg ) );
			return true;
		}
		int id = file.nextActor++;
		file.players.Add( NewEntry( id ) );
		PhotonStandInLobby.Save( m_server, file );
		Later( () =>
		{
			EnterRoom( file, id );
			Send( "OnJoinedRoom" );
		} );
		return true;
	}

	public static bool RaiseEvent( byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options )
	{
		if( m_room == null ) return false;
		options = options ?? new RaiseEventOptions();
		raisedEvents.Add( new RaisedEvent { eventCode = eventCode, content = eventContent, sendReliable = sendReliable, options = options } );
		if( options.Receivers == ReceiverGroup.All && options.TargetActors == null )
			ReceiveEvent( eventCode, eventContent, m_player.ID );
		return true;
	}

	// An event from the player senderId reaches OnEventCall on the next frame.
	public static void ReceiveEvent( byte eventCode, object content, int senderId )
	{
		Later( () =>
		{
			if( OnEventCall != null ) OnEventCall( eventCode, content, senderId );
		} );
	}

	internal static void SetRoomProperties( Room target, Hashtable properties )
	{
		if( target != m_room || properties == null ) return;
		ApplyProperties( target.CustomProperties, properties );
		if( !m_offline )
		{
			PhotonStandInLobby.RoomFile file = PhotonStandInLobby.Load( m_server, target.Name );
			if( file != null )
			{
				PhotonStandInLobby.SetProperties( file, properties );
				PhotonStandInLobby.Save( m_server, file );
			}
		}
		var changed = new Hashtable();
		foreach( var kv in properties ) changed[kv.Key] = kv.Value;
		Later( () => Send( "OnPhotonCustomRoomPropertiesChanged", changed ) );
	}

	static void ApplyProperties( Hashtable target, Hashtable properties )
	{
		foreach( var kv in properties )
		{
			if( kv.Value == null ) target.Remove( kv.Key );
			else target[kv.Key] = kv.Value;
		}
	}

	static PhotonStandInLobby.PlayerEntry NewEntry( int id )
	{
		return new PhotonStandInLobby.PlayerEntry
		{
			id = id,
			name = playerName,
			userId = AuthValues != null ? AuthValues.UserId : null,
			pid = Environment.ProcessId
		};
	}

	static bool EnterOfflineRoom( string roomName, RoomOptions options )
	{
		if( m_room != null ) return false;
		m_room = new Room { Name = roomName, MaxPlayers = options.MaxPlayers, PlayerCount = 1, masterClientId = 1 };
		ApplyProperties( m_room.CustomProperties, options.CustomRoomProperties ?? new Hashtable() );
		m_player.ID = 1;
		m_room.players.Add( m_player );
		Later( () =>
		{
			Send( "OnCreatedRoom" );
			Send( "OnJoinedRoom" );
		} );
		return true;
	}

	static void EnterRoom( PhotonStandInLobby.RoomFile file, int actorId )
	{
		m_lobby = null;
		m_roomList = new RoomInfo[0];
		m_player.ID = actorId;
		m_room = new Room
		{
			Name = file.name,
			MaxPlayers = file.maxPlayers,
			CustomProperties = PhotonStandInLobby.GetProperties( file, false ),
			masterClientId = file.master
		};
		foreach( PhotonStandInLobby.PlayerEntry e in file.players )
			m_room.players.Add( e.id == actorId ? m_player : new PhotonPlayer { ID = e.id, NickName = e.name, UserId = e.userId } );
		m_room.PlayerCount = m_room.players.Count;
	}

	static void LeaveRoomFile()
	{
		if( m_offline || m_room == null ) return;
		PhotonStandInLobby.RoomFile file = PhotonStandInLobby.Load( m_server, m_room.Name );
		if( file == null ) return;
		file.players.RemoveAll( p => p.id == m_player.ID );
		if( file.players.Count == 0 )
		{
			PhotonStandInLobby.Delete( m_server, file.name );
			return;
		}
		if( file.master == m_player.ID ) file.master = file.players.Min( p => p.id );
		PhotonStandInLobby.Save( m_server, file );
	}

	static void PollLobby()
	{
		List<PhotonStandInLobby.RoomFile> rooms = PhotonStandInLobby.LoadAll( m_server );
		m_lobbyStatistics = rooms.GroupBy( r => new { r.lobby, r.lobbyType } ).Select( g => new TypedLobbyInfo( g.Key.lobby, (LobbyType)g.Key.lobbyType )
		{
			RoomCount = g.Count(),
			PlayerCount = g.Sum( r => r.players.Count )
		} ).ToList();
		RoomInfo[] list = rooms.Where( r => r.lobby == m_lobby.Name && r.lobbyType == (byte)m_lobby.Type ).Select( r => new RoomInfo
		{
			Name = r.name,
			MaxPlayers = r.maxPlayers,
			PlayerCount = r.players.Count,
			CustomProperties = PhotonStandInLobby.GetProperties( r, true )
		} ).ToArray();
		string signature = string.Join( "\n", list.Select( r => r.Name + "|" + r.PlayerCount + "|" + r.MaxPlayers + "|" +
			string.Join( ",", r.CustomProperties.Select( kv => kv.Key + "=" + kv.Value ).OrderBy( s => s ) ) ) );
		if( signature == m_roomListSignature ) return;
		m_roomListSignature = signature;
		foreach( RoomInfo old in m_roomList )
			old.removedFromList = !list.Any( r => r.Name == old.Name );
		m_roomList = list;
		Send( "OnReceivedRoomListUpdate" );
	}

	static void PollRoom()
	{
		PhotonStandInLobby.RoomFile file = PhotonStandInLobby.Load( m_server, m_room.Name );
		if( file == null ) return;
		foreach( PhotonStandInLobby.PlayerEntry e in file.players )
		{
			if( m_room.players.Exists( p => p.ID == e.id ) ) continue;
			var newPlayer = new PhotonPlayer { ID = e.id, NickName = e.name, UserId = e.userId };
			m_room.players.Add( newPlayer );
			m_room.PlayerCount = m_room.players.Count;
			Send( "OnPhotonPlayerConnected", newPlayer );
		}
		foreach( PhotonPlayer gone in m_room.players.Where( p => !p.IsLocal && !file.players.Exists( e => e.id == p.ID ) ).ToList() )
		{
			m_room.players.Remove( gone );
			m_room.PlayerCount = m_room.players.Count;
			Send( "OnPhotonPlayerDisconnected", gone );
		}
		if( file.master != m_room.masterClientId )
		{
			m_room.masterClientId = file.master;
			Send( "OnMasterClientSwitched", masterClient );
		}
		Hashtable props = PhotonStandInLobby.GetProperties( file, false );
		var changed = new Hashtable();
		foreach( var kv in props )
			if( !m_room.CustomProperties.ContainsKey( kv.Key ) || !m_room.CustomProperties[kv.Key].Equals( kv.Value ) ) changed[kv.Key] = kv.Value;
		foreach( var key in m_room.CustomProperties.Keys )
			if( !props.ContainsKey( key ) ) changed[key] = null;
		if( changed.Count == 0 ) return;
		ApplyProperties( m_room.CustomProperties, changed );
		Send( "OnPhotonCustomRoomPropertiesChanged", changed );
	}

	static void Later( Action action )
	{
		if( !m_handler )
		{
			var go = new GameObject( "PhotonMono" );
			UnityEngine.Object.DontDestroyOnLoad( go );
			m_handler = go.AddComponent<PhotonHandler>();
		}
		m_pending.Add( new KeyValuePair<int, Action>( Time.frameCount, action ) );
	}

	internal static void Update()
	{
		int frame = Time.frameCount;
		List<KeyValuePair<int, Action>> due = m_pending.FindAll( p => p.Key < frame );
		m_pending.RemoveAll( p => p.Key < frame );
		foreach( var p in due ) p.Value();
		// Other runs' joins, leaves, master switches and room properties, and the lobby's room
		// list, arrive only through these file polls every POLL_FRAMES (60) frames, where PUN gets
		// them pushed by the server.
		if( m_offline || !connected || frame - m_lastPoll < POLL_FRAMES ) return;
		m_lastPoll = frame;
		if( m_room != null ) PollRoom();
		else if( m_lobby != null ) PollLobby();
	}

	// Unity's SendMessage as PUN uses it: one argument as is, several as an object[], and a method without parameters takes any call.
	static void Send( string methodName, params object[] args )
	{
		// With no targets set, no object gets the callback. PUN then calls every GameObject that
		// has a component of SendMonoMessageTargetType.
		if( SendMonoMessageTargets == null ) return;
		object value = args.Length == 1 ? args[0] : args;
		foreach( GameObject go in SendMonoMessageTargets.ToArray() )
		{
			if( !go ) continue;
			foreach( MonoBehaviour mb in go.GetComponents<MonoBehaviour>() )
			{
				MethodInfo[] methods = mb.GetType().GetMethods( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic )
					.Where( m => m.Name == methodName ).ToArray();
				MethodInfo withArg = methods.FirstOrDefault( m => m.GetParameters().Length == 1 && ( value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType( value ) ) );
				MethodInfo noArg = methods.FirstOrDefault( m => m.GetParameters().Length == 0 );
				try
				{
					if( withArg != null && args.Length > 0 ) withArg.Invoke( mb, new[] { value } );
					else if( noArg != null ) noArg.Invoke( mb, null );
				}
				catch( TargetInvocationException e )
				{
					Debug.LogError( e.InnerException );
				}
			}
		}
	}
}

public class PhotonHandler : MonoBehaviour
{
	void Update()
	{
		PhotonNetwork.Update();
	}
}
