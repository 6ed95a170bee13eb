/*
 * Wraps the Photon networking client for co-op play: it connects offline, over LAN or to the
 * cloud, creates, lists and joins password-protected rooms, and moves game events between players.
 * Outgoing events queue in m_toSendEvents. ProcessEvents delivers the ones meant for this client
 * and stages the rest, and SendEvents packs each run of events with the same target into one byte
 * stream, compressing it when that helps. Incoming streams are unpacked into m_receivedEvents,
 * which callers drain with PeekEvent and PopEvent. Photon reports connection, lobby and room
 * changes through the On… message methods, which finish the pending connect, create or join
 * callbacks and raise this class's events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Coop;
using ExitGames.Client.Photon;
using rpg.game;
using pellavel;
using pellavel.crypto;
using pellavel.unity;
using UnityEngine;
using Platform = pellavel.unity.Platform;
using Array = pellavel.utils.Array;

namespace rpg
{
    /// <summary>
    /// Attached to a GameObject and kept across scene loads; Init must run before connecting so
    /// Photon's event and message callbacks reach this instance.
    /// </summary>
    public class PUNServer : MonoBehaviour
    {

        /// <summary>
        /// Cloud rooms are created in this typed lobby and cloud clients join the same one in
        /// OnConnectedToMaster, so they see each other's rooms; LAN uses the default lobby on both
        /// sides.
        /// </summary>
        static readonly TypedLobby LOBBY = new TypedLobby("shared", LobbyType.Default);
        /// <summary>
        /// Rooms announcing a game version below this are never reported as joinable by
        /// Game.canJoin.
        /// </summary>
        static readonly GameVersion MIN_NET_GAME_VERSION = new GameVersion("1.0.7");

        const string APPLICATION_ID = "YOUR_PHOTON_APP_ID";

        public bool connecting
        {
            get
            {
                return PhotonNetwork.connecting;
            }
        }

        public bool connected
        {
            get
            {
                return PhotonNetwork.connected;
            }
        }

        public bool disconnected
        {
            get
            {
                // True only in the Disconnected state, so a connection that is still being set up
                // counts neither as connected nor as disconnected; Connect refuses to start unless
                // this is true.
                return PhotonNetwork.connectionState == ConnectionState.Disconnected;
            }
        }

        public bool offlineMode
        {
            get
            {
                return PhotonNetwork.offlineMode;
            }
        }

        /// <summary>
        /// True after Connect with Lan or Cloud, false for offline; Clear resets it when a
        /// disconnect completes.
        /// </summary>
        public bool isCoop { get; private set; }

        public bool isMaster
        {
            get
            {
                // A client that joined someone else's room has m_joined set, so it never counts as
                // master here, even if Photon later hands it the master-client role after the host
                // leaves.
                return PhotonNetwork.isMasterClient && !m_joined;
            }
        }

        public bool inGame
        {
            get
            {
                // Once the master client has switched, the session stops counting as in-game, even
                // while Photon still reports the room.
                return PhotonNetwork.inRoom && !m_masterDisconnected;
            }
        }

        public string playerID { get; private set; }

        public string playerName
        {
            get
            {
                return PhotonNetwork.playerName;
            }
        }

        public int masterID
        {
            get
            {
                return PhotonNetwork.masterClient.ID;
            }
        }

        public int photonPlayerID
        {
            get
            {
                return PhotonNetwork.player.ID;
            }
        }

        public PhotonPlayer photonPlayer
        {
            get
            {
                return PhotonNetwork.player;
            }
        }

        public bool lanMode
        {
            get
            {
                return m_connectionType == ConnectionType.Lan;
            }
        }

        public bool onlineMode
        {
            get
            {
                return m_connectionType == ConnectionType.Cloud;
            }
        }

        public bool needFriendList
        {
            get
            {
                return false;
            }
        }

        public CloudRegionCode region
        {
            get
            {
                return PhotonNetwork.CloudRegion;
            }
        }

        public int ping
        {
            get
            {
                return PhotonNetwork.GetPing();
            }
        }

        public bool badConnection
        {
            get
            {
                // Ping is in milliseconds, so anything over 200 counts as bad.
                return ping > 200;
            }
        }

        public event Action onConnected;
        public event Action onDisconnected;
        public event Action onJoinedRoom;
        public event Action onLeftRoom;
        public event Action onMasterDisconnected;
        public event Action onGameListUpdated;
        public event Action<int> onPlayerConnected;
        public event Action<int> onPlayerDisconnected;

        /// <summary>
        /// Events received from the network or delivered locally, in arrival order, waiting for
        /// PopEvent.
        /// </summary>
        Queue<Event> m_receivedEvents = new Queue<Event>(100);
        /// <summary>
        /// Filled by the SendEvent overloads; ProcessEvents swaps it with m_sendingEvents so events
        /// queued while one batch is processed land in the other list.
        /// </summary>
        List<ServerEvent> m_toSendEvents = new List<ServerEvent>(100);
        List<ServerEvent> m_sendingEvents = new List<ServerEvent>(100);
        /// <summary>
        /// Rebuilt from scratch on every room list update; JoinGame and CheckPassword look rooms up
        /// only here.
        /// </summary>
        List<Game> m_currentGames = new List<Game>();
        /// <summary>
        /// Photon IDs of other players, added on connect and removed after the disconnect event;
        /// RaiseMergedEvents skips sending when the master has none.
        /// </summary>
        List<int> m_otherPlayers = new List<int>();

        string m_gameVersion;

        /// <summary>
        /// Pending callbacks for an operation in progress; a non-null value blocks a second create
        /// or join and is cleared by the matching success or failure message.
        /// </summary>
        ActionParams m_connectParams;
        ActionParams m_joinGameParams;
        ActionParams m_createGameParams;

        ConnectionType m_connectionType;

        /// <summary>
        /// True when this client joined a room hosted by another player; see isMaster.
        /// </summary>
        bool m_joined;
        bool m_masterDisconnected;
        /// <summary>
        /// Real time of the last room property refresh in ManualUpdate.
        /// </summary>
        double m_lastRoomPingTime;

        GameDifficulty gameDifficulty { get; set; }

        /// <summary>
        /// Hero levels published to the lobby; ManualUpdate packs up to four of them, one byte
        /// each.
        /// </summary>
        int[] heroLevels { get; set; }

        public bool friendlyKick { get; private set; }

        /// <summary>
        /// Events waiting for SendEvents; they stay here across ProcessEvents calls until
        /// SendEvents sends and clears them.
        /// </summary>
        List<ServerEvent> m_gameEventsToMerge = new List<ServerEvent>(100);
        List<ServerEvent> m_mergedEvents = new List<ServerEvent>(100);

        /// <summary>
        /// 1 MiB scratch buffer that receives both compressed output when sending and decompressed
        /// input when receiving.
        /// </summary>
        byte[] m_buffer = new byte[1048576];
        ByteStreamBuffer m_streamBuffer = new ByteStreamBuffer(1048576);

        const bool SQL_LOBBY = false;
        const float ROOM_PROPERTIES_UPDATE_INTERVAL = 60f;

        /// <summary>
        /// Short keys for room custom properties; CreateGame, ManualUpdate and
        /// OnReceivedRoomListUpdate must use the same keys and value types, or listed rooms lose
        /// those fields.
        /// </summary>
        const string playerIDPropertyName = "C0";
        const string gameNamePropertyName = "gn";
        const string playerNamePropertyName = "pn";
        const string passwordPropertyName = "pw";
        const string pingPropertyName = "pi";
        const string regionPropertyName = "re";
        const string difficultyPropertyName = "gd";
        const string heroLevelsPropertyName = "hl";
        const string gameVersionPropertyName = "gv";
        const string friendlyKickPropertyName = "fkick";
        const string platformPropertyName = "platform";
        const string dataPropertyName = "data";

        void Awake()
        {
            // Keeps this component and its Photon callbacks alive across scene loads.
            DontDestroyOnLoad(this);
        }

        public void Init(string gameVersion)
        {
            m_gameVersion = gameVersion;
            PhotonNetwork.OverrideBestCloudServer(CloudRegionCode.none);
            // Every Photon event goes through OnEvent with gameEventCode left at 0; the real codes
            // of custom events travel inside the event array payload.
            PhotonNetwork.OnEventCall += (eventCode, content, senderID) =>
            {
                OnEvent((Events)eventCode, content, senderID);
            };
            // Photon sends its callback messages, such as OnConnectedToMaster, only to this
            // GameObject, which is how the private On… methods below get called.
            PhotonNetwork.SendMonoMessageTargets = new HashSet<GameObject>
            {
                gameObject
            };
        }

        public void SetPlayerID(string playerID)
        {
            // The stored ID carries a fixed prefix; OnConnectedToMaster may later replace it with
            // the UserId held by the authentication values.
            this.playerID = "steam" + playerID;
        }

        public void SetPlayerName(string playerName)
        {
            PhotonNetwork.playerName = playerName;
        }

        public void ForceUpdateRoomParams()
        {
            // Moves the last refresh time back one full interval, so the next ManualUpdate call
            // refreshes the room properties right away whenever real time is at least zero.
            m_lastRoomPingTime = -ROOM_PROPERTIES_UPDATE_INTERVAL;
        }

        public string GetCurrentRegionName()
        {
            return GetRegionName(region);
        }

        public CloudRegionCode[] GetAvailableRegions()
        {
            // The same twelve regions that GetRegion and GetRegionName translate to and from
            // display names.
            return new List<CloudRegionCode> {
                CloudRegionCode.us,
                CloudRegionCode.usw,
                CloudRegionCode.eu,
                CloudRegionCode.ru,
                CloudRegionCode.rue,
                CloudRegionCode.asia,
                CloudRegionCode.jp,
                CloudRegionCode.kr,
                CloudRegionCode.au,
                CloudRegionCode.sa,
                CloudRegionCode.@in,
                CloudRegionCode.cae,
            }.ToArray();
        }

        public bool ConnectOffline()
        {
            return Connect(ConnectionType.Offline, "");
        }

        public bool Connect(ConnectionType connectionType, string token, CloudRegionCode region = CloudRegionCode.none, Action onSuccess = null, Action onFailed = null)
        {
            // Only one connection attempt at a time: while connecting or connected this returns
            // false and nothing changes.
            if (!disconnected)
            {
                return false;
            }
            m_connectionType = connectionType;
            isCoop = connectionType != ConnectionType.Offline;
            // The caller's callbacks are wrapped so they run on the game thread;
            // OnConnectedToMaster or OnConnectionFail invokes one of them and drops the params.
            m_connectParams = new ActionParams
            {
                onSuccess = () => CallCallback(onSuccess),
                onFailed = () => CallCallback(onFailed)
            };
            // Builds a fresh settings object for each attempt instead of using a settings asset,
            // and leaves automatic lobby joining off because OnConnectedToMaster joins the lobby
            // itself.
            var settings = ScriptableObject.CreateInstance<ServerSettings>();
            settings.AppID = APPLICATION_ID;
            settings.JoinLobby = false;
            settings.PreferredRegion = CloudRegionCode.none;
            switch (connectionType)
            {
                case ConnectionType.Offline:
                    settings.HostType = ServerSettings.HostingOption.OfflineMode;
                    break;
                case ConnectionType.Lan:
                    settings.HostType = ServerSettings.HostingOption.SelfHosted;
                    break;
                case ConnectionType.Cloud:
                    // With no region given, the stored best region is reset so Photon pings the
                    // regions again and picks one; otherwise the given region is used directly.
                    if (region == CloudRegionCode.none)
                    {
                        ServerSettings.ResetBestRegionCodeInPreferences();
                        settings.HostType = ServerSettings.HostingOption.BestRegion;
                    }
                    else
                    {
                        settings.HostType = ServerSettings.HostingOption.PhotonCloud;
                        settings.PreferredRegion = region;
                    }
                    // Authentication values are set only for cloud connections; the token goes in
                    // as a ticket parameter for the library's Steam authentication type, and
                    // UserId is whatever playerID holds at this point.
                    var auth = new AuthenticationValues
                    {
                        UserId = playerID,
                        AuthType = CustomAuthenticationType.Steam
                    };
                    auth.AddAuthParameter("ticket", token);
                    PhotonNetwork.AuthValues = auth;
                    break;
            }
            settings.ServerAddress = "";
            PhotonNetwork.networkingPeer.maxSimultaneouslyPingRegions = 20;
            PhotonNetwork.PhotonServerSettings = settings;
            var result = PhotonNetwork.ConnectUsingSettings("universal");
            // When Photon refuses to start, no callback will follow, so the pending params are
            // dropped and the caller gets false.
            if (!result)
                m_connectParams = null;
            return result;
        }

        public void Disconnect(Action onDisconnected)
        {
            // Already disconnected: the callback is still scheduled on the game thread, but Clear
            // does not run.
            if (disconnected)
            {
                CallCallback(onDisconnected);
                return;
            }

            Action handler = null;
            // One-shot handler: it subscribes to onDisconnected, and on the game thread it
            // unsubscribes itself, resets state with Clear and then calls the caller.
            // OnConnectionFail also raises onDisconnected, so a failed connection completes this
            // as well.
            handler = () =>
            {
                CallCallback(() =>
                {
                    this.onDisconnected -= handler;
                    Clear();
                    if (onDisconnected != null)
                    {
                        onDisconnected();
                    }
                });
            };
            this.onDisconnected += handler;
            PhotonNetwork.Disconnect();
        }

        void Clear()
        {
            // Resets session flags, pending callbacks, queued events, the room list and the player
            // list.
            isCoop = false;
            m_joined = false;
            m_masterDisconnected = false;
            m_connectParams = null;
            m_createGameParams = null;
            m_joinGameParams = null;
            m_receivedEvents.Clear();
            m_toSendEvents.Clear();
            m_sendingEvents.Clear();
            m_currentGames.Clear();
            m_otherPlayers.Clear();
        }

        public bool CreateGame(string gameName, string password, GameDifficulty difficulty, int heroLevel, bool friendlyKick, Action onSuccess = null, Action onFailed = null)
        {
            // Refused while not connected or while another create is pending; the implicit bool on
            // ActionParams is a null check.
            if (!connected || m_createGameParams)
            {
                return false;
            }
            m_createGameParams = new ActionParams();
            m_createGameParams.onSuccess = onSuccess;
            m_createGameParams.onFailed = onFailed;
            // A single hero level is published as the raw int, which is the same value
            // ManualUpdate's packing gives for a one-element array, as long as the level fits in
            // one byte.
            heroLevels = new int[] { heroLevel };
            gameDifficulty = difficulty;
            this.friendlyKick = friendlyKick;
            // An empty or null password publishes an empty string, which Game.needPassword reads
            // as no password; anything else is stored only as a Base64 MD5 hash, the form that
            // JoinGame and CheckPassword compare against.
            var encPassword = string.IsNullOrEmpty(password) ? "" : MD5.Compute_Base64(password);
            // Room name is the player ID, a bar and the last 12 hex digits of a new GUID;
            // Substring(24) of the 36-character hyphenated GUID string leaves just its last group.
            var roomId = playerID + "|" + Guid.NewGuid().ToString().Substring(24);
            var roomOptions = new RoomOptions
                {
                    MaxPlayers = 4,
                    PublishUserId = false,
                    IsVisible = true,
                    CustomRoomProperties = new Hashtable()
                    {
                        { playerIDPropertyName, playerID },
                        { gameNamePropertyName, gameName},
                        { playerNamePropertyName, playerName},
                        { passwordPropertyName, encPassword },
                        { regionPropertyName, (byte)PhotonNetwork.CloudRegion },
                        { pingPropertyName, ping},
                        { difficultyPropertyName, (byte)difficulty},
                        { heroLevelsPropertyName, heroLevel},
                        { gameVersionPropertyName, m_gameVersion },
                        { friendlyKickPropertyName, friendlyKick },
                        { platformPropertyName, Platform.name},
                    },
                };
            // Only these nine keys are visible to clients in the lobby; friendly kick and platform
            // are set on the room but are seen only by players inside it.
            roomOptions.CustomRoomPropertiesForLobby = new string[] {
                playerIDPropertyName,
                gameNamePropertyName,
                playerNamePropertyName,
                passwordPropertyName,
                regionPropertyName,
                pingPropertyName,
                difficultyPropertyName,
                heroLevelsPropertyName,
                gameVersionPropertyName,
            };
            // The lobby choice must match the one joined in OnConnectedToMaster, or the room will
            // not appear in other clients' lists.
            var result = PhotonNetwork.CreateRoom(roomId, roomOptions, lanMode ? TypedLobby.Default : LOBBY);
            if (!result)
                m_createGameParams = null;
            return result;
        }

        public bool CreateGameOffline()
        {
            // Used for offline play; it sets no pending callbacks and no room properties.
            return PhotonNetwork.CreateRoom("offline");
        }

        public bool CheckPassword(string gameID, string password)
        {
            var game = m_currentGames.FirstOrDefault(g => g.gameID == gameID);
            // False for an unknown ID; a room without a password accepts any input, otherwise the
            // hash of the input must equal the published hash.
            return game != null && (!game.needPassword || game.pw == ComputeHash(password));
        }

        public bool JoinGame(string gameID, string password, Action onSuccess = null, Action onFailed = null)
        {
            if (!connected || m_joinGameParams)
            {
                return false;
            }
            RoomInfo room = null;
            // Only rooms from the last lobby list can be joined; if several entries share the ID,
            // the first one whose password matches is used.
            foreach (var game in m_currentGames)
            {
                if (game.gameID == gameID)
                {
                    if (!game.needPassword || game.pw == ComputeHash(password))
                    {
                        room = game.room;
                        break;
                    }
                }
            }
            // Unknown room or wrong password: returns false without contacting Photon and without
            // setting pending callbacks.
            if (room == null)
            {
                return false;
            }
            m_joinGameParams = new ActionParams();
            m_joinGameParams.onSuccess = onSuccess;
            m_joinGameParams.onFailed = onFailed;
            // Unlike Connect, these callbacks are not wrapped and run directly inside OnJoinedRoom
            // or OnPhotonJoinRoomFailed.
            var result = PhotonNetwork.JoinRoom(room.Name);
            if (!result)
                m_joinGameParams = null;
            return result;
        }

        public GameData GetCurrentRoomGameData()
        {
            // Null outside a room; the gameID is the room name, which for rooms from CreateGame
            // embeds the host's player ID.
            return PhotonNetwork.inRoom ? new GameData
            {
                gameID = PhotonNetwork.room.Name,
                gameVersion = m_gameVersion,
                region = GetCurrentRegionName()
            } : null;
        }

        /// <summary>
        /// Returns a snapshot array, so later room list updates do not change what the caller
        /// holds.
        /// </summary>
        public IGame[] GetGameList()
        {
            return m_currentGames.ToArray();
        }

        public void UpdateCurrentGames(string[] friendList)
        {
        }

        public void UpdateCurrentGameParams(GameDifficulty difficulty, int[] heroLevels)
        {
            // Only stored here; the lobby sees the new values at the next periodic refresh in
            // ManualUpdate or after ForceUpdateRoomParams.
            this.gameDifficulty = difficulty;
            this.heroLevels = heroLevels;
        }

        public void SetFriendlyKick(bool friendlyKick)
        {
            // Only the master writes this property; other clients pick it up in
            // OnPhotonCustomRoomPropertiesChanged.
            if (!isMaster || this.friendlyKick == friendlyKick)
            {
                return;
            }
            this.friendlyKick = friendlyKick;
            SetCustomRoomProperty(friendlyKickPropertyName, friendlyKick);
        }

        public void SetRoomCustomData(string customData)
        {
            if (!isMaster)
            {
                return;
            }
            SetCustomRoomProperty(dataPropertyName, customData);
        }

        /// <summary>
        /// Sends one property change for the current room; an empty key or being outside a room
        /// makes it do nothing.
        /// </summary>
        void SetCustomRoomProperty<T>(string propName, T value)
        {
            if (string.IsNullOrEmpty(propName) || !PhotonNetwork.inRoom)
            {
                return;
            }
            var room = PhotonNetwork.room;
            var roomProps = new Hashtable()
            {
                {propName, value},
            };
            room.SetCustomProperties(roomProps);
        }

        public void ManualUpdate()
        {
            if (isMaster && PhotonNetwork.inRoom)
            {
                var realTime = GameTime.realTime;
                // Refreshes at most once per 60 seconds of real time; ForceUpdateRoomParams makes
                // the next call pass this check.
                if (m_lastRoomPingTime + ROOM_PROPERTIES_UPDATE_INTERVAL <= realTime)
                {
                    m_lastRoomPingTime = realTime;
                    int packedHeroLevels = 0;
                    if (heroLevels != null)
                    {
                        for (int i = 0; i < heroLevels.Length; ++i)
                        {
                            // Each level takes one byte, slot i at bits i*8: levels [5, 12] pack
                            // to 5 | (12 << 8) = 5 + 3072 = 3077. A level above 255 spills into
                            // the next slot, and only four slots fit in an int.
                            packedHeroLevels |= heroLevels[i] << (i * 8);
                        }
                    }
                    var room = PhotonNetwork.room;
                    var roomProps = new Hashtable()
                    {
                        {pingPropertyName, ping},
                        {difficultyPropertyName, (byte)gameDifficulty},
                        {heroLevelsPropertyName, packedHeroLevels},
                    };
                    room.SetCustomProperties(roomProps);
                }
            }
        }

        void CallCallback(Action callback)
        {
            if (callback != null)
            {
                // Null callbacks are skipped; others are handed to the game thread rather than run
                // on the calling thread.
                ThreadHelper.RunOnGameThread(callback);
            }
        }

        public static CloudRegionCode GetRegion(string regionName)
        {
            // Reverse of GetRegionName for the twelve named regions; any other text gives
            // CloudRegionCode.none.
            switch (regionName)
            {
                case "RU": return CloudRegionCode.ru;
                case "RU(east)": return CloudRegionCode.rue;
                case "EU": return CloudRegionCode.eu;
                case "US": return CloudRegionCode.us;
                case "Asia": return CloudRegionCode.asia;
                case "Japan": return CloudRegionCode.jp;
                case "Australia": return CloudRegionCode.au;
                case "US(west)": return CloudRegionCode.usw;
                case "South America": return CloudRegionCode.sa;
                case "Korea": return CloudRegionCode.kr;
                case "India": return CloudRegionCode.@in;
                case "Canada(east)": return CloudRegionCode.cae;
                default: return CloudRegionCode.none;
            }
        }

        public static string GetRegionName(CloudRegionCode region)
        {
            switch (region)
            {
                case CloudRegionCode.ru: return "RU";
                case CloudRegionCode.rue: return "RU(east)";
                case CloudRegionCode.eu: return "EU";
                case CloudRegionCode.us: return "US";
                case CloudRegionCode.asia: return "Asia";
                case CloudRegionCode.jp: return "Japan";
                case CloudRegionCode.au: return "Australia";
                case CloudRegionCode.usw: return "US(west)";
                case CloudRegionCode.sa: return "South America";
                case CloudRegionCode.cae: return "Canada(east)";
                case CloudRegionCode.kr: return "Korea";
                case CloudRegionCode.@in: return "India";
                // none shows as a dash, and codes outside the twelve listed regions show as
                // "unknown".
                case CloudRegionCode.none: return "-";
                default: return "unknown";
            }
        }

        string ComputeHash(string value)
        {
            return MD5.Compute_Base64(value);
        }

        #region Photon events

        void OnConnectedToPhoton()
        {
        }

        void OnConnectedToMaster()
        {
            // When authentication values are set, playerID is replaced by their UserId.
            if (PhotonNetwork.AuthValues != null)
            {
                playerID = PhotonNetwork.AuthValues.UserId;
            }

            // Finishes a pending Connect: the success callback, which Connect wrapped for the game
            // thread, runs once and the params are dropped so a later reconnect cannot call it
            // again.
            if (m_connectParams)
            {
                if (m_connectParams.onSuccess != null)
                {
                    m_connectParams.onSuccess();
                }
                m_connectParams = null;
            }

            if (onConnected != null)
            {
                onConnected();
            }
            // The lobby has to be joined before Photon sends room lists, which
            // OnReceivedRoomListUpdate turns into the game list.
            if (lanMode)
                PhotonNetwork.JoinLobby();
            else
                PhotonNetwork.JoinLobby(LOBBY);
        }

        void OnFailedToConnectToPhoton(DisconnectCause cause)
        {
            OnConnectionFail();
        }

        void OnDisconnectedFromPhoton()
        {
            if (onDisconnected != null)
            {
                onDisconnected();
            }
        }

        void OnCustomAuthenticationFailed(string debugMessage)
        {
            OnConnectionFail();
        }

        void OnCustomAuthenticationFailed()
        {
            OnConnectionFail();
        }

        void OnCustomAuthenticationResponse(Dictionary<string, object> data)
        {

        }

        /// <summary>
        /// Connection failures, authentication failures and lost connections all end in the
        /// parameterless overload below.
        /// </summary>
        void OnConnectionFail(DisconnectCause cause)
        {
            OnConnectionFail();
        }

        void OnConnectionFail()
        {
            // A failure during Connect calls its onFailed once; after that, onDisconnected is
            // raised as well, and a pending Disconnect completes through it.
            if (m_connectParams)
            {
                if (m_connectParams.onFailed != null)
                {
                    m_connectParams.onFailed();
                }
                m_connectParams = null;
            }

            if (onDisconnected != null)
            {
                onDisconnected();
            }
        }

        void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
        {
            // The player is tracked before handlers run, so they already see it in m_otherPlayers;
            // handler exceptions are logged and not passed back to Photon.
            m_otherPlayers.Add(newPlayer.ID);
            try
            {
                if (onPlayerConnected != null)
                {
                    onPlayerConnected(newPlayer.ID);
                }
            }
            catch (Exception ex)
            {
                LOG.ExceptionF(ex, "{0}.OnPhotonPlayerConnected: player={1}", GetType().Name, newPlayer.ID);
            }
        }

        void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
            // Handlers run while the player is still in m_otherPlayers; it is removed afterwards
            // even if a handler throws.
            try
            {
                if (onPlayerDisconnected != null)
                {
                    onPlayerDisconnected(otherPlayer.ID);
                }
            }
            catch (Exception ex)
            {
                LOG.ExceptionF(ex, "{0}.OnPhotonPlayerDisconnected: player={1}", GetType().Name, otherPlayer.ID);
            }

            m_otherPlayers.Remove(otherPlayer.ID);
        }

        void OnPhotonRandomJoinFailed(object[] codeAndMsg)
        {
        }

        void OnMasterClientSwitched()
        {
            // Sticky until Clear: inGame becomes false for the rest of this session.
            m_masterDisconnected = true;
            if (onMasterDisconnected != null)
            {
                onMasterDisconnected();
            }
        }

        void OnPhotonMaxCccuReached()
        {
        }

        void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
        {
            Debug.LogFormat("OnPhotonPlayerPropertiesChanged:{0}", playerAndUpdatedProps);
        }

        void OnUpdatedFriendList()
        {

        }

        void OnOwnershipRequest(object[] viewAndPlayer)
        {
            var view = viewAndPlayer[0] as PhotonView;
            var requestingPlayer = viewAndPlayer[1] as PhotonPlayer;
            // The implicit Unity object check also rejects destroyed views; a request is granted
            // whenever both a view and a player are present.
            if (!view || requestingPlayer == null)
            {
                return;
            }

            view.TransferOwnership(requestingPlayer);
        }

        void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer)
        {

        }

        void OnOwnershipTransfered(object[] viewAndPlayers)
        {

        }

        #region Lobby callbacks

        void OnJoinedLobby()
        {
        }

        void OnLeftLobby()
        {
        }

        void OnLobbyStatisticsUpdate()
        {
            Debug.LogFormat("OnLobbyStatisticsUpdate count={0}", PhotonNetwork.LobbyStatistics.Count);
            PhotonNetwork.LobbyStatistics.ForEach(i => Debug.Log(i.ToString()));
        }

        void OnCreatedRoom()
        {
            // The creator is the master client; OnJoinedRoom also leaves m_joined false for it,
            // because it checks the same master flag.
            m_joined = false;
            if (m_createGameParams)
            {
                if (m_createGameParams.onSuccess != null)
                {
                    m_createGameParams.onSuccess();
                }
                m_createGameParams = null;
            }
        }

        void OnPhotonCreateRoomFailed(object[] codeAndMsg)
        {
            if (m_createGameParams)
            {
                if (m_createGameParams.onFailed != null)
                {
                    m_createGameParams.onFailed();
                }
                m_createGameParams = null;
            }
        }

        void OnJoinedRoom()
        {
            // Only a client that is not master after joining counts as a joiner.
            m_joined = !PhotonNetwork.isMasterClient;
            if (m_joinGameParams)
            {
                if (m_joinGameParams.onSuccess != null)
                {
                    m_joinGameParams.onSuccess();
                }
                m_joinGameParams = null;
            }

            if (onJoinedRoom != null)
            {
                onJoinedRoom();
            }

            // Reports the room's player count at the moment of joining.
            STAT.OnJoinedCoopGame(PhotonNetwork.playerList.Length);
        }

        void OnPhotonJoinRoomFailed(object[] codeAndMsg)
        {
            m_joined = false;
            if (m_joinGameParams)
            {
                if (m_joinGameParams.onFailed != null)
                {
                    m_joinGameParams.onFailed();
                }
                m_joinGameParams = null;
            }
        }

        void OnLeftRoom()
        {
            m_joined = false;
            if (onLeftRoom != null)
            {
                onLeftRoom();
            }
            Debug.LogError("OnLeftRoom");
        }

        void OnReceivedRoomListUpdate()
        {
            var rooms = PhotonNetwork.GetRoomList();
            Debug.LogFormat("OnReceivedRoomListUpdate count={0}", rooms.Length);

            // Rebuilt in full each time; rooms without a string game name are skipped, and every
            // other property falls back to a default when it is missing or of the wrong type.
            m_currentGames.Clear();
            var levelList = new List<int>(4);
            foreach (var game in PhotonNetwork.GetRoomList())
            {
                object oGameName;
                if (game.CustomProperties.TryGetValue(gameNamePropertyName, out oGameName) && oGameName is string)
                {
                    object obj;
                    string hostPlayerID = null;
                    string hostPlayerName = null;
                    string encPassword = null;
                    int gamePing = 0;
                    CloudRegionCode gameRegion = CloudRegionCode.none;
                    GameDifficulty gameDifficulty = GameDifficulty.Normal;
                    int[] heroLevels = null;
                    string gameVersion = null;

                    if (game.CustomProperties.TryGetValue(playerIDPropertyName, out obj))
                    {
                        hostPlayerID = obj as string;
                    }
                    if (game.CustomProperties.TryGetValue(playerNamePropertyName, out obj))
                    {
                        hostPlayerName = obj as string;
                    }
                    if (game.CustomProperties.TryGetValue(passwordPropertyName, out obj))
                    {
                        encPassword = obj as string;
                    }
                    if (game.CustomProperties.TryGetValue(pingPropertyName, out obj) && obj is int)
                    {
                        gamePing = (int)obj;
                    }
                    if (game.CustomProperties.TryGetValue(regionPropertyName, out obj) && obj is byte)
                    {
                        gameRegion = (CloudRegionCode)(byte)obj;
                    }
                    if (game.CustomProperties.TryGetValue(difficultyPropertyName, out obj) && obj is byte)
                    {
                        gameDifficulty = (GameDifficulty)(byte)obj;
                    }
                    if (game.CustomProperties.TryGetValue(heroLevelsPropertyName, out obj) && obj is int)
                    {
                        // Unpacks four one-byte slots and keeps the non-zero ones: 3077 gives 5,
                        // 12, 0, 0, so [5, 12]. If all slots are zero, heroLevels stays null
                        // rather than an empty array.
                        var packedHeroLevels = (int)obj;
                        levelList.Clear();
                        for (int i = 0; i < 4; ++i)
                        {
                            var level = (packedHeroLevels >> (i * 8)) & 0xff;
                            if (level > 0)
                            {
                                levelList.Add(level);
                            }
                        }
                        if (levelList.Count > 0)
                        {
                            heroLevels = levelList.ToArray();
                        }
                    }
                    if (game.CustomProperties.TryGetValue(gameVersionPropertyName, out obj))
                    {
                        gameVersion = obj as string;
                    }

                    m_currentGames.Add(new Game
                    {
                        gameName = (string)oGameName,
                        room = game,
                        ownerID = hostPlayerID,
                        ownerName = hostPlayerName,
                        pw = encPassword,
                        gameRegion = gameRegion,
                        gamePing = gamePing,
                        difficulty = gameDifficulty,
                        heroLevels = heroLevels,
                        gameVersion = new GameVersion(gameVersion),
                    });
                }
            }

            if (onGameListUpdated != null)
            {
                onGameListUpdated();
            }
        }

        void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
        {
            // The master owns the flag; only other clients copy the value the room sends.
            if (!isMaster)
            {
                object objFriendlyKick;
                if (propertiesThatChanged.TryGetValue(friendlyKickPropertyName, out objFriendlyKick) && objFriendlyKick is bool)
                {
                    friendlyKick = (bool)objFriendlyKick;
                }
            }
        }
#endregion

#endregion

        #region Send/receive events

        public Event PeekEvent()
        {
            // Returns null instead of throwing when the queue is empty.
            return m_receivedEvents.Count == 0 ? null : m_receivedEvents.Peek();
        }

        public Event PopEvent()
        {
            return m_receivedEvents.Count == 0 ? null : m_receivedEvents.Dequeue();
        }

        public void SendEvent(byte gameEventCode, ReceiverGroup group, int[] receivers = null)
        {
            SendEventInt(gameEventCode, null, group, receivers);
        }

        public void SendEvent(byte gameEventCode, byte[] data, ReceiverGroup group, int[] receivers = null)
        {
            SendEventInt(gameEventCode, data, group, receivers);
        }

        public void SendEvent(byte gameEventCode, string data, ReceiverGroup group, int[] receivers = null)
        {
            SendEventInt(gameEventCode, data, group, receivers);
        }

        public void SendEvent(byte gameEventCode, bool data, ReceiverGroup group, int[] receivers = null)
        {
            SendEventInt(gameEventCode, data, group, receivers);
        }

        public void SendEvent(byte gameEventCode, int data, ReceiverGroup group, int[] receivers = null)
        {
            SendEventInt(gameEventCode, data, group, receivers);
        }

        public void SendEvent(byte gameEventCode, int[] data, ReceiverGroup group, int[] receivers = null)
        {
            SendEventInt(gameEventCode, data, group, receivers);
        }

        public void SendEvent(byte gameEventCode, Position data, ReceiverGroup group, int[] receivers = null)
        {
            SendEventInt(gameEventCode, data, group, receivers);
        }

        /// <summary>
        /// Custom events are queued, not sent: ProcessEvents and SendEvents deliver them later.
        /// With receivers given, the group is skipped for local delivery and the event goes
        /// straight to those actors.
        /// </summary>
        void SendEventInt(byte gameEventCode, object data, ReceiverGroup group, int[] receivers = null)
        {
            var options = new RaiseEventOptions();
            options.CachingOption = EventCaching.DoNotCache;
            options.Receivers = (global::ReceiverGroup)group;
            options.TargetActors = receivers;
            m_toSendEvents.Add(new ServerEvent
            {
                eventType = Events.CustomEvent,
                gameEventCode = gameEventCode,
                eventContent = data,
                sendReliable = true,
                options = options,
            });
        }

        public void SendGameEvent(string receiver, QHEventType eventType, object data, int playerID)
        {
            // Only the master sends directly to one player's actor ID; Receivers stays at its
            // default and the target list decides who gets it.
            if (!isMaster)
            {
                return;
            }
            var options = new RaiseEventOptions();
            options.CachingOption = EventCaching.DoNotCache;
            options.TargetActors = new int[] { playerID };
            SendEvent(Events.GameEvent, new GameEvents.Event(receiver, eventType, data), options, eventType);
        }

        void SendGameEvent(ReceiverGroup group, string receiver, QHEventType eventType, object data)
        {
            var options = new RaiseEventOptions();
            options.CachingOption = EventCaching.DoNotCache;
            options.Receivers = (global::ReceiverGroup)group;
            SendEvent(Events.GameEvent, new GameEvents.Event(receiver, eventType, data), options, eventType);
        }

        void SendEvent(Events eventType, object data, RaiseEventOptions options, QHEventType qhEventType = QHEventType.Invalid)
        {
            m_toSendEvents.Add(new ServerEvent
            {
                eventType = eventType,
                eventContent = data,
                sendReliable = true,
                options = options,
                qhEventType = qhEventType
            });
        }

        public void ProcessEvents()
        {
            // Swaps the two lists so processing walks a stable list; events queued during
            // processing go into the emptied list and wait for the next call.
            var list = m_toSendEvents;
            m_toSendEvents = m_sendingEvents;
            m_sendingEvents = list;
            m_toSendEvents.Clear();

            var isMaster = this.isMaster;
            // Offline, every event is handled locally with sender 0: Others has nobody to reach
            // and is dropped, while All, Self and MasterClient are all this client.
            if (offlineMode)
            {
                foreach (var e in m_sendingEvents)
                {
                    try
                    {
                        switch ((ReceiverGroup)e.options.Receivers)
                        {
                            case ReceiverGroup.Others:
                                break;
                            case ReceiverGroup.All:
                            case ReceiverGroup.Self:
                            case ReceiverGroup.MasterClient:
                                OnEvent(e.eventType, e.eventContent, 0, e.gameEventCode);
                                break;
                            default:
                                LOG.ErrorF("{0}.ProcessEvents: invalid receiver group '{1}'", GetType().Name, (ReceiverGroup)e.options.Receivers);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LOG.ExceptionF(ex, "{0}.SendEvents: event={1}", GetType().Name, e.eventType);
                    }
                }
                m_sendingEvents.Clear();
            }
            else
            {
                // Checked once per call; without other players nothing is staged for sending, so
                // those events are dropped.
                var hasPlayers = PhotonNetwork.otherPlayers.Length > 0;
                foreach (var e in m_sendingEvents)
                {
                    try
                    {
                        // Group routing applies only to events without explicit target actors;
                        // targeted events skip local delivery and are always staged.
                        if (e.options.TargetActors == null)
                        {
                            switch ((ReceiverGroup)e.options.Receivers)
                            {
                                case ReceiverGroup.Others:
                                    break;
                                case ReceiverGroup.All:
                                    // Delivered here and then sent only to the others, so the
                                    // sender does not get its own event twice.
                                    OnEvent(e.eventType, e.eventContent, 0, e.gameEventCode);
                                    e.options.Receivers = global::ReceiverGroup.Others;
                                    break;
                                case ReceiverGroup.Self:
                                    OnEvent(e.eventType, e.eventContent, 0, e.gameEventCode);
                                    continue;
                                // The master handles these itself; any other client forwards them
                                // over the network.
                                case ReceiverGroup.MasterClient:
                                    if (isMaster)
                                    {
                                        OnEvent(e.eventType, e.eventContent, 0, e.gameEventCode);
                                        continue;
                                    }
                                    break;
                                default:
                                    LOG.ErrorF("{0}.ProcessEvents: invalid receiver group '{1}'", GetType().Name, (ReceiverGroup)e.options.Receivers);
                                    continue;
                            }
                        }
                        if (hasPlayers)
                        {
                            m_gameEventsToMerge.Add(e);
                        }
                    }
                    catch (Exception ex)
                    {
                        LOG.ExceptionF(ex, "{0}.SendEvents: event={1}", GetType().Name, e.eventType);
                    }
                }
                m_sendingEvents.Clear();
            }
        }

        public void SendEvents()
        {
            // Consecutive staged events that share receivers and targets are packed into one
            // network event; a change in either starts a new batch.
            if (m_gameEventsToMerge.Count == 0)
            {
                return;
            }
            try
            {
                m_mergedEvents.Clear();
                foreach (var evt in m_gameEventsToMerge)
                {
                    if (m_mergedEvents.Count == 0)
                    {
                        m_mergedEvents.Add(evt);
                        continue;
                    }
                    var mergedEvt = m_mergedEvents[0];
                    // Starts a new batch when the group differs, or when either side has target
                    // actors and the lists are not equal. Example: A and B for Others with no
                    // targets, then C targeted at [3], gives the batches [A, B] and [C].
                    if (mergedEvt.options.Receivers != evt.options.Receivers
                        || (mergedEvt.options.TargetActors != null || evt.options.TargetActors != null)
                        && !Array.ArraysEqual(mergedEvt.options.TargetActors, evt.options.TargetActors))
                    {
                        RaiseMergedEvents(m_mergedEvents);
                        m_mergedEvents.Clear();
                    }
                    m_mergedEvents.Add(evt);
                }
                RaiseMergedEvents(m_mergedEvents);
                m_mergedEvents.Clear();
            }
            catch(Exception ex)
            {
                LOG.Exception("{0}.SendEvents".FormatInvariant(GetType().Name), ex);
            }

            // Cleared even when packing throws, so a failing batch is not retried on the next
            // call.
            m_gameEventsToMerge.Clear();
        }

        void RaiseMergedEvents(List<ServerEvent> events)
        {
            // Nothing to send when the batch is empty or when the master has no other players.
            if (events.Count == 0 || (isMaster && m_otherPlayers.Count == 0))
            {
                return;
            }

            m_streamBuffer.Reset();
            foreach (var evt in events)
            {
                try
                {
                    // Each event is written as a leading code byte and then its content. Custom
                    // events use their own game code, so those codes must stay below 250, where
                    // the game event markers start. An event that fails to serialize is logged and
                    // left out, and the others are still sent.
                    switch (evt.eventType)
                    {
                        case Events.CustomEvent:
                            m_streamBuffer.WriteByte(evt.gameEventCode);
                            m_streamBuffer.WriteObject(evt.eventContent);
                            break;
                        case Events.GameEvent:
                            SerializeGameEvent((GameEvents.Event)evt.eventContent, m_streamBuffer);
                            break;
                        default:
                            LOG.ErrorF("{0}.RaiseToMergeGameEvents: invalid event type {1}", GetType().Name, evt.eventType);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    LOG.ExceptionF(ex, "{0}.RaiseToMergeGameEvents: eventType={1} content type={2}", GetType().Name, evt.eventType,
                        evt.eventContent != null ? evt.eventContent.GetType().FullName : "null");
                }
            }
            if (m_streamBuffer.empty)
            {
                return;
            }
            // The first event of the batch is reused as the carrier: its options and reliability
            // apply to the whole batch, and its type and content are overwritten.
            var mergedEvent = events[0];
            mergedEvent.eventType = Events.EventArray;
            mergedEvent.eventContent = m_streamBuffer.CloneData();
            mergedEvent.qhEventType = QHEventType.Invalid;
            if (mergedEvent.eventContent != null && mergedEvent.eventType == Events.EventArray)
            {
                var bytes = mergedEvent.eventContent as byte[];
                // Payloads of 150 bytes or more are compressed and sent as EventArray_Compressed,
                // but only when the compressed size is smaller; otherwise, or when compression
                // fails, the raw array is sent.
                if (bytes != null && bytes.Length >= 150)
                {
                    int targetSize;
                    if (!Zip.CompressInplace(bytes, m_buffer, out targetSize))
                    {
                        LOG.ErrorF("{0}.RaiseEvent: unable to compress event {1}", GetType().Name, mergedEvent.eventType);
                    }
                    else if (bytes.Length > targetSize)
                    {
                        PhotonNetwork.RaiseEvent((byte)Events.EventArray_Compressed, Array.Clone(m_buffer, 0, targetSize), mergedEvent.sendReliable, mergedEvent.options);
                        return;
                    }
                }
            }
            PhotonNetwork.RaiseEvent((byte)mergedEvent.eventType, mergedEvent.eventContent, mergedEvent.sendReliable, mergedEvent.options);
        }

        void OnEvent(Events eventType, object content, int senderID, byte gameEventCode = 0)
        {
            // Online, every event goes into the receive queue. Offline, custom events are queued,
            // game events skip the queue and go straight to GameEvents, and other types are
            // ignored.
            if (!offlineMode || eventType == Events.CustomEvent)
            {
                PushReceivedEvent(eventType, content, senderID, gameEventCode);
            }
            else if (eventType == Events.GameEvent)
            {
                GameEvents.SendEvent((GameEvents.Event)content);
            }
        }

        void PushReceivedEvent(Events eventType, object content, int senderID = -1, byte gameEventCode = 0)
        {
            try
            {
                switch (eventType)
                {
                    case Events.EventArray:
                        ParseEventArray(new ByteStreamBuffer((byte[])content), senderID);
                        break;

                    case Events.EventArray_Compressed:
                        int decompressedSize;
                        // Decompresses into the shared m_buffer and parses only the bytes it
                        // filled; if decompression fails, the event is dropped silently.
                        if (!Zip.DecompressInplace((byte[])content, m_buffer, out decompressedSize))
                        {
                            return;
                        }
                        ParseEventArray(new ByteStreamBuffer(m_buffer, 0, decompressedSize), senderID);
                        break;
                    // Reached by local delivery from ProcessEvents, since network game events
                    // arrive inside event arrays.
                    case Events.GameEvent:
                        m_receivedEvents.Enqueue(new Event((byte)eventType, content, senderID));
                        break;
                    // Received as other players get it from the event array: under its own code.
                    case Events.CustomEvent:
                        m_receivedEvents.Enqueue(new Event(gameEventCode, content, senderID));
                        break;
                }
            }
            catch (Exception ex)
            {
                LOG.ExceptionF(ex, "{0}.PushReceivedEvent: eventType={1} content type={2}", GetType().Name, eventType, content != null ? content.GetType().FullName : "null");
            }
        }

        void ParseEventArray(ByteStreamBuffer buf, int senderID)
        {
            byte eventCode = 0;
            try
            {
                // Reads entries until the stream ends, each a code byte followed by its payload. A
                // failure rethrows after logging, and the caller logs it again; entries parsed
                // before the failure stay queued.
                while (!buf.end)
                {
                    eventCode = buf.ReadByte();
                    switch ((Events)eventCode)
                    {
                        case Events.GameEvent:
                            m_receivedEvents.Enqueue(new Event(eventCode, DeserializeGameEvent(buf, false), senderID));
                            break;
                        case Events.GameEvent_Complex:
                            // Complex game events are queued under the plain GameEvent code, so
                            // consumers see one code for both forms.
                            m_receivedEvents.Enqueue(new Event((byte)Events.GameEvent, DeserializeGameEvent(buf, true), senderID));
                            break;
                        default:
                            {
                                // Any code other than the two game event markers is a custom event
                                // code followed by one serialized object.
                                m_receivedEvents.Enqueue(new Event(eventCode, buf.ReadObject(), senderID));
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.ExceptionF(ex, "{0}.ParseEventArray: eventCode={1} coop eventType={2}", GetType().Name, eventCode, (Coop.Events)eventCode);
                throw new Exception("Can't parse all evetns", ex);
            }
        }

        void SerializeGameEvent(GameEvents.Event e, ByteStreamBuffer buf)
        {
            // A serialization token other than -1 means the data has its own serializer, and the
            // marker byte 251 tells the reader to use it. Layout: marker, event type byte,
            // receiver string, data.
            var serToken = QHEvents.GetSerializationToken(e.data);
            var complex = serToken != -1;
            buf.WriteByte(complex ? (byte)Events.GameEvent_Complex : (byte)Events.GameEvent);
            buf.WriteByte((byte)e.eventType);
            buf.WriteString(e.receiver);
            if (complex)
            {
                QHEvents.SerializeParameter(serToken, e.data, buf);
            }
            else
            {
                buf.WriteObject(e.data);
            }
        }

        GameEvents.Event DeserializeGameEvent(ByteStreamBuffer buf, bool complex)
        {
            // Reads the same layout as SerializeGameEvent, starting after the marker byte, which
            // ParseEventArray has already consumed.
            var eventType = (QHEventType)buf.ReadByte();
            var receiver = buf.ReadString();
            object data;
            if (complex)
            {
                data = QHEvents.DeserializeParameter(buf);
            }
            else
            {
                data = buf.ReadObject();
            }
            return new GameEvents.Event(receiver, eventType, data);
        }

        public void SendGameEvent(string receiver, QHEventType eventType, object data)
        {
            // Routes by event type: A2A to everyone, S2S and local server events to this client
            // only, A2M to the master, and A2O to everyone else. M2 types are sent only when this
            // client is master. Types not listed are dropped without a log.
            switch (eventType)
            {
                case QHEventType.A2A_Hit:
                case QHEventType.A2A_Dig:
                case QHEventType.A2A_HeroSkillUsed:
                case QHEventType.A2A_Die:
                case QHEventType.A2A_Freeze:
                case QHEventType.A2A_Heal:
                case QHEventType.A2A_Social:
                case QHEventType.A2A_ItemUpgraded:
                case QHEventType.A2A_ItemLoosed:
                case QHEventType.A2A_CustomEvent:
                    SendGameEvent(ReceiverGroup.All, receiver, eventType, data);
                    break;

                case QHEventType.S2S_Healed:
                case QHEventType.S2S_DropFromBackpack:
                case QHEventType.S2S_DropEquipped:
                case QHEventType.S2S_UseHeroPoint:
                case QHEventType.S2S_EquipItem:
                case QHEventType.S2S_EquipFromBackpack:
                case QHEventType.S2S_UnequipItem:
                case QHEventType.S2S_UseItem:
                case QHEventType.S2S_ItemBought:
                case QHEventType.S2S_SellItem:
                case QHEventType.S2S_UpgradeItem:
                case QHEventType.S2S_UpgradeHeroSkill:
                case QHEventType.S2S_SetQuickPanelItem:
                case QHEventType.S2S_SetQuickPanelSkill:
                case QHEventType.S2S_GameItemAdded:
                case QHEventType.S2S_ItemDropped:
                case QHEventType.S2S_Dead:
                case QHEventType.S2S_DeathShown:
                case QHEventType.S2S_Damaged:
                case QHEventType.S2S_SetTarget:
                case QHEventType.S2S_BackpackFull:
                case QHEventType.S2S_ItemPicked:
                case QHEventType.S2S_ItemEquipped:
                case QHEventType.S2S_HeroSkillUsed:
                case QHEventType.S2S_ItemUsed:
                case QHEventType.S2S_BuyItem:
                case QHEventType.S2S_ItemSold:
                case QHEventType.S2S_SwapBackpackSlots:
                case QHEventType.S2S_BackpackSlotsSwapped:
                case QHEventType.S2S_SortBackpackSlots:
                case QHEventType.S2S_BackpackSlotsSorted:
                case QHEventType.S2S_OnPutToBackpack:
                case QHEventType.S2S_TakenFromBackpack:
                case QHEventType.S2S_QuickPanelItemSet:
                case QHEventType.S2S_QuickPanelSkillSet:
                case QHEventType.S2S_HeroSkillUpgraded:
                case QHEventType.S2S_HeroPointUsed:
                case QHEventType.S2S_ExperienceAdded:
                case QHEventType.S2S_Frozen:
                case QHEventType.S2S_ExitLocation:
                case QHEventType.S2S_CustomEvent:
                case QHEventType.LocalServerEvent:
                    SendGameEvent(ReceiverGroup.Self, receiver, eventType, data);
                    break;

                case QHEventType.A2M_PickItem:
                case QHEventType.A2M_Interact:
                case QHEventType.A2M_StopInteraction:
                case QHEventType.A2M_NextDialog:
                case QHEventType.A2M_TakeToHand:
                case QHEventType.A2M_TakeToHandFromBackpack:
                case QHEventType.A2M_DropFromHand:
                    SendGameEvent(ReceiverGroup.MasterClient, receiver, eventType, data);
                    break;

                case QHEventType.A2O_ItemEquipped:
                case QHEventType.A2O_ItemDropped:
                    SendGameEvent(ReceiverGroup.Others, receiver, eventType, data);
                    break;

                case QHEventType.M2P_PickItemFailed:
                case QHEventType.M2P_ItemPicked:
                case QHEventType.M2P_PutToBackpack:
                case QHEventType.M2P_TakeFromBackpack:
                case QHEventType.M2P_InHand:
                case QHEventType.M2P_Freed:
                    // The master delivers to its own hero locally; in co-op it sends only to the
                    // owner of the receiver's hero. Outside co-op, a receiver that is not a local
                    // hero gets nothing.
                    if (isMaster)
                    {
                        if (App.game.IsLocalHero(receiver))
                        {
                            SendGameEvent(ReceiverGroup.Self, receiver, eventType, data);
                        }
                        else
                        {
                            if (isCoop)
                            {
                                var player = App.coop.GetPlayer(receiver);
                                if (player != null)
                                {
                                    SendGameEvent(receiver, eventType, data, player.playerID);
                                }
                                else
                                {
                                    LOG.ErrorF("{0}.SendGameEvent: player with id '{1}' not found. eventType={2}", GetType().Name, receiver, eventType);
                                }
                            }
                        }
                    }
                    break;

                case QHEventType.M2M_InteractQuest:
                case QHEventType.M2M_Explode:
                case QHEventType.M2M_SMSetState:
                case QHEventType.M2M_SetQuestVariable:
                case QHEventType.M2M_QuestAddExperience:
                case QHEventType.M2M_QuestEvent:
                case QHEventType.M2M_Drop:
                case QHEventType.M2M_Spawn:
                case QHEventType.M2M_Spawned:
                case QHEventType.M2M_StartDialog:
                case QHEventType.M2M_DialogGiveItem:
                case QHEventType.M2M_DialogTakeItem:
                case QHEventType.M2M_LoadScene:
                    if (isMaster)
                    {
                        // Sent to the master group from the master itself, so ProcessEvents
                        // delivers it locally and never sends it over the network.
                        SendGameEvent(ReceiverGroup.MasterClient, receiver, eventType, data);
                    }
                    break;

                case QHEventType.M2O_EnemyPlaySound:
                case QHEventType.M2O_CustomEvent:
                    if (isMaster)
                    {
                        SendGameEvent(ReceiverGroup.Others, receiver, eventType, data);
                    }
                    break;

                case QHEventType.M2A_GameItemAdded:
                case QHEventType.M2A_GameItemDeleted:
                case QHEventType.M2A_Transform:
                case QHEventType.M2A_OnInteraction:
                case QHEventType.M2A_InteractionFailed:
                case QHEventType.M2A_InteractionProgress:
                case QHEventType.M2A_AvailableForInteraction:
                case QHEventType.M2A_Interacted:
                case QHEventType.M2A_InteractionStopped:
                case QHEventType.M2A_Activate:
                case QHEventType.M2A_Exploded:
                case QHEventType.M2A_Resurrected:
                case QHEventType.M2A_SMStateSet:
                case QHEventType.M2A_TaskSetPointer:
                case QHEventType.M2A_TaskGot:
                case QHEventType.M2A_TaskComplete:
                case QHEventType.M2A_CloseTasks:
                case QHEventType.M2A_DecorationEvent:
                case QHEventType.M2A_OnTriggerEnter:
                case QHEventType.M2A_OnTriggerExit:
                case QHEventType.M2A_OnSecretFound:
                case QHEventType.M2A_CompleteAchievement:
                case QHEventType.M2A_OpenLocation:
                case QHEventType.M2A_OnLocationEnter:
                case QHEventType.M2A_OnLocationExit:
                case QHEventType.M2A_LocationCompleted:
                case QHEventType.M2A_AddQuestItem:
                case QHEventType.M2A_GiveQuestItem:
                case QHEventType.M2A_TakeQuestItem:
                case QHEventType.M2A_AddExperience:
                case QHEventType.M2A_DialogStart:
                case QHEventType.M2A_DialogSetSpeech:
                case QHEventType.M2A_DialogNext:
                case QHEventType.M2A_DialogEnd:
                case QHEventType.M2A_DialogAvailable:
                case QHEventType.M2A_DialogNeedTalk:
                case QHEventType.M2A_DialogSetGiveItem:
                case QHEventType.M2A_TakenToHand:
                case QHEventType.M2A_DroppedFromHand:
                case QHEventType.M2A_ItemPicked:
                case QHEventType.M2A_EnemySetImmune:
                case QHEventType.M2A_PlayMusic:
                case QHEventType.M2A_PlayCutscene:
                case QHEventType.M2A_CustomEvent:
                    if (isMaster)
                    {
                        SendGameEvent(ReceiverGroup.All, receiver, eventType, data);
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Holds the callbacks of one pending connect, create or join; the implicit bool lets code
        /// test a reference with if (params).
        /// </summary>
        class ActionParams
        {
            public Action onSuccess;
            public Action onFailed;

            public static implicit operator bool(ActionParams r)
            {
                return r != null;
            }
        }

        class Game : IGame
        {
            public string gameName { get; set; }

            public string gameID
            {
                get
                {
                    return room.Name;
                }
            }

            public int playerCount
            {
                get
                {
                    return room.PlayerCount;
                }
            }

            public int maxPlayerCount
            {
                get
                {
                    return room.MaxPlayers;
                }
            }

            public GameDifficulty difficulty { get; set; }

            public int[] heroLevels { get; set; }

            public bool needPassword
            {
                get
                {
                    return !string.IsNullOrEmpty(pw);
                }
            }

            public string ownerID { get; set; }

            public string ownerName { get; set; }

            public int ping
            {
                get
                {
                    // Host ping published in the room properties plus this client's own ping to
                    // the server, as an estimate of round-trip time through the host.
                    return gamePing + PhotonNetwork.GetPing();
                }
            }

            public string region
            {
                get
                {
                    return GetRegionName(gameRegion);
                }
            }

            public GameVersion gameVersion { get; set; }

            public bool canJoin
            {
                get
                {
                    // Joinable only when the room has a free slot, its version is
                    // network-compatible with this build and at least MIN_NET_GAME_VERSION, and
                    // Photon has not marked it as removed from the list.
                    return playerCount < maxPlayerCount
                        && gameVersion.IsNetCompatible(App.gameVersion)
                        && !room.removedFromList
                        && gameVersion >= MIN_NET_GAME_VERSION;
                }
            }

            public int gamePing { get; set; }

            public CloudRegionCode gameRegion { get; set; }

            public string pw { get; set; }

            public RoomInfo room { get; set; }
        }

        public class GameData
        {
            public string gameID;
            public string region;
            public string gameVersion;
        }

        public class Event
        {
            public byte eventCode;
            public int senderID;
            public object obj;
            public byte[] bytes;

            public Event(byte eventCode, object obj, int senderID)
            {
                this.eventCode = eventCode;
                this.obj = obj;
                this.senderID = senderID;
                // Byte-array payloads are also exposed as bytes; for anything else, bytes stays
                // null.
                if (obj is byte[])
                {
                    bytes = (byte[])obj;
                }
            }

            public T As<T>() where T : class
            {
                // Returns null when the payload is not of type T.
                return obj as T;
            }
        }

        public class ServerEvent
        {
            public Events eventType;
            public object eventContent;
            public bool sendReliable;
            public RaiseEventOptions options;
            public byte gameEventCode;
            public QHEventType qhEventType;
        }

        public enum ConnectionType
        {
            Offline = 0,
            Lan = 1,
            Cloud = 2,
        }

        /// <summary>
        /// These codes mark entries in event arrays and Photon event types: 0 to 2 are transport
        /// types, and 250 and up are reserved for game events, which is why GameEvent and
        /// FirstReserved share a value.
        /// </summary>
        public enum Events : byte
        {
            CustomEvent = 0,
            EventArray = 1,
            EventArray_Compressed = 2,
            GameEvent = 250,
            FirstReserved = 250,
            GameEvent_Complex = 251,
        }

        public interface IGame
        {
            string gameName { get; }
            string gameID { get; }
            int playerCount { get; }
            int maxPlayerCount { get; }
            GameDifficulty difficulty { get; }
            int[] heroLevels { get; }
            bool needPassword { get; }
            string ownerID { get; }
            string ownerName { get; }
            int ping { get; }
            string region { get; }
            GameVersion gameVersion { get; }
            bool canJoin { get; }
        }

        /// <summary>
        /// Cast to Photon's own ReceiverGroup when options are built, so Others, All and
        /// MasterClient must keep the same numbers as the library's enum. Self events without
        /// target actors are handled locally in ProcessEvents and never reach RaiseEvent.
        /// </summary>
        public enum ReceiverGroup : byte
        {
            Others = 0,
            All = 1,
            MasterClient = 2,
            Self = 3,
        }
    }
}
