/*
 * Brings the game up once and keeps that one object across scenes. Awake reads settings and game
 * data, then starts logging, stats, sound, Steam, achievements and an offline Photon server, and
 * finally applies input and graphics settings. Start opens the user chooser on consoles, or the
 * main menu elsewhere. Update pumps the server every frame and passes the game events it receives
 * to GameEvents. The Start* methods settle heroes and difficulty, build a Game, save it unless it
 * is survival, and load its first scene behind a loading screen. Settings, saves and other data
 * are DataContract JSON files under the persistent data path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Coop;
using pellavel;
using pellavel.social;
using pellavel.stat;
using pellavel.unity;
using Locale = pellavel.utils.Locale;
using rpg.achievements;
using rpg.game;
using rpg.gameitem;
using rpg.ui;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace rpg
{
    /// <summary>
    /// The start of the game, kept across scenes: its Awake brings up every service and loads the
    /// main menu; its static members are what the rest of the code reaches for (settings, saves,
    /// the server, the running game).
    /// </summary>
    public class App : MonoBehaviour
    {
        public const string MAIN_MENU_SCENE = "main_menu";
        public const string MAP_SCENE = "level_map";
        public const string CHOOSE_USER_SCENE = "xbox_choose_user";
        public const string FINAL_SCENE = "final1";
        /// <summary>
        /// Save slots run from 0 to 99. GetFreeSaveIndex hands out the first free slot and reuses
        /// the last one when all are taken.
        /// </summary>
        public const int MAX_SAVES = 100;
        /// <summary>
        /// Real seconds that the loading screen stays up after the scene load call; time scale has
        /// no effect on it.
        /// </summary>
        const float LOADING_MIN_TIME = 0.5f;

        /// <summary>
        /// The part of a save that menus read. SaveFile implements it, and its heroes stay
        /// serialized strings until SaveFile.hero is read.
        /// </summary>
        public interface IGameSaveInfo
        {
            int heroLevel { get; }
            DateTime saveTime { get; }
            GameVersion gameVersion { get; }
        }

        /// <summary>
        /// Declaration order matters: ClampMaxAntialiasing compares modes as numbers, so Off &lt;
        /// FXAA &lt; SMAA &lt; TAA.
        /// </summary>
        public enum AntiAliasingMode
        {
            Off,
            FXAA,
            SMAA,
            TAA,
        }

        /// <summary>
        /// Graphics settings as the rest of the code sees them. resolutionIndex has no setter here,
        /// so App casts back to Graphics whenever it changes it.
        /// </summary>
        public interface IGraphics
        {
            bool bloom { get; set; }
            bool colorGrading { get; set; }
            bool fullscreen { get; set; }
            bool vsynk { get; set; }
            AntiAliasingMode antiAliasingMode { get; set; }
            AntiAliasingMode maxPlatformSupportedAntialiasing { get; }
            bool resolutionChangesSupported { get; }
            Resolution[] availableResolutions { get; }
            int resolutionIndex { get; }
            AntiAliasingMode ClampMaxAntialiasing(AntiAliasingMode mode);
        }

        /// <summary>
        /// Written when the final scene loads and read back by GetStoryCompleteData: whether the
        /// princess was saved, plus each hero's equipment by item ID, looks and backpack upgrade.
        /// </summary>
        [DataContract]
        public class StoryCompleteData
        {
            [DataContract]
            public class Hero
            {
                [DataMember] public string hat;
                [DataMember] public string weapon;
                [DataMember] public string shield;
                [DataMember] public rpg.gameitem.Hero.Customisation customisation;
                [DataMember] public int backpackUpgradeIndex;
            }

            [DataMember] public bool princessSaved;
            /// <summary>
            /// Starts empty rather than null, but only for objects built here. When a loaded file
            /// lacks a member, DataContractJsonSerializer runs no constructor or initializer, so
            /// that member is left at its type's default.
            /// </summary>
            [DataMember] public Hero[] heroes = new Hero[0];
        }

        [DataContract]
        public class GameSettings
        {
            [DataMember] public bool autoAttack = true;
            [DataMember] public bool showCoopIndicator = true;
            /// <summary>
            /// Passed to the server in Awake.
            /// </summary>
            [DataMember] public bool friendlyKick = false;
            [DataMember] public bool showMoveStick = true;
        }

        /// <summary>
        /// The stored graphics settings. A resolutionIndex of -1 means none has been chosen yet,
        /// and Awake then replaces it with the index of the current screen size.
        /// </summary>
        [DataContract]
        public class Graphics : IGraphics
        {
            [DataMember] public bool bloom { get; set; } = true;
            [DataMember] public bool colorGrading { get; set; } = true;
            [DataMember] public bool fullscreen { get; set; } = true;
            [DataMember] public bool vsynk { get; set; } = true;
            [DataMember] public AntiAliasingMode antiAliasingMode { get; set; } = AntiAliasingMode.FXAA;
            [DataMember] public int resolutionIndex { get; set; } = -1;

            public AntiAliasingMode maxPlatformSupportedAntialiasing
            {
                // Consoles top out at SMAA; all other platforms top out at TAA.
                get { return Platform.console ? AntiAliasingMode.SMAA : AntiAliasingMode.TAA; }
            }

            public bool resolutionChangesSupported
            {
                // True only off console, and only when Unity lists at least one resolution.
                get { return !Platform.console && availableResolutions.Length > 0; }
            }

            public Resolution[] availableResolutions
            {
                get { return Screen.resolutions; }
            }

            public AntiAliasingMode ClampMaxAntialiasing(AntiAliasingMode mode)
            {
                // A mode above the platform's ceiling is lowered to that ceiling, so TAA on a
                // console becomes SMAA. Off and FXAA always pass through unchanged.
                return mode > maxPlatformSupportedAntialiasing ? maxPlatformSupportedAntialiasing : mode;
            }
        }

        /// <summary>
        /// Everything settings.json holds. UpdateSettings copies live values into it and
        /// SaveSettings writes it out. If a loaded file lacks a member, that member is left at its
        /// type's default (null, false or 0) instead of the initializer shown here.
        /// </summary>
        [DataContract]
        public class Settings
        {
            [DataMember] public GameSettings game = new GameSettings();
            /// <summary>
            /// Private but still a DataMember, so it is saved. Callers reach it as IGraphics
            /// through the graphics property.
            /// </summary>
            [DataMember] Graphics m_graphics = new Graphics();
            [DataMember] public string playerName;
            [DataMember] public string language;
            [DataMember] public float soundVolume = 1f;
            [DataMember] public float musicVolume = 1f;
            [DataMember] public float controllerDeadZone = GameInput.DEFAULT_LOWER_DEAD_ZONE;
            /// <summary>
            /// Input bindings in the shape GameInput.GetBindings returns. Null in a fresh Settings,
            /// and passed as is to GameInput.SetBindings in Awake.
            /// </summary>
            [DataMember] public Dictionary<string, string[]> controls;

            public IGraphics graphics { get { return m_graphics; } }

            public void SetPlayerName(string playerName)
            {
                this.playerName = playerName;
            }
        }

        /// <summary>
        /// Game data kept across games: the game events passed.
        /// </summary>
        [DataContract]
        public class GameData
        {
            /// <summary>
            /// Loaded from game_data.json; an event counts as passed only on an exact string match.
            /// </summary>
            [DataMember] List<string> m_passedEvents = new List<string>();

            public bool IsGameEventPassed(string eventID)
            {
                return m_passedEvents.Contains(eventID);
            }
        }

        /// <summary>
        /// Read in Awake from server_config.json. serverConfigData stays null when the file is
        /// missing or fails to load.
        /// </summary>
        [DataContract]
        public class ServerConfigData
        {
            [DataContract]
            public class News
            {
                [DataMember] public int newsNumber;
                [DataMember] public bool autoOpen;
                [DataMember] public string text;
            }

            [DataMember] public News news;
        }

        /// <summary>
        /// A save file: its info, the game's difficulty and its heroes (the first one is the
        /// save's hero).
        /// </summary>
        [DataContract]
        class SaveFile : IGameSaveInfo
        {
            [DataMember] public int heroLevel { get; set; }
            [DataMember] public DateTime saveTime { get; set; }
            [DataMember] public GameVersion gameVersion { get; set; }
            [DataMember] public GameDifficulty difficulty;
            /// <summary>
            /// Each entry is one hero written by Serializer together with its type name, so each
            /// comes back as the same class it was saved as.
            /// </summary>
            [DataMember] public string[] heroes = new string[0];

            public Hero hero
            {
                // Deserializes the first hero again on every read, so each call returns a new Hero
                // object; a save with no heroes gives null.
                get { return heroes.Length > 0 ? (Hero)Serializer.Deserialize(heroes[0]) : null; }
            }
        }

        const string SETTINGS_FILE = "settings.json";
        const string SOCIAL_FILE = "social_state.json";
        const string SERVER_CONFIG_FILE = "server_config.json";
        const string SERVER_CHANGELOG_FILE = "changelog.txt";
        /// <summary>
        /// These two keys become game_data.json and story_complete.json through LoadCustomData and
        /// SaveCustomData.
        /// </summary>
        const string GAME_DATA_KEY = "game_data";
        const string STORY_COMPLETE_KEY = "story_complete";

        /// <summary>
        /// Set in the inspector and handed to Sound.Init in Awake.
        /// </summary>
        [SerializeField] AudioMixer _AudioMixer;

        /// <summary>
        /// The App that survives. Any later App destroys its own GameObject in Awake.
        /// </summary>
        static App m_instance;
        static GameVersion m_gameVersion;
        /// <summary>
        /// The loading screen while it is shown; it is kept across scene loads until DestroyLoading
        /// runs.
        /// </summary>
        static Tip m_loading;

        /// <summary>
        /// The running game. LoadMainMenu sets it to null and StartGame replaces it.
        /// </summary>
        public static Game game { get; set; }

        /// <summary>
        /// One manager for the whole run. StartGame empties it, and StartCoop then adds the local
        /// player.
        /// </summary>
        public static CoopManager coop { get; } = new CoopManager();

        public static GameVersion gameVersion
        {
            get
            {
                // Parsed from Application.version on first use and cached after that.
                if (m_gameVersion == null)
                {
                    m_gameVersion = new GameVersion(Application.version);
                }
                return m_gameVersion;
            }
        }

        /// <summary>
        /// Created in Awake; Update calls into it every frame.
        /// </summary>
        public static PUNServer server { get; private set; }
        public static Settings settings { get; private set; } = new Settings();
        public static GameData gameData { get; private set; } = new GameData();
        public static Achievements social { get; private set; }
        public static XBoxUser xboxUser { get; private set; }
        public static ServerConfigData serverConfigData { get; private set; }
        public static string serverChangelog { get; private set; }

        public static bool isTouchMode
        {
            get { return Application.isMobilePlatform; }
        }

        public static bool isMaster
        {
            // False before the server exists.
            get { return server != null && server.isMaster; }
        }

        public static bool isCoop
        {
            get { return game != null && game.gameMode == GameMode.Coop; }
        }

        static string dataPath
        {
            get { return Application.persistentDataPath; }
        }

        void Awake()
        {
            // Only the first App stays. Start checks m_instance again, so a duplicate that is
            // still alive for the rest of this frame does nothing.
            if (m_instance)
            {
                Destroy(gameObject);
                return;
            }
            m_instance = this;
            DontDestroyOnLoad(gameObject);
            // Removing before adding leaves exactly one subscription of the static handler.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;

            QHLogger.Init();

            // Locale has to be initialised before the language fallback below reads
            // Locale.language.
            Locale.Init();
            // LoadData gives null for a missing or unreadable file, and defaults are used in that
            // case.
            settings = LoadData<Settings>(Path.Combine(dataPath, SETTINGS_FILE)) ?? new Settings();
            Localization.SetLanguage(settings.language ?? Locale.language);

            StatSystem.Init();
            StatSystem.AddSystem(new StatLog());
            STAT.Init();
            STAT.InitEvents();

            // game_data.json is used when present; fresh data replaces it when it is missing or
            // fails to load.
            gameData = LoadCustomData<GameData>(GAME_DATA_KEY) ?? new GameData();
            LoadServerData();

            Sound.Init(_AudioMixer);
            Sound.soundVolume = settings.soundVolume;
            Sound.musicVolume = settings.musicVolume;

            // Steam is started before the server, so the Steam ID is available for SetPlayerID
            // below.
            gameObject.AddComponent<SteamManager>();
            if (SteamManager.Initialized)
            {
                QHLogger.OnSteamInitialized();
            }

            social = new Achievements();
            // The state from social_state.json, or null, seeds the achievements.
            social.Init(LoadSocialState());

            server = new GameObject("PUNServer").AddComponent<PUNServer>();
            server.Init(Application.version);
            // Game events sent through QHEvents go out over this server.
            QHEvents.sendEvent = server.SendGameEvent;
            if (SteamManager.Initialized)
            {
                // With Steam running, the player ID is the Steam ID written as a decimal string.
                server.SetPlayerID(Steamworks.SteamUser.GetSteamID().m_SteamID.ToString());
            }
            if (!string.IsNullOrEmpty(settings.playerName))
            {
                server.SetPlayerName(settings.playerName);
            }
            server.SetFriendlyKick(settings.game.friendlyKick);
            server.ConnectOffline();

            GameInput.SetBindings(settings.controls);
            GameInput.SetLowerDeadZone(settings.controllerDeadZone);
            GameInput.SetInputTo(GameInput.singlePlayerInput);

            // IGraphics has no setter for resolutionIndex, so this casts back to the Graphics
            // object that settings hold.
            var graphics = (Graphics)settings.graphics;
            if (graphics.resolutionIndex < 0)
            {
                // On first run, the entry matching the current screen size is chosen, so a
                // 1920x1080 screen at list entry 5 stores 5. If nothing matches, FindIndex gives
                // -1 and Max turns it into 0.
                graphics.resolutionIndex = Math.Max(0, Array.FindIndex(graphics.availableResolutions, r => r.width == Screen.width && r.height == Screen.height));
            }
            // Applied at startup so that saved fullscreen, vsync and anti-aliasing settings take
            // effect before the first scene.
            ApplyGraphicsSettings();
        }

        /// <summary>
        /// The first screen loads once the first scene has finished loading.
        /// </summary>
        void Start()
        {
            if (m_instance != this)
            {
                return;
            }
            // Every console platform, not only Xbox, gets an XBoxUser and the user chooser here.
            if (Platform.console)
            {
                xboxUser = new XBoxUser();
                LoadChooseUser();
            }
            else
            {
                LoadMainMenu();
            }
        }

        void Update()
        {
            // Order within a frame: thread helper callbacks, the server's own update, its incoming
            // and outgoing events, then dispatch of what was received.
            ThreadHelper.Update();
            server.ManualUpdate();
            server.ProcessEvents();
            server.SendEvents();
            // Drains the whole queue every frame. Entries whose obj isn't a GameEvents.Event are
            // popped and ignored.
            for (var e = server.PopEvent(); e != null; e = server.PopEvent())
            {
                var ge = e.obj as GameEvents.Event;
                if (ge != null)
                {
                    GameEvents.SendEvent(ge);
                }
            }
            social.Update();
            if (xboxUser != null)
            {
                xboxUser.Update();
            }
            QHLogger.SetCurrentFrame();
        }

        /// <summary>
        /// The main menu and the console user screen start once their scene is loaded, whoever
        /// loads it; a game that reaches its ending keeps its outcome for the menu's story trophy.
        /// </summary>
        static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == MAIN_MENU_SCENE)
            {
                var menu = FindObjectOfType<MainMenu>();
                if (menu)
                {
                    menu.Init();
                }
            }
            else if (scene.name == CHOOSE_USER_SCENE && xboxUser != null)
            {
                var screen = FindObjectOfType<XboxChooseUserScreen>();
                if (screen)
                {
                    screen.Init(xboxUser);
                }
            }
            else if (scene.name == FINAL_SCENE && game != null)
            {
                // Uses whatever game is still set when the final scene arrives; nothing is written
                // when there is no game.
                SaveStoryCompleteData(game);
            }
        }

        void OnApplicationQuit()
        {
            StatSystem.OnApplicationQuit();
            SaveSocialState();
        }

        //------------------------------------------------------
        // Scenes
        //------------------------------------------------------
        public static void LoadMainMenu()
        {
            // Leaving for the menu drops the game and puts input back to the single-player set.
            // The scene loads directly, with no loading screen.
            game = null;
            GameInput.ResetInput(null);
            GameInput.SetInputTo(GameInput.singlePlayerInput);
            LoadScene(MAIN_MENU_SCENE);
        }

        public static void LoadNonGameScene(string sceneName)
        {
            // Runs as a coroutine on the App instance, so Awake must already have run.
            m_instance.StartCoroutine(LoadWithLoading(sceneName));
        }

        public static void LoadChooseUser()
        {
            LoadScene(CHOOSE_USER_SCENE);
        }

        /// <summary>
        /// Does the same as LoadMainMenu.
        /// </summary>
        public static void XboxLoadGame()
        {
            LoadMainMenu();
        }

        public static void CreateLoading()
        {
            // Does nothing when a loading screen already exists; a newly created one survives
            // scene loads.
            if (m_loading)
            {
                return;
            }
            m_loading = ObjectCreator.CreateLoading();
            if (m_loading)
            {
                m_loading.name = "Loading";
                DontDestroyOnLoad(m_loading.gameObject);
            }
        }

        public static void DestroyLoading()
        {
            // Unity's null check treats an already destroyed screen as absent, and the field is
            // cleared in either case.
            if (m_loading)
            {
                ObjectHelper.Destroy(m_loading);
            }
            m_loading = null;
        }

        static void LoadScene(string sceneName)
        {
            // QHLogger is told when the load starts and again right after the LoadScene call
            // returns.
            QHLogger.StartLoadScene(sceneName);
            SceneManager.LoadScene(sceneName);
            QHLogger.SceneLoadingComplete(sceneName);
        }

        /// <summary>
        /// Shows the loading screen (with its tip) for a frame, then loads the scene.
        /// </summary>
        static IEnumerator LoadWithLoading(string sceneName)
        {
            CreateLoading();
            // One frame is skipped after creating the loading screen, so it can be drawn before
            // the scene loads.
            yield return null;
            LoadScene(sceneName);
            // For a running game, the scene name becomes its current location and stats record the
            // entry.
            if (game != null)
            {
                game.currentLocationID = sceneName;
                STAT.OnLocationEntered();
            }
            yield return new WaitForSecondsRealtime(LOADING_MIN_TIME);
            DestroyLoading();
        }

        //------------------------------------------------------
        // Starting games
        //------------------------------------------------------
        public static void StartSingle(int saveIndex, GameDifficulty difficulty, Hero.Customisation? customisation)
        {
            // GetHero may replace a difficulty of None with the save's difficulty, or with Normal.
            var hero = GetHero(saveIndex, customisation, ref difficulty);
            StartGame(GameMode.Single, saveIndex, difficulty, new[] { hero }, new[] { GameInput.singlePlayerInput });
        }

        public static void StartCouch(int saveIndex, Tuple<int, IInputActions, Hero.Customisation?>[] players, GameDifficulty difficulty)
        {
            // The chosen slot's difficulty is applied first. If the difficulty is still None, the
            // first player whose own slot (Item1) has a save sets it, or else it becomes Normal.
            var save = ReadSave(saveIndex);
            if (save != null && difficulty == GameDifficulty.None)
            {
                difficulty = save.difficulty;
            }
            var heroes = new Hero[players.Length];
            for (int i = 0; i < players.Length; i++)
            {
                heroes[i] = GetHero(players[i].Item1, players[i].Item3, ref difficulty);
            }
            STAT.OnCouchGameStarted(players.Length);
            // Item2 of each tuple is that player's input, in the same order as the heroes.
            StartGame(GameMode.Couch, saveIndex, difficulty, heroes, players.Select(p => p.Item2).ToArray());
        }

        public static bool StartCoop(int saveIndex, Hero.Customisation? customisation, GameDifficulty difficulty)
        {
            // Only works inside a game room; otherwise nothing starts and the method returns
            // false.
            if (server == null || !server.inGame)
            {
                return false;
            }
            if (!isMaster && difficulty == GameDifficulty.None)
            {
                // A client plays at the difficulty of the game it joined.
                var room = server.GetCurrentRoomGameData();
                // If the room's game isn't in the list, the difficulty stays None and GetHero
                // falls back to the save's difficulty or Normal.
                var joined = server.GetGameList().FirstOrDefault(g => g.gameID == room.gameID);
                if (joined != null)
                {
                    difficulty = joined.difficulty;
                }
            }
            var hero = GetHero(saveIndex, customisation, ref difficulty);
            if (isMaster)
            {
                STAT.OnCreatedCoopGame();
            }
            StartGame(GameMode.Coop, saveIndex, difficulty, new[] { hero }, new[] { GameInput.singlePlayerInput });
            // Added after StartGame, because StartGame empties coop. coopID counts the Photon
            // players with a lower ID, so with IDs 1, 2 and 4 the player with ID 4 gets coopID 2.
            coop.AddPlayer(new CoopPlayer { playerID = server.photonPlayerID, coopID = PhotonNetwork.playerList.Count(p => p.ID < server.photonPlayerID), name = server.playerName, hero = hero });
            return true;
        }

        public static void StartSurvival(string levelID, Tuple<int, IInputActions, Hero.Customisation?>[] players, Hero.Customisation? customisation = null)
        {
            // Survival always plays on Normal, with new heroes and no save (slot -1), and starts
            // at levelID instead of the map. A null players array means single play.
            var difficulty = GameDifficulty.Normal;
            bool couch = players != null;
            var heroes = couch ? players.Select(p => NewHero(p.Item3)).ToArray() : new[] { NewHero(customisation) };
            var inputs = couch ? players.Select(p => p.Item2).ToArray() : new[] { GameInput.singlePlayerInput };
            STAT.OnEventStarted(levelID);
            StartGame(couch ? GameMode.Couch : GameMode.Single, -1, difficulty, heroes, inputs, levelID, false);
        }

        static Hero GetHero(int saveIndex, Hero.Customisation? customisation, ref GameDifficulty difficulty)
        {
            // Slot -1 means no save. Without a save the hero is new and None becomes Normal. With
            // a save, None becomes the save's difficulty, and the saved hero takes the given
            // customisation if there is one.
            var save = saveIndex != -1 ? ReadSave(saveIndex) : null;
            if (save == null)
            {
                if (difficulty == GameDifficulty.None)
                {
                    difficulty = GameDifficulty.Normal;
                }
                return NewHero(customisation);
            }
            if (difficulty == GameDifficulty.None)
            {
                difficulty = save.difficulty;
            }
            var hero = save.hero;
            if (customisation.HasValue)
            {
                hero.customisation = customisation.Value;
            }
            return hero;
        }

        static Hero NewHero(Hero.Customisation? customisation)
        {
            var hero = new Hero();
            hero.itemID = "hero";
            // The hero is identified by a GUID written as 32 hex digits with no dashes.
            hero.instanceID = Guid.NewGuid().ToString("N");
            hero.level = 1;
            hero.customisation = customisation ?? new Hero.Customisation();
            return hero;
        }

        static void StartGame(GameMode mode, int saveIndex, GameDifficulty difficulty, Hero[] heroes, IInputActions[] inputs, string locationID = MAP_SCENE, bool save = true)
        {
            var g = new Game();
            g.gameMode = mode;
            g.heroes.AddRange(heroes);
            // All heroes passed in here count as local ones.
            g.localHeroes.AddRange(heroes);
            g.SetDifficulty(difficulty);
            // When save is false the slot is forced to -1; otherwise a slot of -1 takes the first
            // free one.
            g.saveIndex = save ? (saveIndex != -1 ? saveIndex : GetFreeSaveIndex()) : -1;
            game = g;
            // ToList copies the players first, because RemovePlayer changes the list being walked.
            foreach (var p in coop.players.ToList())
            {
                coop.RemovePlayer(p.playerID);
            }
            if (mode != GameMode.Coop)
            {
                // Coop games use the room already joined; every other mode gets an offline game.
                server.CreateGameOffline();
            }
            GameInput.ResetInput(inputs);
            GameInput.SetInputToFirstAssigned();
            if (save)
            {
                SaveGame();
            }
            LOG.LogF("start {0} game: difficulty {1}, heroes {2}, save {3}", mode, difficulty, heroes.Length, g.saveIndex);
            // The first location loads behind the loading screen.
            m_instance.StartCoroutine(LoadWithLoading(locationID));
        }

        public static void ReinitServer()
        {
            // Reconnects offline once the disconnect has completed.
            server.Disconnect(() =>
            {
                server.ConnectOffline();
            });
        }

        //------------------------------------------------------
        // Saves
        //------------------------------------------------------
        static string GetSavePath(int saveIndex)
        {
            // Slot 3, for example, is saves/save_3.json under the persistent data path.
            return Path.Combine(dataPath, "saves", "save_" + saveIndex + ".json");
        }

        static SaveFile ReadSave(int saveIndex)
        {
            // A negative slot gives null without touching the disk; so does a missing or
            // unreadable file.
            return saveIndex < 0 ? null : LoadData<SaveFile>(GetSavePath(saveIndex));
        }

        static int GetFreeSaveIndex()
        {
            for (int i = 0; i < MAX_SAVES; i++)
            {
                if (!HasSave(i))
                {
                    return i;
                }
            }
            // When all 100 slots are taken, slot 99 is returned, and StartGame's SaveGame then
            // overwrites it.
            return MAX_SAVES - 1;
        }

        public static bool HasSave(int saveIndex)
        {
            return saveIndex >= 0 && File.Exists(GetSavePath(saveIndex));
        }

        public static IGameSaveInfo GetSaveInfo(int saveIndex)
        {
            // The whole file is read, but its heroes stay serialized.
            return ReadSave(saveIndex);
        }

        public static Hero LoadHeroFromSave(int saveIndex)
        {
            var save = ReadSave(saveIndex);
            return save != null ? save.hero : null;
        }

        public static void DeleteSave(int saveIndex)
        {
            if (HasSave(saveIndex))
            {
                File.Delete(GetSavePath(saveIndex));
                LOG.LogF("save {0} deleted", saveIndex);
            }
        }

        /// <summary>
        /// Writes the running game's save: its heroes, difficulty, the time and this version.
        /// </summary>
        public static void SaveGame()
        {
            // Nothing is written when there is no game, when the game has no slot (survival uses
            // -1), or when it has no heroes.
            if (game == null || game.saveIndex < 0 || game.heroes.Count == 0)
            {
                return;
            }
            var save = new SaveFile();
            // The level listed for the slot is the first hero's level.
            save.heroLevel = game.firstHero.level;
            save.saveTime = DateTime.UtcNow;
            save.gameVersion = gameVersion;
            save.difficulty = game.difficulty;
            // Heroes are stored with their type name so that Serializer restores the exact class.
            save.heroes = game.heroes.Select(h => Serializer.Serialize_WithTypeName(h)).ToArray();
            SaveData(GetSavePath(game.saveIndex), save);
            LOG.LogF("save {0} written", game.saveIndex);
        }

        public static byte[] GetSaveData()
        {
            // An empty array when there is no game or its save file doesn't exist.
            if (game == null || !HasSave(game.saveIndex))
            {
                return new byte[0];
            }
            return File.ReadAllBytes(GetSavePath(game.saveIndex));
        }

        public static StoryCompleteData GetStoryCompleteData()
        {
            return LoadCustomData<StoryCompleteData>(STORY_COMPLETE_KEY);
        }

        static void SaveStoryCompleteData(Game g)
        {
            var data = new StoryCompleteData();
            // Taken from the global quest variable princess_protected.
            data.princessSaved = g.gameVariables.GetGlobalQuestVariable_Bool("princess_protected");
            // Equipment is stored by item ID; an empty slot gives null.
            data.heroes = g.heroes.Select(h => new StoryCompleteData.Hero
            {
                hat = h.hat?.itemID,
                weapon = h.weapon?.itemID,
                shield = h.shield?.itemID,
                customisation = h.customisation,
                backpackUpgradeIndex = h.backpackUpgradeIndex,
            }).ToArray();
            SaveCustomData(STORY_COMPLETE_KEY, data);
        }

        //------------------------------------------------------
        // Settings and data
        //------------------------------------------------------
        public static T LoadCustomData<T>(string key) where T : class
        {
            // The key names the file, so the key game_data reads game_data.json.
            return LoadData<T>(Path.Combine(dataPath, key + ".json"));
        }

        public static void SaveCustomData<T>(string key, T data) where T : class
        {
            SaveData(Path.Combine(dataPath, key + ".json"), data);
        }

        /// <summary>
        /// Takes the live values (volumes, controls, language) into the settings.
        /// </summary>
        public static void UpdateSettings()
        {
            settings.soundVolume = Sound.soundVolume;
            settings.musicVolume = Sound.musicVolume;
            settings.controls = GameInput.GetBindings();
            settings.controllerDeadZone = GameInput.GetLowerDeadZone();
            settings.language = Localization.currentLanguage;
        }

        public static void SaveSettings()
        {
            // Writing the settings also writes the social state.
            SaveData(Path.Combine(dataPath, SETTINGS_FILE), settings);
            SaveSocialState();
        }

        public static void SetLanguage(string language)
        {
            Localization.SetLanguage(language);
            // The stored language is read back from Localization, so it is whatever language
            // Localization ended up using.
            settings.language = Localization.currentLanguage;
        }

        public static void SetResolution(int resolutionIndex)
        {
            var g = (Graphics)settings.graphics;
            // Clamped to the list: 12 with 10 resolutions gives 9, and an empty list gives 0. The
            // change takes effect on the next ApplyGraphicsSettings.
            g.resolutionIndex = Mathf.Clamp(resolutionIndex, 0, Math.Max(0, g.availableResolutions.Length - 1));
        }

        public static void ApplyGraphicsSettings()
        {
            var g = settings.graphics;
            // A saved index outside the current list is ignored, and only fullscreen is applied,
            // just as on consoles.
            if (g.resolutionChangesSupported && g.resolutionIndex >= 0 && g.resolutionIndex < g.availableResolutions.Length)
            {
                var r = g.availableResolutions[g.resolutionIndex];
                Screen.SetResolution(r.width, r.height, g.fullscreen);
            }
            else
            {
                Screen.fullScreen = g.fullscreen;
            }
            QualitySettings.vSyncCount = g.vsynk ? 1 : 0;
            // The mode is first clamped to the platform's ceiling, then turned into an MSAA sample
            // count.
            QualitySettings.antiAliasing = AntiAliasingSamples(g.ClampMaxAntialiasing(g.antiAliasingMode));
            Shaders.SetShaderParams();
        }

        static int AntiAliasingSamples(AntiAliasingMode mode)
        {
            switch (mode)
            {
                case AntiAliasingMode.FXAA: return 2;
                case AntiAliasingMode.SMAA: return 4;
                case AntiAliasingMode.TAA: return 8;
            }
            return 0;
        }

        static void LoadServerData()
        {
            // A missing changelog leaves serverChangelog null.
            serverConfigData = LoadData<ServerConfigData>(Path.Combine(dataPath, SERVER_CONFIG_FILE));
            string changelogFile = Path.Combine(dataPath, SERVER_CHANGELOG_FILE);
            serverChangelog = File.Exists(changelogFile) ? File.ReadAllText(changelogFile) : null;
        }

        /// <summary>
        /// The social state is opaque here: it is kept with its type's name and its DataContract.
        /// </summary>
        static object LoadSocialState()
        {
            string file = Path.Combine(dataPath, SOCIAL_FILE);
            if (!File.Exists(file))
            {
                return null;
            }
            try
            {
                // The first line is the type name and the rest is the JSON. A limit of 2 keeps any
                // later newlines inside the JSON. A file with no newline makes lines[1] throw, and
                // the catch turns that into null.
                var lines = File.ReadAllText(file).Split(new[] { '\n' }, 2);
                // true makes an unknown type throw, so that case also ends in the catch.
                var type = Type.GetType(lines[0], true);
                using (var s = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(lines[1])))
                {
                    return new DataContractJsonSerializer(type).ReadObject(s);
                }
            }
            catch (Exception e)
            {
                LOG.Exception("App.LoadSocialState", e);
                return null;
            }
        }

        static void SaveSocialState()
        {
            // Nothing is written before the achievements exist, or when they give no state.
            var state = social != null ? social.GetState() : null;
            if (state == null)
            {
                return;
            }
            try
            {
                var type = state.GetType();
                using (var s = new MemoryStream())
                {
                    new DataContractJsonSerializer(type).WriteObject(s, state);
                    // Writes the same layout LoadSocialState reads: type and assembly name, a
                    // newline, then the JSON.
                    File.WriteAllText(Path.Combine(dataPath, SOCIAL_FILE), type.FullName + ", " + type.Assembly.GetName().Name + "\n" + System.Text.Encoding.UTF8.GetString(s.ToArray()));
                }
            }
            catch (Exception e)
            {
                LOG.Exception("App.SaveSocialState", e);
            }
        }

        static T LoadData<T>(string file) where T : class
        {
            // A missing file gives null. A file that fails to load is logged and also gives null,
            // so callers need only a null check.
            if (!File.Exists(file))
            {
                return null;
            }
            try
            {
                using (var s = File.OpenRead(file))
                {
                    return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(s);
                }
            }
            catch (Exception e)
            {
                LOG.Exception("App.LoadData " + file, e);
                return null;
            }
        }

        static void SaveData<T>(string file, T data) where T : class
        {
            // Creates the saves folder on the first save, and File.Create truncates any older
            // file. Exceptions are not caught here, so they reach the caller.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var s = File.Create(file))
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(s, data);
            }
        }

        /// <summary>
        /// Built from the aliases text resource on the first read of aliases.
        /// </summary>
        static Aliases m_aliases;

        /// <summary>
        /// The iOS build asks for a five-star review; the others link to the store page.
        /// </summary>
        public static bool giveUs5Stars
        {
            get { return Application.platform == RuntimePlatform.IPhonePlayer; }
        }

        public static Aliases aliases
        {
            // Loaded once and cached; a missing asset makes Resources.Load return null, which is
            // passed to Aliases as it is.
            get { return m_aliases ?? (m_aliases = new Aliases(Resources.Load<TextAsset>("aliases"))); }
        }
    }
}
