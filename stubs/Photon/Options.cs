// Stand-in for PUN classic's option and lobby classes (global namespace).
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class TypedLobby
{
	public static readonly TypedLobby Default = new TypedLobby( "", LobbyType.Default );

	public string Name;
	public LobbyType Type;

	public TypedLobby( string name, LobbyType type )
	{
		Name = name;
		Type = type;
	}
}

public class TypedLobbyInfo : TypedLobby
{
	public int PlayerCount;
	public int RoomCount;

	public TypedLobbyInfo( string name, LobbyType type ) : base( name, type ) { }

	public override string ToString()
	{
		return string.Format( "TypedLobbyInfo '{0}'[{1}] rooms: {2} players: {3}", Name, Type, RoomCount, PlayerCount );
	}
}

public class RoomOptions
{
	public byte MaxPlayers;
	public bool PublishUserId;
	public bool IsVisible = true;
	public Hashtable CustomRoomProperties;
	public string[] CustomRoomPropertiesForLobby = new string[0];
}

public class RaiseEventOptions
{
	public EventCaching CachingOption;
	public ReceiverGroup Receivers;
	public int[] TargetActors;
}

public class AuthenticationValues
{
	readonly Dictionary<string, string> m_parameters = new Dictionary<string, string>();

	public string UserId { get; set; }
	public CustomAuthenticationType AuthType { get; set; } = CustomAuthenticationType.None;

	/// <summary>
	/// Parameters are only kept in this dictionary. PUN adds each one, URL-escaped, to the
	/// AuthGetParameters query string that it sends to the server.
	/// </summary>
	public void AddAuthParameter( string key, string value )
	{
		m_parameters[key] = value;
	}
}

public class ServerSettings : UnityEngine.ScriptableObject
{
	public enum HostingOption
	{
		NotSet = 0,
		PhotonCloud = 1,
		SelfHosted = 2,
		OfflineMode = 3,
		BestRegion = 4,
	}

	public string AppID = "";
	public bool JoinLobby;
	public CloudRegionCode PreferredRegion = CloudRegionCode.none;
	public HostingOption HostType = HostingOption.NotSet;
	public string ServerAddress = "";

	/// <summary>
	/// Clears only the in-memory best region. PUN removes the best region that it keeps in
	/// PlayerPrefs.
	/// </summary>
	public static void ResetBestRegionCodeInPreferences()
	{
		PhotonNetwork.networkingPeer.bestRegion = CloudRegionCode.none;
	}
}

public class Region
{
	public CloudRegionCode Code;
	public int Ping;
}

public class NetworkingPeer
{
	public int maxSimultaneouslyPingRegions = 2;
	public List<Region> AvailableRegions = new List<Region>();
	internal CloudRegionCode bestRegion = CloudRegionCode.none;
}
