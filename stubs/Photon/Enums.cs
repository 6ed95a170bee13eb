// Stand-in for PUN classic's enums (global namespace).
public enum CloudRegionCode
{
	eu = 0,
	us = 1,
	asia = 2,
	jp = 3,
	none = 4,
	au = 5,
	usw = 6,
	sa = 7,
	cae = 8,
	kr = 9,
	@in = 10,
	ru = 11,
	rue = 12,
}

public enum ConnectionState
{
	Disconnected,
	Connecting,
	Connected,
	Disconnecting,
	InitializingApplication,
}

public enum DisconnectCause
{
	ExceptionOnConnect,
	DisconnectByServerLogic,
}

/// <summary>
/// Only Default here; PUN also has SqlLobby and AsyncRandomLobby.
/// </summary>
public enum LobbyType : byte
{
	Default = 0,
}

public enum EventCaching : byte
{
	DoNotCache = 0,
}

public enum ReceiverGroup : byte
{
	Others = 0,
	All = 1,
	MasterClient = 2,
}

public enum CustomAuthenticationType : byte
{
	Custom = 0,
	Steam = 1,
	None = byte.MaxValue,
}
