// Stand-in for the Photon servers' lobby: one file per open room in $PHOTON_STANDIN_DIR, shared by every run on the machine.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.Json;
using ExitGames.Client.Photon;

public static class PhotonStandInLobby
{
	public class RoomFile
	{
		public string name { get; set; }
		public string lobby { get; set; } = "";
		public byte lobbyType { get; set; }
		public byte maxPlayers { get; set; }
		public string[] lobbyProperties { get; set; } = new string[0];
		public List<Property> properties { get; set; } = new List<Property>();
		public int master { get; set; }
		public int nextActor { get; set; } = 1;
		public List<PlayerEntry> players { get; set; } = new List<PlayerEntry>();
	}

	public class Property
	{
		public string key { get; set; }
		public TypeCode type { get; set; }
		public string value { get; set; }
	}

	public class PlayerEntry
	{
		public int id { get; set; }
		public string name { get; set; }
		public string userId { get; set; }
		public int pid { get; set; }
	}

	public static string directory
	{
		get
		{
			string dir = Environment.GetEnvironmentVariable( "PHOTON_STANDIN_DIR" );
			return string.IsNullOrEmpty( dir ) ? Path.Combine( Path.GetTempPath(), "photon-standin" ) : dir;
		}
	}

	static string RoomPath( string server, string room )
	{
		return Path.Combine( directory, server, Uri.EscapeDataString( room ) + ".json" );
	}

	public static RoomFile Load( string server, string room )
	{
		return Read( RoomPath( server, room ) );
	}

	public static List<RoomFile> LoadAll( string server )
	{
		var result = new List<RoomFile>();
		string dir = Path.Combine( directory, server );
		if( !Directory.Exists( dir ) ) return result;
		foreach( string path in Directory.GetFiles( dir, "*.json" ) )
		{
			RoomFile room = Read( path );
			if( room != null ) result.Add( room );
		}
		return result;
	}

	public static void Save( string server, RoomFile room )
	{
		string path = RoomPath( server, room.name );
		Directory.CreateDirectory( Path.GetDirectoryName( path ) );
		string tmp = path + "." + Environment.ProcessId + ".tmp";
		File.WriteAllText( tmp, JsonSerializer.Serialize( room ) );
		File.Move( tmp, path, true );
	}

	public static void Delete( string server, string room )
	{
		File.Delete( RoomPath( server, room ) );
	}

	// A room keeps only the players whose run is still going; a room left empty is closed.
	static RoomFile Read( string path )
	{
		RoomFile room;
		try
		{
			room = JsonSerializer.Deserialize<RoomFile>( File.ReadAllText( path ) );
		}
		catch( IOException )
		{
			return null;
		}
		if( room.players.RemoveAll( p => !IsRunning( p.pid ) ) == 0 ) return room;
		if( room.players.Count == 0 )
		{
			File.Delete( path );
			return null;
		}
		if( !room.players.Exists( p => p.id == room.master ) ) room.master = room.players[0].id;
		string tmp = path + "." + Environment.ProcessId + ".tmp";
		File.WriteAllText( tmp, JsonSerializer.Serialize( room ) );
		File.Move( tmp, path, true );
		return room;
	}

	static bool IsRunning( int pid )
	{
		try
		{
			using( Process p = Process.GetProcessById( pid ) ) return !p.HasExited;
		}
		catch( ArgumentException )
		{
			return false;
		}
	}

	public static Hashtable GetProperties( RoomFile room, bool lobbyOnly )
	{
		var result = new Hashtable();
		foreach( Property p in room.properties )
		{
			if( !lobbyOnly || Array.IndexOf( room.lobbyProperties, p.key ) >= 0 )
				result[p.key] = Convert.ChangeType( p.value, p.type, CultureInfo.InvariantCulture );
		}
		return result;
	}

	/// <summary>
	/// Keys are stored as strings and values through their TypeCode, so an int key 1 reads back as
	/// "1" and an array or Hashtable value as its type name string; Photon keeps keys and values as
	/// sent.
	/// </summary>
	public static void SetProperties( RoomFile room, Hashtable properties )
	{
		if( properties == null ) return;
		foreach( var kv in properties )
		{
			string key = kv.Key.ToString();
			room.properties.RemoveAll( p => p.key == key );
			if( kv.Value == null ) continue;
			room.properties.Add( new Property
			{
				key = key,
				type = Convert.GetTypeCode( kv.Value ),
				value = Convert.ToString( kv.Value, CultureInfo.InvariantCulture )
			} );
		}
	}
}
