// Stand-in for PUN classic's RoomInfo, Room and PhotonPlayer (global namespace).
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class RoomInfo
{
	public string Name { get; internal set; }
	public Hashtable CustomProperties { get; internal set; } = new Hashtable();
	public int PlayerCount { get; internal set; }
	public byte MaxPlayers { get; internal set; }
	public bool removedFromList { get; internal set; }
}

/// <summary>
/// PlayerCount of a Room is a stored number that PhotonNetwork keeps up to date; PUN's Room reads
/// it from the player list.
/// </summary>
public class Room : RoomInfo
{
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal int masterClientId;

	public void SetCustomProperties( Hashtable propertiesToSet )
	{
		PhotonNetwork.SetRoomProperties( this, propertiesToSet );
	}
}

public class PhotonPlayer
{
	public int ID { get; internal set; }
	public string NickName { get; internal set; }
	public string UserId { get; internal set; }
	public bool IsLocal { get; internal set; }

	public override string ToString()
	{
		return string.Format( "#{0:00} '{1}'", ID, NickName );
	}
}
