/*
 * Builds and drives the main menu where the player picks single, couch or coop play, manages saves
 * and sees news, trophies and the seasonal event. Init must run first: it loads the persisted
 * MenuData, creates helper windows, registers every window so m_openWindows tracks what is open,
 * builds save slots from the GameSaves cache and wires gamepad navigation between slots, event
 * buttons, trophies and bottom buttons. Update then routes cancel input to the topmost window,
 * drives auto-scroll and, in coop mode, watches the server connection and refreshes the game list.
 * Every game start goes through a chain of windows (difficulty, customisation, couch setup, create
 * or join) linked by callbacks that this class assigns just before opening each window. Menu state
 * is written back through SaveSettings.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using pellavel;
using pellavel.unity;
using rpg;
using rpg.achievements;
using rpg.game;
using rpg.ai;
using rpg.localization;
using rpg.cc;
using rpg.gameitem;

namespace rpg.ui 
{
	public class MainMenu : MonoBehaviour 
	{
		/// <summary>
		/// Menu state kept between sessions under the "main_menu" key: the last news number seen,
		/// the game version whose changelog was shown, whether the survival event is unlocked, and
		/// which trophies have already played their first-time effect.
		/// </summary>
		[System.Runtime.Serialization.DataContract]
		class MenuData
		{
			[System.Runtime.Serialization.DataMember]
			public int lastNewsNumber;
			[System.Runtime.Serialization.DataMember]
			public GameVersion changelogVersion;
			[System.Runtime.Serialization.DataMember]
			public bool survivalOpen;

			[System.Runtime.Serialization.DataMember]
			public bool storyComplete;
			[System.Runtime.Serialization.DataMember]
			public bool survivalComplete;
			[System.Runtime.Serialization.DataMember]
			public bool halloweenComplete;
		}
		[SerializeField]
		Transform _OptionsParent;
		[SerializeField]
		NewsWindow _News;
		[SerializeField]
		Transform _ChangelogParent;
		[SerializeField]
		Window _2Zombie;
		[SerializeField]
		DifficultyWindow _DifficultyWindow;
		[SerializeField]
		CustomisationWindow _CustomisationWindow;
		[SerializeField]
		CreateCoopWindow _CreateCoopWindow;
		[SerializeField]
		StartCouchWindow _StartCouchWindow;
		[SerializeField]
		SelectHeroWindow _SelectHeroWindow;
		[SerializeField]
		SelectHeroWindow _CoopSelectSaveWindow;
		[SerializeField]
		DeleteGameSaveWindow _DeleteGameSaveWindow;
		[SerializeField]
		EnterPasswordWindow _EnterPasswordWindow;
		[SerializeField]
		EnterTextWindow _EnterPlayerNameWindow;
		[SerializeField]
		ConnectingWindow _ConnectingWindow;
		[SerializeField]
		MessageWindow _ErrorWindow;
        [SerializeField]
        MessageWindow _DisconnectedWindow;
        [SerializeField]
		GameObject _HasNewsSign;
		[SerializeField]
		Text _GameVersion;
		[SerializeField]
		GameMode _Single;
		[SerializeField]
		GameMode _Couch;
		[SerializeField]
		GameMode _Coop;
		[SerializeField]
		GameObject _NoInternet;

        [Serializable]
        public class Trophy
        {
            public GameObject _Object;
            public Button _Button;
            public GameObject _Effect;
        }

		[SerializeField]
		GameSlot _GameSlotPrefab;
		[SerializeField]
		NetGameSlot _NetGameSlotPrefab;
		[SerializeField]
		Sprite
			_DeleteGameIcon;
		[SerializeField]
		Transform _BottomButtons;
		[SerializeField]
		Button
			_ButtonSingle,
			_ButtonCouch,
			_ButtonCoop,
			_ButtonAchievements,
			_ButtonNews,
			_ButtonExit;

		[SerializeField]
		Dropdown _DropdownCoopRegions;
		[SerializeField]
		Button _ButtonCreateCoopGame;
		[SerializeField]
		GameObject _NoCoopObject;
		[SerializeField]
		Button _ButtonNoCoopGoToSteam;
		[SerializeField]
		GameObject _XboxNoMultiplayerPrivilegeObject;
		[SerializeField]
		GameObject _BlockPanel;
		[SerializeField]
		Canvas _Canvas;
		[Serializable]
		class SaveSlot
		{
			public Text _Name;
			public Button _Button;
		}
		[Header("Event")]
		[SerializeField]
		GameObject _GameEventObject;
		[SerializeField]
		GameObject _GameEventOn;
		[SerializeField]
		GameObject _GameEventOff;
		[SerializeField]
		GameObject _GameEventOpenEffect;
		[SerializeField]
		Button
			_ButtonPlayGameEvent,
			_ButtonGameEventScores;
		[SerializeField]
		Text _GameEventScore;

		[Serializable]
		class GameMode
		{
			public RectTransform _GameSlots;
			public ScrollRect _GamesScrollRect;
			public Animator _Animator;
		}
		[SerializeField]
		AudioSource _GameModeSwitchSound;

		[Header("Trophies")]
		[SerializeField]
		GameObject _TrophiesObject;
		[SerializeField]
		Trophy _TrophyStory;
		[SerializeField]
		Trophy _TrophySurvival;
		[SerializeField]
		Trophy _TrophyHalloween;

		[Header("Xbox")]
		[SerializeField]
		GameObject _XboxAvatarObject;
		[SerializeField]
		Image _XboxAvatar;
		[SerializeField]
		Text _XboxPlayerTag;

		[Header("Demo")]
		[SerializeField]
		Window _BuyFullVersionWindow;
		[SerializeField]
		Button _BuyFullVersionButton;
		[SerializeField]
		GameObject _DemoObject;

		/// <summary>
		/// Loaded in Init and written only by SaveSettings, so changes made while the menu runs
		/// persist only after a save, an exit or the start of a game.
		/// </summary>
		MenuData m_menuData;
		OptionsWindow m_options;
		ChangelogWindow m_changeLog;

		/// <summary>
		/// One auto-scroller per mode; Update advances only the one for the current m_gameMode.
		/// </summary>
		AutoScroll m_singleAutoScroll = new AutoScroll();
		AutoScroll m_couchAutoScroll = new AutoScroll();
		AutoScroll m_coopAutoScroll = new AutoScroll();

		/// <summary>
		/// Last selected object seen by Update; a change re-evaluates whether the gamepad text
		/// entry applies to the new selection.
		/// </summary>
		GameObject m_currentSelected = null;

		ControlInfoPanel m_controlInfoPanel = null;

		
		/// <summary>
		/// Set when the selected object carries an InputField, so Update can offer the Steam
		/// gamepad text overlay for it; m_onGamepadInput is true while that overlay was shown and
		/// its text may be read back.
		/// </summary>
		InputField m_gamepadInputField = null;
		bool m_onGamepadInput = false;

		public interface IGameSave
		{
			Hero hero { get; }
			App.IGameSaveInfo info { get; }
			string saveText { get; }
			Texture2D heroIcon { get; }
		}
		public interface IGameSaves
		{
			IGameSave GetSave(int saveIndex);
		}
		/// <summary>
		/// Caches one entry per existing save, built once by Init, so the single, couch, coop and
		/// delete windows all share the same hero, info, label and rendered icon.
		/// </summary>
		class GameSaves : IGameSaves
		{
			class SaveData : IGameSave
			{
				public Hero hero { get; set; }
				public App.IGameSaveInfo info { get; set; }
				public string saveText { get; set; }
				public Texture2D heroIcon { get; set; }
			}
			bool initialized = false;
			Dictionary<int, SaveData> saves = new Dictionary<int, SaveData>();
			public void Init()
			{
				if (initialized)
					return;
				// A single hero renderer is created for all saves and destroyed after the loop, so
				// each icon is a 256-size render of that save's customisation.
				var heroRender = ObjectCreator.CreateHeroRender();
				heroRender.Init(256);
				for (int i = 0; i < App.MAX_SAVES; i++)
				{
					if (App.HasSave(i))
					{
						SaveData save = new SaveData();
						save.info = App.GetSaveInfo(i);
						save.hero = App.LoadHeroFromSave(i);
						save.heroIcon = heroRender.Render(save.hero.customisation);
						try
						{
							// The save time is formatted with the "g" pattern in the culture of
							// the current language; if that culture cannot be built or formatting
							// throws, the catch drops the time and keeps only the level, so a slot
							// still gets a label.
							var saveTimeCulture = new System.Globalization.CultureInfo(Localization.currentLanguage);
							save.saveText = string.Format("{0}{1} [{2}]", Localization.GetUIText("Lv."), save.info.heroLevel, save.info.saveTime.ToLocalTime().ToString("g", saveTimeCulture));
						}
						catch (Exception ex)
						{
							LOG.Exception("save name", ex);
							save.saveText = string.Format("{0}{1}", Localization.GetUIText("Lv."), save.info.heroLevel);
						}
						// Keys are save indexes from 0 to App.MAX_SAVES - 1; indexes without a
						// save have no entry, which is why GetSave returns null for them and for
						// -1.
						saves.Add(i, save);
					}
				}
				ObjectHelper.Destroy(heroRender);
				initialized = true;
			}
			/// <summary>
			/// Returns null when no save is cached for the index, including the -1 used for a new
			/// game.
			/// </summary>
			public IGameSave GetSave(int saveIndex)
			{
				SaveData data;
				saves.TryGetValue(saveIndex, out data);
				return data;
			}
			/// <summary>
			/// Only removes the cached entry; the stored save file is deleted separately by the
			/// caller.
			/// </summary>
			public void DeleteSave(int saveIndex)
			{
				if (saves.ContainsKey(saveIndex))
					saves.Remove(saveIndex);
			}
		}
		GameSaves m_gameSaves = new GameSaves();

		/// <summary>
		/// Pairs a listed server game with the slot made for it, so later list refreshes can match
		/// games by gameID and destroy their slots.
		/// </summary>
		class CoopGame
		{
			public PUNServer.IGame game;
			public NetGameSlot slot;
		}
		List<CoopGame> m_coopGames = new List<CoopGame>();
		/// <summary>
		/// Seconds of real time between friend-list driven game list requests while in coop mode.
		/// </summary>
		const float GAME_LIST_UPDATE_INTERVAL = 10f;
		/// <summary>
		/// Seconds of real time with no window open before an idle coop screen falls back to single
		/// mode; closing any window restarts this wait.
		/// </summary>
		const float MAX_GAME_AWAIT_TIME = 120f;

		/// <summary>
		/// Game version compared in Init to decide whether the survival unlock effect is shown.
		/// </summary>
		readonly GameVersion SURVIVAL_OPEN_EFFECT_VERSION = new GameVersion("0.9.88");
		/// <summary>
		/// Saves written by a game version older than this have no hero customisation, so
		/// CustomiseIfNeeded asks for one before playing them.
		/// </summary>
		readonly GameVersion CUSTOMISATION_VERSION = new GameVersion("0.9.94");

		/// <summary>
		/// Region codes matching the dropdown entries by index; index 0 is CloudRegionCode.none for
		/// automatic selection, filled after a successful coop connection.
		/// </summary>
		CloudRegionCode[] m_coopRegions = new CloudRegionCode[0];

		/// <summary>
		/// Order matters here: windows are registered before any is opened so m_openWindows sees
		/// every open, the save cache is built before slots are created, and slot navigation is
		/// built only after all slots exist.
		/// </summary>
		public void Init()
		{
			m_menuData = App.LoadCustomData<MenuData>("main_menu");
			// With no stored data the changelog version starts at the current version, so a first
			// run does not open the changelog automatically.
			if (m_menuData == null)
			{
				m_menuData = new MenuData();
				m_menuData.changelogVersion = App.gameVersion;
			}
			Shaders.SetShaderParams();
			var lightManager = new SimpleLightManager();
			lightManager.Reinit();
			ResetInput();
			m_options = ObjectCreator.CreateOptions();
			m_options.transform.SetParent(_OptionsParent, false);
			// The control info panel exists only on consoles with a gamepad; otherwise
			// m_controlInfoPanel stays null and is handed to every window as null.
			if (GameInput.isGamepadPresent && Platform.console)
			{
				m_controlInfoPanel = ObjectCreator.CreateControlInfoPanel();
				if (m_controlInfoPanel)
				{
					m_controlInfoPanel.transform.SetParent(_Canvas.transform, false);
					m_controlInfoPanel.gameObject.SetActive(false);
				}
			}
			m_changeLog = ObjectCreator.CreateChangelog();
			m_changeLog.transform.SetParent(_ChangelogParent, false);
			Localization.LocalizeUI(gameObject);
			_GameVersion.text = "v" + Application.version + "s";
			InitWindow(m_options);
			InitWindow(m_changeLog);
			InitWindow(_News);
			InitWindow(_2Zombie);
			InitWindow(_DifficultyWindow);
			InitWindow(_CustomisationWindow);
			InitWindow(_CreateCoopWindow);
			InitWindow(_StartCouchWindow);
			InitWindow(_SelectHeroWindow);
			InitWindow(_CoopSelectSaveWindow);
			InitWindow(_DeleteGameSaveWindow);
			InitWindow(_ConnectingWindow);
			InitWindow(_EnterPasswordWindow);
			InitWindow(_EnterPlayerNameWindow);
			InitWindow(_ErrorWindow);
			InitWindow(_DisconnectedWindow);

			ObjectHelper.Destroy(_DemoObject);

			_DeleteGameSaveWindow.onDeleteSave = DeleteSave;

			_News.gameObject.SetActive(false);
			_2Zombie.gameObject.SetActive(false);

			m_gameSaves.Init();
			m_options.Init(false);
			_SelectHeroWindow.Init(_GameSlotPrefab, m_gameSaves);
			_CoopSelectSaveWindow.Init(_GameSlotPrefab, m_gameSaves);
			_DeleteGameSaveWindow.Init(_GameSlotPrefab, m_gameSaves);
			m_singleAutoScroll.Init(_Single._GamesScrollRect, 0.2f, 0.75f, true);
			m_couchAutoScroll.Init(_Couch._GamesScrollRect, 0.2f, 0.75f, true);
			m_coopAutoScroll.Init(_Coop._GamesScrollRect, 0.2f, 0.75f, true);

			// Creates a single-mode slot for each existing save and, the first time any save's
			// hero has reached level 5, unlocks the survival event.
			for (int i = 0; i < App.MAX_SAVES; i++)
			{
				CreateSaveSlot(i, _Single._GameSlots, PlaySave_Single);
				if (!m_menuData.survivalOpen)
				{
					var save = m_gameSaves.GetSave(i);
					if (save != null && save.info != null && save.info.heroLevel >= 5)
					{
						m_menuData.survivalOpen = true;
						// The unlock effect is hidden only when the running version equals
						// SURVIVAL_OPEN_EFFECT_VERSION while the save came from another version;
						// e.g. running 0.9.88 with a save from 0.9.87 shows no effect, but running
						// 0.9.90 shows it.
						if (App.gameVersion != SURVIVAL_OPEN_EFFECT_VERSION || save.info.gameVersion == SURVIVAL_OPEN_EFFECT_VERSION)
						{
							_GameEventOpenEffect.SetActive(true);
						}
					}
				}
			}
			var storyData = App.GetStoryCompleteData();
			var survivalComplete = App.social.IsAchievementComplete("survivalGraveyard");
			var storyComplete = storyData != null;
			var halloweenPassed = App.gameData.IsGameEventPassed("halloween");
			
			// The trophy area is shown when at least one trophy is earned; each trophy object is
			// then toggled on its own.
			_TrophiesObject.SetActive(survivalComplete || halloweenPassed || storyComplete);

			_TrophyStory._Object.SetActive(storyComplete);
			_TrophySurvival._Object.SetActive(survivalComplete);
			_TrophyHalloween._Object.SetActive(halloweenPassed);

			// Each trophy plays its effect only on the first Init that sees it complete; the
			// stored flag is set here and persists with the next SaveSettings.
			UpdateTrophyEffect(storyComplete, ref m_menuData.storyComplete, _TrophyStory);

			UpdateTrophyEffect(survivalComplete, ref m_menuData.survivalComplete, _TrophySurvival);

			UpdateTrophyEffect(halloweenPassed, ref m_menuData.halloweenComplete, _TrophyHalloween);

			//Fix save slots order
			List<Transform> singleBuffer = new List<Transform>(_Single._GameSlots.childCount);
			_Single._GameSlots.ForEach((Transform t) =>
			{
				singleBuffer.Add(t);
			});
			// Sorts by save time in descending order, so the most recent save comes first; at this
			// point every child is a save slot, so each has saveInfo.
			singleBuffer.Sort((Transform t1, Transform t2) =>
			{
				var info1 = t1.GetComponent<GameSlot>().saveInfo;
				var info2 = t2.GetComponent<GameSlot>().saveInfo;
				return info1.saveTime.CompareTo(info2.saveTime) * -1;
			});
			for (int i = 0; i < singleBuffer.Count; i++)
			{
				singleBuffer[i].SetSiblingIndex(i);
			}

			// The new game slot is added after sorting so it always sits below every save slot.
			Instantiate(_GameSlotPrefab, _Single._GameSlots).Init(
				Localization.GetUIText("new_game"), 
				delegate
				{
					PlaySave_Single(-1);
				}
			);

			// More than one child means at least one save slot exists besides the new game slot,
			// so a delete slot is added last.
			if (_Single._GameSlots.childCount > 1)
			{
				var gameSlot = Instantiate(_GameSlotPrefab, _Single._GameSlots);
				gameSlot.Init(
					Localization.GetUIText("delete_game"), 
					delegate
					{
						_DeleteGameSaveWindow.OpenWindow();
					}
				);
				gameSlot.icon = _DeleteGameIcon;
			}
			// Navigation is built after all slots exist; the last slot links down to the couch
			// button and the first slot is selected.
			BuildNavigationForGameSlots(_Single._GameSlots, _ButtonCouch, true);
			SetGameEventNavigation(_Single._GameSlots);
			SetTrophiesNavigation(_Single._GameSlots);

			for (int i = 0; i < App.MAX_SAVES; i++)
			{
				CreateSaveSlot(i, _Couch._GameSlots, PlaySave_Couch);
			}
			Instantiate(_GameSlotPrefab, _Couch._GameSlots).Init(
				Localization.GetUIText("new_game"), 
				delegate
				{
					PlaySave_Couch(-1);
				}
			);
			// Starts the couch list scrolled to its top.
			_Couch._GamesScrollRect.normalizedPosition = Vector2.one;
			BuildNavigationForGameSlots(_Couch._GameSlots, _ButtonSingle, false);
			_GameEventOn.SetActive(m_menuData.survivalOpen);
			_GameEventOff.SetActive(!m_menuData.survivalOpen);
			if(m_menuData.survivalOpen)
			{
				// The event score shows the "Halloween" leaderboard value, or is hidden when no
				// leaderboard is returned.
				var leaderboard = App.social.GetLeaderboard("Halloween");
				if(leaderboard != null)
				{
					_GameEventScore.text = leaderboard.value.ToString();
				}
				else _GameEventScore.gameObject.SetActive(false);
			}
			

			_NoInternet.SetActive(false);

			// Unsubscribed in OnDestroy, so the server does not keep calling into a destroyed
			// menu.
			App.server.onGameListUpdated += OnCoopGameListUpdated;
			m_coopMode = CoopMode.Online;


			_NoCoopObject.SetActive(false);

			// Changing the region reconnects to the chosen region; m_updatingRegion suppresses
			// this when the connection code sets the dropdown value itself.
			_DropdownCoopRegions.onValueChanged.AddListener(delegate(int index)
			{
				if (m_updatingRegion)
					return;
				
				// Cleared before disconnecting so Update does not treat the intended disconnect as
				// a lost connection.
				m_connectionStarted = false;
				App.server.Disconnect(() =>
				{
					ConnectCoop();
				});
			});

			SetGameMode(rpg.game.GameMode.Single);

			m_initialized = true;

			// The news sign shows when the server's news number is higher than the one stored when
			// news was last opened; e.g. server 7 and stored 6 shows it, and with no server config
			// the number is 0 so it stays hidden.
			_HasNewsSign.SetActive(GetServerNewsNumber() > m_menuData.lastNewsNumber);
			if (GetForceDisplayNews() && GetServerNewsNumber() > m_menuData.lastNewsNumber)
			{
				_News.gameObject.SetActive(true);
				_News.OpenWindow();
			}

			if (App.isTouchMode)
			{
				_ButtonExit.gameObject.SetActive(false);
				_ButtonCouch.gameObject.SetActive(false);
			}
			_ButtonAchievements.gameObject.SetActive(false);

			_XboxAvatarObject.SetActive(false);

			BuildBottomButtonsNavigation(_Single._GameSlots);
			
			// Null-conditional access plus the comparison with true keeps a missing story record
			// from throwing.
			if(storyData?.princessSaved == true)
			{
				App.social.CompleteAchievement("questSavePrincessFinal");
			}
		}

		void OnDestroy()
		{
			App.server.onGameListUpdated -= OnCoopGameListUpdated;
		}

		/// <summary>
		/// Settings are saved before quitting so menu state and options are kept.
		/// </summary>
		public void UI_Exit()
		{
			SaveSettings();
			Application.Quit();
		}

		public void UI_OpenOptions()
		{
			m_options.gameObject.SetActive(true);
			m_options.OpenWindow();
		}

		public void UI_OpenChangelog()
		{
			m_changeLog.OpenWindow();
		}

		/// <summary>
		/// Returning to single mode tears down any coop session: after disconnecting, the server is
		/// switched to offline mode and every coop slot is destroyed.
		/// </summary>
		public void UI_OnSingle()
		{
			if (m_gameMode == rpg.game.GameMode.Single)
				return;
			SetGameMode(rpg.game.GameMode.Single);
			BuildNavigationForGameSlots(_Single._GameSlots, _ButtonCouch, true);
			SetGameEventNavigation(_Single._GameSlots);
			SetTrophiesNavigation(_Single._GameSlots);
			BuildBottomButtonsNavigation(_Single._GameSlots);
			_Single._GamesScrollRect.normalizedPosition = Vector2.one;
			App.server.Disconnect(()=>
			{
				App.server.ConnectOffline();
				m_coopGames.ForEach(g =>
				{
					ObjectHelper.Destroy(g.slot);
				});
				m_coopGames.Clear();
			});
		}

		public void UI_OnCouch()
		{
			if (m_gameMode == rpg.game.GameMode.Couch)
				return;
			SetGameMode(rpg.game.GameMode.Couch);
			BuildNavigationForGameSlots(_Couch._GameSlots, _ButtonCouch, true);
			SetGameEventNavigation(_Couch._GameSlots);
			SetTrophiesNavigation(_Couch._GameSlots);
			BuildBottomButtonsNavigation(_Couch._GameSlots);
			_Couch._GamesScrollRect.normalizedPosition = Vector2.one;
			
            // The connecting window opens only when a disconnect is actually pending; the callback
            // closes it again.
            if(!App.server.disconnected)
			    _ConnectingWindow.OpenWindow();
			App.server.Disconnect(()=>
			{
				_ConnectingWindow.CloseWindow();
				App.server.ConnectOffline();
				m_coopGames.ForEach(g =>
				{
					ObjectHelper.Destroy(g.slot);
				});
				m_coopGames.Clear();
			});
		}

		/// <summary>
		/// Has no same-mode check, so calling it again while in coop forces a full reconnect; the
		/// cancel handlers rely on this.
		/// </summary>
		public void UI_OnCoop()
		{
			SetGameMode(rpg.game.GameMode.Coop);
			_Coop._GamesScrollRect.normalizedPosition = Vector2.one;
			_ConnectingWindow.OpenWindow();
			
			m_connectionStarted = false;
			App.server.Disconnect(()=>
			{
				ConnectCoop();
			});
		}
		enum CoopMode
		{
			Online,
			Lan,
		}
		CoopMode m_coopMode;
		/// <summary>
		/// 0 selects online, 1 selects LAN, any other value keeps the current mode; a reconnect
		/// happens only while the coop screen is active.
		/// </summary>
		public void UI_OnCoopMode(int mode)
		{
			switch (mode)
			{
				case 0:
					m_coopMode = CoopMode.Online;
					break;
				case 1:
					m_coopMode = CoopMode.Lan;
					break;
			}
			if (m_gameMode != rpg.game.GameMode.Coop)
				return;
			m_connectionStarted = false;
			if (App.server.disconnected)
				ConnectCoop();
			else
			{
				_ConnectingWindow.OpenWindow();
				App.server.Disconnect(() =>
				{
					ConnectCoop();
				});
			}
		}

		bool m_updatingRegion = false;

		/// <summary>
		/// Connects to the coop server in two steps: a Steam auth session ticket is requested
		/// first, and only when one arrives is its hex string passed as the token to
		/// App.server.Connect.
		/// </summary>
		void ConnectCoop()
		{
			ResetConnectionTime();
			string token = "";
			Func<bool> connect = () =>
            {
                // Setting this lets Update start watching the connection; it is set only when a
                // connection attempt is actually made.
                m_connectionStarted = true;
                // A dropdown index beyond the known regions, for example before the first
                // successful connection fills m_coopRegions, falls back to CloudRegionCode.none.
                return App.server.Connect(m_coopMode == CoopMode.Online ? PUNServer.ConnectionType.Cloud : PUNServer.ConnectionType.Lan, token, _DropdownCoopRegions.value < m_coopRegions.Length ? m_coopRegions[_DropdownCoopRegions.value] : CloudRegionCode.none, () =>
                {
                    // The auth ticket is cancelled in both the success and failure callbacks once
                    // the connection attempt has finished.
                    SteamHelper.CancelAuthSessionTicket();
                    RebuildCoopGameList();
                    _ConnectingWindow.CloseWindow();
                    ShowCoopUI(true);
                    CloudRegionCode[] availableRegions = App.server.GetAvailableRegions();
                    _DropdownCoopRegions.ClearOptions();
                    var regions = new List<CloudRegionCode>();
                    var options = new List<string>();
                    // Index 0 is always "Auto" mapped to CloudRegionCode.none, so region entries
                    // start at index 1 and stay aligned with m_coopRegions.
                    regions.Add(CloudRegionCode.none);
                    options.Insert(0, "Auto");
                    foreach (var regionCode in availableRegions)
                    {
                        Region region = PhotonNetwork.networkingPeer.AvailableRegions.FirstOrDefault((Region r) =>
                        {
                            return r.Code == regionCode;
                        });
                        regions.Add(regionCode);
                        // Each entry shows the region name and its ping, e.g. "[45ms]", or "[---]"
                        // when Photon has no ping for that region.
                        string pingName = string.Format("{0} [{1}{2}]", PUNServer.GetRegionName(regionCode), region != null ? region.Ping.ToString() : "---", region != null ? "ms" : "");
                        options.Add(pingName);
                    }
                    m_coopRegions = regions.ToArray();
                    _DropdownCoopRegions.AddOptions(options);
                    // If the server's current region is in the list, the dropdown is moved to it
                    // with m_updatingRegion set so the change listener does not start another
                    // reconnect.
                    int currentRegionIndex = regions.IndexOf(App.server.region);
                    if (currentRegionIndex != -1)
                    {
                        m_updatingRegion = true;
                        _DropdownCoopRegions.value = currentRegionIndex;
                        m_updatingRegion = false;
                    }
                    RequestCoopGameList();
                }, () =>
                {
                    SteamHelper.CancelAuthSessionTicket();
                    _ConnectingWindow.CloseWindow();
                    ShowCoopUI(false);
                    _NoInternet.SetActive(true);
                });
            };

            // Cancelling the connection disconnects, destroys every coop slot and returns to
            // single mode.
            _ConnectingWindow.onCancel = () =>
            {
                App.server.Disconnect(()=>
                {
                    m_coopGames.ForEach(g =>
                    {
                        ObjectHelper.Destroy(g.slot);
                    });
                    m_coopGames.Clear();
                    UI_OnSingle();
                });
            };

            _ConnectingWindow.OpenWindow();
            SteamHelper.RequestAuthSessionTicket(delegate(bool hasTicket) 
			{
				bool result = false;
				if (hasTicket)
				{
					token = SteamHelper.authSessionTicketHexUtf8;
					result = connect();
				}
				// A missing ticket or a Connect call that returns false ends in the same state as
				// a failed connection: coop controls hidden and the no-internet notice shown.
				if (!result)
				{
					_ConnectingWindow.CloseWindow();
					ShowCoopUI(false);
					_NoInternet.SetActive(true);
				}
			});
		}

		public void UI_XboxChangeUser()
		{
			App.LoadChooseUser();
		}

		/// <summary>
		/// Index -1 starts a new game, which asks for a difficulty and then a customisation; an
		/// existing save starts with GameDifficulty.None and is customised only if
		/// CustomiseIfNeeded decides it must be.
		/// </summary>
		void PlaySave_Single(int saveIndex)
		{
			ResetInput();
			SaveSettings();

			if (saveIndex != -1)
			{
				CustomiseIfNeeded(
					saveIndex,
					null, 
					(Hero.Customisation? c) => 
					{ 
						App.StartSingle(saveIndex, GameDifficulty.None, c); 
					}
				);
			}
			else
			{
				_DifficultyWindow.selectDifficulty = delegate(GameDifficulty difficulty)
				{
					_DifficultyWindow.CloseWindow();
					ShowCustomisationWindow(
						delegate (Hero.Customisation c)
						{
							App.StartSingle(saveIndex, difficulty, c);
						}
					);
				};
				_DifficultyWindow.OpenWindow();
			}
		}

		/// <summary>
		/// An existing save goes straight to couch setup with GameDifficulty.None; a new game first
		/// asks for a difficulty and then starts with save index -1.
		/// </summary>
		void PlaySave_Couch(int saveIndex)
		{
			ResetInput();
			SaveSettings();
			if (saveIndex != -1)
			{
                ShowCouchWindow(delegate (Tuple<int, IInputActions, Hero.Customisation?>[] players)
                {
                    App.StartCouch(saveIndex, players, GameDifficulty.None);
                });
			}
			else
			{
				_DifficultyWindow.selectDifficulty = delegate (GameDifficulty difficulty)
				{
					_DifficultyWindow.CloseWindow();
                    ShowCouchWindow(delegate (Tuple<int, IInputActions, Hero.Customisation?>[] players)
                    {
                        App.StartCouch(-1, players, difficulty);
					});
				};
				_DifficultyWindow.OpenWindow();
			}
		}

		/// <summary>
		/// After a save is chosen the select window closes before any customisation; an existing
		/// save goes on to create the game, while a new game (-1) first asks for a difficulty.
		/// </summary>
		public void UI_CreateCoopGame()
		{
			_CoopSelectSaveWindow.onHeroSelected = delegate(int saveIndex)
			{
				CustomiseIfNeeded(
					saveIndex, 
					(bool needCustomisation) =>
					{
						_CoopSelectSaveWindow.CloseWindow();
	                	
					},
					(Hero.Customisation? customisation) =>
					{
						_CoopSelectSaveWindow.CloseWindow();
	                	
						if (saveIndex != -1)
						{
							PlaySave_Coop(saveIndex, customisation);
						}
						else
						{
							_DifficultyWindow.selectDifficulty = delegate(GameDifficulty difficulty)
							{
								_DifficultyWindow.CloseWindow();
								PlaySave_Coop(saveIndex, customisation, difficulty);
							};
							_DifficultyWindow.OpenWindow();
						}
					} 
				);
			};

			_CoopSelectSaveWindow.ResetGameSaves();
			_CoopSelectSaveWindow.OpenWindow();
		}

		/// <summary>
		/// In single mode only a customisation is asked for; in any other mode the couch window is
		/// set up in survival mode, where each player gets a new customised hero.
		/// </summary>
		public void UI_PlaySurvival(string levelID)
		{
			ResetInput();
			SaveSettings();
			if (m_gameMode == rpg.game.GameMode.Single)
			{
				ShowCustomisationWindow(
					delegate (Hero.Customisation c)
					{
						App.StartSurvival(levelID, null, c); 
					}
				);
			}
			else
			{
				ShowCouchWindow(
					delegate (Tuple<int, IInputActions, Hero.Customisation?>[] players)
					{
						App.StartSurvival(levelID, players);
					},
					true
				);
				_StartCouchWindow.OpenWindow();
			}
		}

		public void UI_OpenLeaderboard(string leaderboardName)
		{
			GameHelpers.OpenLeaderboard(leaderboardName);
		}

		/// <summary>
		/// The final scene is loaded only when story completion data exists; it is passed through
		/// Final.overrideStoryData before loading.
		/// </summary>
		public void UI_StoryCompleteTrophy()
		{
			Final.overrideStoryData = App.GetStoryCompleteData();
			if (Final.overrideStoryData != null)
			{
                App.LoadNonGameScene(App.FINAL_SCENE);
			}
		}

		public void UI_ReportFrom2Z()
		{
			UserReportWindow.ShowReportWindow(
				UI.input,
				()=>
				{
					_2Zombie.gameObject.SetActive(false);
					_BlockPanel.SetActive(false);
				},
				()=>
				{
					_2Zombie.gameObject.SetActive(false);
					_BlockPanel.SetActive(false);
				}
			);
		}

		/// <summary>
		/// Sets up the create-game window; the game is created only after the player has a name,
		/// and the coop game starts from the server's success callback.
		/// </summary>
		void PlaySave_Coop(int saveIndex, Hero.Customisation? customisation, GameDifficulty difficulty = GameDifficulty.None)
		{
			ResetInput();
			SaveSettings();

			_CreateCoopWindow.createGame = delegate (string gameName, string password) 
			{
				// Cancelling reinitialises the server, closes both windows and reconnects the coop
				// screen through UI_OnCoop.
				_ConnectingWindow.onCancel = () =>
				{
					App.ReinitServer();
					_ConnectingWindow.CloseWindow();
					_CreateCoopWindow.CloseWindow();

					UI_OnCoop();
				};
				Action createGame = () =>
				{
					var saveInfo = App.GetSaveInfo(saveIndex);
					// A new game (-1) has no save info, so its room is advertised with hero level
					// 1.
					int heroLevel = saveInfo != null ? saveInfo.heroLevel : 1;
					// When CreateGame returns false the method returns without opening the
					// connecting window; otherwise the connecting window stays open until one of
					// the callbacks runs.
					if (!App.server.CreateGame(gameName, password, difficulty, heroLevel, App.settings.game.friendlyKick, ()=>
					{
						if (!App.StartCoop(saveIndex, customisation, difficulty))
						{
							// A failed coop start reuses the cancel path, so the server is
							// reinitialised and the coop screen reconnects.
							_ConnectingWindow.onCancel();
							return;
						}
						App.server.ForceUpdateRoomParams();
					}, ()=>
					{
						_ConnectingWindow.CloseWindow();
						_CreateCoopWindow.CloseWindow();
					}))
						return;

					_ConnectingWindow.OpenWindow();

				};
				// A player name is required before creating a game; with none stored, the name
				// window collects it, saves it to settings and the server, and then continues.
				if (!string.IsNullOrEmpty(App.server.playerName))
				{
					createGame();
				}
				else
				{
					_CreateCoopWindow.CloseWindow();
					_EnterPlayerNameWindow.SetText("");
					_EnterPlayerNameWindow.onSubmit = (string playerName) =>
					{
						App.settings.SetPlayerName(playerName);
						App.server.SetPlayerName(playerName);
						SaveSettings();
						createGame();
					};
					_EnterPlayerNameWindow.OpenWindow();
				}
			};

			_CreateCoopWindow.OpenWindow();
		}

		/// <summary>
		/// Joining asks for a hero first; after an optional customisation the server join is
		/// attempted, asking for a player name first when none is set.
		/// </summary>
		void JoinGame(string gameID, string password)
		{
			_SelectHeroWindow.onHeroSelected = delegate(int saveIndex)
			{
				CustomiseIfNeeded(
					saveIndex,
					(bool needCustomisation) => 
					{ 
						_SelectHeroWindow.CloseWindow(); 
					},
					(Hero.Customisation? customisation) =>
					{
						_ConnectingWindow.onCancel = () =>
						{
							App.ReinitServer();
							_ConnectingWindow.CloseWindow();
							
							UI_OnCoop();
						};

						Action joinGame = delegate()
						{
							if (!App.server.JoinGame(gameID, password, () =>
							{
								if (!App.StartCoop(saveIndex, customisation, GameDifficulty.None))
								{
									App.ReinitServer();
									_ConnectingWindow.CloseWindow();
									UI_OnCoop();
								}
							}, () =>
							{
								_ConnectingWindow.CloseWindow();
							}))
								return;
							_ConnectingWindow.OpenWindow();
						};
						if (!string.IsNullOrEmpty(App.server.playerName))
						{
							joinGame();
						}
						else
						{
							_EnterPlayerNameWindow.SetText("");
							_EnterPlayerNameWindow.onSubmit = (string playerName) =>
							{
								App.settings.SetPlayerName(playerName);
								App.server.SetPlayerName(playerName);
								SaveSettings();
								joinGame();
							};
							_EnterPlayerNameWindow.OpenWindow();
						}
					}
				);
			};
			// Passing null lists every save, with none excluded.
			_SelectHeroWindow.ResetHeroList(null);
			_SelectHeroWindow.OpenWindow();
		}

		
		/// <summary>
		/// Does nothing until Init has finished; while a controller-disconnected window is open,
		/// time is paused and the rest of the update is skipped.
		/// </summary>
		void Update()
		{
			if (!m_initialized)
				return;
			if (!ControllerDisconnectedWindow.isActive && ControllerDisconnectedWindow.IsAnyControllerDisconnected())
			{
				Time.timeScale = 0;
				ControllerDisconnectedWindow.CreateWindow(_Canvas.transform, ()=>
				{
					Time.timeScale = 1;
				});
			}
			if (ControllerDisconnectedWindow.isActive)
				return;
			float dt = GameTime.gameDeltaTime;

			// Only with a gamepad: a new selection clears any pending overlay text and checks
			// whether it is an input field.
			if (GameInput.isGamepadPresent && m_currentSelected != EventSystem.current.currentSelectedGameObject)
			{
				m_onGamepadInput = false;
				m_currentSelected = EventSystem.current.currentSelectedGameObject;
				if (m_currentSelected)
				{
					m_gamepadInputField = m_currentSelected.GetComponent<InputField>();
				}
			}

			switch (m_gameMode)
			{
				case rpg.game.GameMode.Single:
					m_singleAutoScroll.Update(dt);
					break;
				case rpg.game.GameMode.Couch:
					m_couchAutoScroll.Update(dt);
					break;
				case rpg.game.GameMode.Coop:
					m_coopAutoScroll.Update(dt);
					break;
			}

			if (m_openWindows.Count > 0)
			{
				// Cancel goes to the topmost window only; the error, connecting and disconnected
				// windows ignore it, and a window whose OnCancel returns true has handled it
				// itself and is not closed.
				if (GameInput.singlePlayerInput.cancel.down || (UI.input != null && UI.input.cancel.down))
				{
					Window w = m_openWindows.Last();
					if (w != _ErrorWindow && w != _ConnectingWindow && w != _DisconnectedWindow && !w.OnCancel())
					{
						w.CloseWindow();
					}
				}
			}
			// Iterates from the end so windows that close during their own update do not shift the
			// entries still to be visited.
			for (int i = m_openWindows.Count - 1; i >= 0 ; i--)
			{
				m_openWindows[i].ManualUpdate(dt);
			}

			// Coop watchdog, active only after a connection attempt has started and none is in
			// progress: a lost connection resets to single mode and shows the disconnected notice
			// once, an idle screen falls back after MAX_GAME_AWAIT_TIME, and otherwise the game
			// list is refreshed every GAME_LIST_UPDATE_INTERVAL.
			if (m_gameMode == rpg.game.GameMode.Coop && m_connectionStarted && !App.server.connecting)
			{
				if (!IsConnected())
				{
					if (m_openWindows.Count == 0 || !_DisconnectedWindow.open)
					{
						CloseAllWindows();
						UI_OnSingle();

						_DisconnectedWindow.OpenWindow();
					}
				}
				else if (m_openWindows.Count == 0 && m_connectionTime + MAX_GAME_AWAIT_TIME < GameTime.realTime)
				{
					UI_OnSingle();
				}
				else if (m_lastGameListUpdateTime + GAME_LIST_UPDATE_INTERVAL < GameTime.realTime)
				{
					RequestCoopGameList();
				}
			}
			UI.Update();

			if (m_gamepadInputField)
			{
				if (UI.input != null && UI.input.submit.up)
				{
					// Releasing submit on a selected input field opens the Steam gamepad text
					// overlay, single line, up to 32 characters, prefilled with the field's text.
					m_onGamepadInput = Steamworks.SteamUtils.ShowGamepadTextInput(
						Steamworks.EGamepadTextInputMode.k_EGamepadTextInputModeNormal, 
						Steamworks.EGamepadTextInputLineMode.k_EGamepadTextInputLineModeSingleLine, 
						"",
						32u,
						m_gamepadInputField.text
					);
				}
				string newText;
				// Polls every frame after the overlay opened and copies the entered text back into
				// the field when it is available.
				if (m_onGamepadInput && Steamworks.SteamUtils.GetEnteredGamepadTextInput(out newText, 32u))
				{
					m_gamepadInputField.text = newText;
				}
			}

			if (m_openWindows.Count == 0)
			{
				// The changelog opens at most once per game version, and only when no window is
				// open and the server has changelog text; the shown version is recorded so it is
				// not opened again.
				if (m_menuData.changelogVersion == null || m_menuData.changelogVersion < App.gameVersion)
				{
					if (!string.IsNullOrEmpty(App.serverChangelog))
					{
						UI_OpenChangelog();
						m_menuData.changelogVersion = App.gameVersion;
					}
				}

				
			}
		}

		/// <summary>
		/// Windows are appended in the order they open, so the list's last entry is the topmost
		/// window for cancel handling and CloseAllWindows.
		/// </summary>
		void OnOpenWindow(Window window)
		{
			m_openWindows.Add(window);
			if (window == _News)
			{
				// Opening the news marks the current server news number as seen and hides the
				// sign.
				m_menuData.lastNewsNumber = GetServerNewsNumber();
				_HasNewsSign.SetActive(false);
			}

		}

		/// <summary>
		/// Closing options saves settings and refreshes control hints; closing couch setup returns
		/// input to single player; closing the delete window rebuilds single-mode navigation,
		/// selecting the first slot only if nothing is selected.
		/// </summary>
		void OnCloseWindow(Window window)
		{
			m_openWindows.Remove(window);
			if (window == m_options)
			{
				SaveSettings();
				ControlHint.UpdateAllHints();
			}
			else if (window == _StartCouchWindow)
				ResetInput();
			else if (window == _DeleteGameSaveWindow)
			{
				BuildNavigationForGameSlots(_Single._GameSlots, _ButtonCouch, !UI.selectedOrDelayedGameObject);
				SetGameEventNavigation(_Single._GameSlots);
				SetTrophiesNavigation(_Single._GameSlots);
			}
			if (m_gameMode == rpg.game.GameMode.Coop)
			{
				// Any window closing in coop mode restarts the idle timeout counted in Update.
				ResetConnectionTime();
			}
		}

		double m_lastGameListUpdateTime = 0f;


		/// <summary>
		/// Builds the list of Steam friends who are online or looking to play, as hexadecimal Steam
		/// IDs, and asks the server to update the games for them; skipped when the server does not
		/// need a friend list.
		/// </summary>
		void RequestCoopGameList()
		{
			if (!App.server.needFriendList)
				return;
			m_lastGameListUpdateTime = GameTime.realTime;
			Steamworks.EFriendFlags search = Steamworks.EFriendFlags.k_EFriendFlagImmediate;
			var friendCount = Steamworks.SteamFriends.GetFriendCount(search);
			// A negative friend count is treated as zero so the list capacity and the loop stay
			// valid.
			if (friendCount < 0)
				friendCount = 0;
			List<string> friends = new List<string>(friendCount);
			for (int i = 0; i < friendCount; i++)
			{
				var friendID = Steamworks.SteamFriends.GetFriendByIndex(i, search);
				var state = Steamworks.SteamFriends.GetFriendPersonaState(friendID);
				if (state == Steamworks.EPersonaState.k_EPersonaStateOnline || state == Steamworks.EPersonaState.k_EPersonaStateLookingToPlay)
					friends.Add(friendID.m_SteamID.ToString("X"));
			}
			App.server.UpdateCurrentGames(friends.ToArray());
		}

		void OnCoopGameListUpdated()
		{
			m_lastGameListUpdateTime = GameTime.realTime;
			RebuildCoopGameList();
		}

		/// <summary>
		/// Rebuilds the coop slot list in place: existing children are detached, slots for newly
		/// listed games are created so they come first, slots for games no longer listed are
		/// destroyed, and the surviving old slots are re-attached after the new ones in their
		/// previous order.
		/// </summary>
		void RebuildCoopGameList()
		{
			if (m_gameMode != rpg.game.GameMode.Coop)
				return;
			PUNServer.IGame[] games = App.server.GetGameList();
			List<Transform> buffer = new List<Transform>();
			Selectable selected = null;
			for (int i = 0; i < _Coop._GameSlots.childCount; i++)
			{
				buffer.Add(_Coop._GameSlots.GetChild(i));
				// Remembers the selected slot, if any, so it can be moved to a neighbour if its
				// game disappears.
				if (UI.selected == GetGameSlotSelectable(i, _Coop._GameSlots))
				{
					selected = UI.selected;
				}
			}
			_Coop._GameSlots.DetachChildren();
			foreach(var game in games)
			{
				if(m_coopGames.FirstOrDefault((cg) =>
				{
					return cg.game.gameID == game.gameID;
				}) == null)
				{
					var slot = Instantiate(_NetGameSlotPrefab, _Coop._GameSlots);
					slot.gameObject.SetActive(true);
					// Games without a password join directly; games with one first ask for it and
					// check it with the server, showing an error window when it is wrong.
					if (!game.needPassword)
					{
						slot.Init(game, delegate
						{
							JoinGame(game.gameID, "");
						});
					}
					else
					{
						slot.Init(game, delegate
						{
							_EnterPasswordWindow.onSubmit = (string password) =>
							{
								_EnterPasswordWindow.CloseWindow();
								if (App.server.CheckPassword(game.gameID, password))
								{
									JoinGame(game.gameID, password);
								}
								else
								{
									_ErrorWindow.SetText(Localization.GetUIText("invalid_password"));
									_ErrorWindow.OpenWindow();
								}
							};
							_EnterPasswordWindow.SetGameName(game.gameName);
							_EnterPasswordWindow.OpenWindow();
						});
					}
					CoopGame cg = new CoopGame();
					cg.game = game;
					cg.slot = slot;
					m_coopGames.Add(cg);
				}
			}
			for(int i = m_coopGames.Count - 1; i >= 0; i--)
			{
				var cg = m_coopGames[i];
				var game = games.FirstOrDefault((PUNServer.IGame listed) =>
				{
					return listed.gameID == cg.game.gameID;
				});
				if(game == null)
				{
					// If the selected slot is being removed, selection moves to the slot above,
					// else the one below, else nothing; the result decides below whether the first
					// slot is selected.
					if (selected && cg.slot.button == selected)
					{
						if (selected.navigation.selectOnUp)
						{
							selected = selected.navigation.selectOnUp;
						}
						else if (selected.navigation.selectOnDown)
						{
							selected = selected.navigation.selectOnDown;
						}
						else
						{
							selected = null;
						}
					}
					ObjectHelper.DestroyImmediate(cg.slot);
					m_coopGames.RemoveAt(i);
				}
			}
			//Restore network slots order
			buffer.ForEach((Transform t) => 
			{
				// Slots destroyed above are skipped here, because a destroyed Unity object tests
				// as false.
				if (t)
				{
					t.SetParent(_Coop._GameSlots);
				}
			});

			// The first slot is selected only when no window is open and no slot was selected
			// before the rebuild, so a refresh does not move the player's selection.
			BuildNavigationForGameSlots(_Coop._GameSlots, _ButtonCreateCoopGame, m_openWindows.Count == 0 && selected == null);
			NavigationBuilder.SetUp(_DropdownCoopRegions, _ButtonCreateCoopGame.navigation.selectOnUp);
			NavigationBuilder.SetUp(_ButtonCoop, _ButtonCreateCoopGame);
			// With no games listed, the create-game button gets the selection.
			if (m_coopGames.Count == 0)
				UI.Select(_ButtonCreateCoopGame);
		}

		/// <summary>
		/// Returns false and creates nothing when no save or save info exists for the index;
		/// otherwise adds a slot whose click passes the index to the callback.
		/// </summary>
		bool CreateSaveSlot(int index, RectTransform slotsParent, Action<int> callback)
		{
			var save = m_gameSaves.GetSave(index);
			if (save == null || save.info == null)
				return false;
			Instantiate(_GameSlotPrefab, slotsParent).Init(
				save.saveText,
				index,
				save.info,
				save.heroIcon,
				delegate
				{
					callback(index);
				});
			return true;
		}

		/// <summary>
		/// Returns 0 when the server config or its news is missing, which keeps the news sign
		/// hidden.
		/// </summary>
		int GetServerNewsNumber()
		{
			if (App.serverConfigData == null || App.serverConfigData.news == null)
				return 0;
			return App.serverConfigData.news.newsNumber;
		}

		bool GetForceDisplayNews()
		{
			if (App.serverConfigData == null || App.serverConfigData.news == null)
				return false;
			return App.serverConfigData.news.autoOpen;
		}	

		void ShowCoopUI(bool show)
		{
			_Coop._GamesScrollRect.gameObject.SetActive(show);
			_DropdownCoopRegions.gameObject.SetActive(show);
			_ButtonCreateCoopGame.gameObject.SetActive(show);
		}

		/// <summary>
		/// Deletes the save file, its cached entry and its slots in both the single and couch
		/// lists, repairing navigation around each removed slot.
		/// </summary>
		void DeleteSave(int index)
		{
			if (!App.HasSave(index))
				return;

			m_gameSaves.DeleteSave(index);
			App.DeleteSave(index);
			foreach (Transform t in _Single._GameSlots)
			{
				GameSlot gameSlot = t.GetComponent<GameSlot>();
				if (gameSlot && gameSlot.saveIndex == index)
				{
					NavigationBuilder.FixNavigationOnDelete(gameSlot.button);
					ObjectHelper.DestroyImmediate(t);
					break;
				}
			}
			foreach (Transform t in _Couch._GameSlots)
			{
				GameSlot gameSlot = t.GetComponent<GameSlot>();
				if (gameSlot && gameSlot.saveIndex == index)
				{
					NavigationBuilder.FixNavigationOnDelete(gameSlot.button);
					ObjectHelper.DestroyImmediate(t);
					break;
				}
			}
			// Two children left means only the new game slot and the delete slot remain, so the
			// delete slot at index 1 is removed as well.
			if (_Single._GameSlots.childCount == 2)
			{
				ObjectHelper.DestroyImmediate(_Single._GameSlots.GetChild(1));
			}
		}

		/// <summary>
		/// No-op when the mode is unchanged; otherwise plays the old mode's "Off" and the new
		/// mode's "On" animation, shows the event panel outside coop, and clears
		/// m_connectionStarted so the coop watchdog stops.
		/// </summary>
		void SetGameMode(rpg.game.GameMode mode)
		{
			if (mode == m_gameMode)
				return;
			_NoInternet.SetActive(false);
			m_connectionStarted = false;
			switch (m_gameMode)
			{
				case rpg.game.GameMode.Single:
					_Single._Animator.Play("Off");
					break;
				case rpg.game.GameMode.Coop:
					_Coop._Animator.Play("Off");
					break;
				case rpg.game.GameMode.Couch:
					_Couch._Animator.Play("Off");
					break;
			}
			switch (mode)
			{
				case rpg.game.GameMode.Single:
					_Single._Animator.Play("On");
					_GameEventObject.SetActive(true);
					_ConnectingWindow.CloseWindow();
					break;
				case rpg.game.GameMode.Coop:
					_Coop._Animator.Play("On");
					_GameEventObject.SetActive(false);
					_ConnectingWindow.CloseWindow();
					break;
				case rpg.game.GameMode.Couch:
					_Couch._Animator.Play("On");
					_GameEventObject.SetActive(true);
					break;
			}
			_GameModeSwitchSound.Play();
			m_gameMode = mode;
		}

		/// <summary>
		/// Links the slots into a vertical chain; the last slot points down to the given
		/// selectable, which points back up to it, and the first slot is selected when selectFirst
		/// is set. With no children nothing changes.
		/// </summary>
		static public void BuildNavigationForGameSlots(Transform slots, Selectable down, bool selectFirst)
		{
			for (int i = 0; i < slots.childCount; i++)
			{
				Selectable selectable = GetGameSlotSelectable(i, slots);
				if (i == 0)
				{
					if (selectFirst)
						UI.Select(selectable.gameObject);
				}
				if (i > 0)
				{
					NavigationBuilder.SetUp(selectable, GetGameSlotSelectable(i - 1, slots));
				}
				if (i + 1 < slots.childCount)
				{
					NavigationBuilder.SetDown(selectable, GetGameSlotSelectable(i + 1, slots));
				}
				else
				{
					NavigationBuilder.SetDown(selectable, down);
					NavigationBuilder.SetUp(down, selectable);
				}
			}
		}

		/// <summary>
		/// Writes the menu state under the same key Init reads it from, then updates and saves the
		/// app settings.
		/// </summary>
		void SaveSettings()
		{
			App.SaveCustomData("main_menu", m_menuData);
			App.UpdateSettings();
			App.SaveSettings();
		}

		/// <summary>
		/// Couch mode resets input with a four-entry action array; any other call resets it with
		/// null and assigns the single player input.
		/// </summary>
		void ResetInput(bool couchMode = false)
		{
			GameInput.ResetInput(couchMode ? new IInputActions[4] : null);
			if (!couchMode)
				GameInput.SetInputTo(GameInput.singlePlayerInput);
		}

		/// <summary>
		/// Returns the button of a local save slot, or of a coop slot, or null for a child that has
		/// neither.
		/// </summary>
		static Selectable GetGameSlotSelectable(int index, Transform slots)
		{
			var t = slots.GetChild(index);
			GameSlot gs = t.GetComponent<GameSlot>();
			if (gs)
				return gs.button;
			NetGameSlot ngs = t.GetComponent<NetGameSlot>();
			if (ngs)
				return ngs.button;
			return null;
		}

		List<Window> m_openWindows = new List<Window>();

		/// <summary>
		/// Every window whose open and close should be tracked must pass through here, or it will
		/// not appear in m_openWindows.
		/// </summary>
		void InitWindow(Window window)
		{
			window.onOpen += OnOpenWindow;
			window.onClose += OnCloseWindow;
			window.SetControlInfoPanel(m_controlInfoPanel);
		}

		/// <summary>
		/// The completion callback closes the customisation window before passing on the chosen
		/// customisation; onClose is stored on the window for when it is closed.
		/// </summary>
		void ShowCustomisationWindow(Action<Hero.Customisation> customisationComplete, Action onClose = null)
		{
			_CustomisationWindow.onCloseWindow = onClose;
			_CustomisationWindow.Reset();
			_CustomisationWindow.customisationComplete = delegate(Hero.Customisation c)
			{
				_CustomisationWindow.CloseWindow();
				customisationComplete(c);
			};
			_CustomisationWindow.OpenWindow();
		}

		/// <summary>
		/// Customisation is needed when there is no save (a new game, index -1) or the save was
		/// written before CUSTOMISATION_VERSION, e.g. a 0.9.90 save when the threshold is 0.9.94.
		/// needCustomisation is told the result before anything opens, and completeAction gets null
		/// when the saved customisation is kept.
		/// </summary>
		void CustomiseIfNeeded(int saveIndex, Action<bool> needCustomisation, Action<Hero.Customisation?> completeAction, Action onClose = null)
		{
			var save = m_gameSaves.GetSave(saveIndex);
			bool needCust = save == null || IsBeforeCustomisation(save.info.gameVersion);
			if(needCustomisation!= null)
				needCustomisation(needCust);
			if (needCust)
			{
				ShowCustomisationWindow((Hero.Customisation c) => 
				{
					completeAction(c);
				}, onClose);
			}
			else
			{
				completeAction(null);
			}
		}

		/// <summary>
		/// The couch window calls selectHero with the save indexes already taken; the done callback
		/// tells it the selection has ended.
		/// </summary>
		void ShowCouchWindow(Action<Tuple<int, IInputActions, Hero.Customisation?>[]> startGame, bool survivalMode = false)
		{
			_StartCouchWindow.SetSurvivalMode(survivalMode);
			_StartCouchWindow.selectHero = delegate(int[] excludeHeroes)
			{
				bool willCustomise = false;
				bool doneCalled = false;
				// done can be reached both from completing a selection and from closing a window,
				// so doneCalled makes sure onHeroSelectionDone runs once per selection.
				Action done = () => 
				{ 
					if (doneCalled)
						return;
					doneCalled = true;
					_StartCouchWindow.onHeroSelectionDone(); 
				};
				if (survivalMode)
				{
					ShowCustomisationWindow((Hero.Customisation c) =>
					{
						_StartCouchWindow.onHeroSelected(-1, c);
						done();
					}, done);
				}
				else
				{
					// The select window is closed from the needCustomisation callback before
					// customising, so willCustomise stops that close from ending the selection
					// early.
					_SelectHeroWindow.onCloseWindow = delegate()
					{
						if (!willCustomise)
							done();
					};
					_SelectHeroWindow.onHeroSelected = delegate(int saveIndex)
					{
						CustomiseIfNeeded(
							saveIndex,
							delegate (bool needCustomisation)
							{
								willCustomise = needCustomisation;
								_SelectHeroWindow.CloseWindow();
							},
							delegate (Hero.Customisation? c)
							{
								_StartCouchWindow.onHeroSelected(saveIndex, c);
								done();
							},
							done
						);
					};
					_SelectHeroWindow.ResetHeroList(excludeHeroes);
					_SelectHeroWindow.OpenWindow();
				}
			};
			_StartCouchWindow.startGame = startGame;
			// Input is reset for couch play before the window opens, so each player can join with
			// a device.
			ResetInput(true);
			_StartCouchWindow.OpenWindow();
		}

		void SetGameEventNavigation(Transform slots)
		{
			// When survival is closed, the event buttons are null, which clears the up and right links
			// from the slots.
			Selectable firstSlot = GetGameSlotSelectable(0, slots);
			var playEventButton = m_menuData.survivalOpen ? _ButtonPlayGameEvent : null;
			var eventScoresButton = m_menuData.survivalOpen ? _ButtonGameEventScores : null;
			NavigationBuilder.SetUp(firstSlot, playEventButton);
			NavigationBuilder.SetLeft(playEventButton, firstSlot);
			NavigationBuilder.SetDown(playEventButton, eventScoresButton);
			NavigationBuilder.SetLeft(eventScoresButton, firstSlot);
			NavigationBuilder.SetDown(eventScoresButton, firstSlot);
			// Every slot points right to the event play button, or to nothing while survival is
			// locked.
			for (int i = 0; i < slots.childCount; i++)
			{
				NavigationBuilder.SetRight(GetGameSlotSelectable(i, slots), playEventButton);
			}
		}

		/// <summary>
		/// The story trophy button sits to the left of every slot and leads right and down to the
		/// first slot.
		/// </summary>
		void SetTrophiesNavigation(Transform slots)
		{
			Selectable firstSlot = GetGameSlotSelectable(0, slots);
			var trophy = _TrophyStory._Button;
			NavigationBuilder.SetRight(trophy, firstSlot);
			NavigationBuilder.SetDown(trophy, firstSlot);
			for (int i = 0; i < slots.childCount; i++)
			{
				NavigationBuilder.SetLeft(GetGameSlotSelectable(i, slots), trophy);
			}
		}

		bool IsBeforeCustomisation(GameVersion gameVersion)
		{
			return gameVersion < CUSTOMISATION_VERSION;
		}

		/// <summary>
		/// Needs at least two bottom children; active buttons are chained left to right with open
		/// ends, and each leads up to the last child of the slot list.
		/// </summary>
		void BuildBottomButtonsNavigation(Transform saveSlots)
		{
			if (_BottomButtons.childCount < 2)
				return;
			Selectable top = saveSlots.GetChild(saveSlots.childCount - 1).GetComponent<Selectable>();
			Selectable prev = null;
			foreach (Transform child in _BottomButtons)
			{
				var button = child.gameObject.GetComponent<Selectable>();
				if (button && button.gameObject.activeSelf)
				{
					if (prev == null)
					{
						NavigationBuilder.SetLeft(button, null);
					}
					else
					{
						NavigationBuilder.SetRight(prev, button);
						NavigationBuilder.SetLeft(button, prev);
					}
					NavigationBuilder.SetUp(button, top);
					prev = button;
				}
			}
			NavigationBuilder.SetRight(prev, null);
		}

		bool IsConnected()
		{
			return App.server.connected;
		}

		void ResetConnectionTime()
		{
			m_connectionTime = GameTime.realTime;
		}

		bool m_connectionStarted = false;

		double m_connectionTime;

		/// <summary>
		/// Closes the topmost window repeatedly, at most ten times, so a window that stays in the
		/// list after closing cannot keep the loop running.
		/// </summary>
		void CloseAllWindows()
		{
			for (int i = 0; m_openWindows.Count > 0 && i < 10; i++)
			{
				m_openWindows[m_openWindows.Count - 1].CloseWindow();
			}
		}

		/// <summary>
		/// Shows the effect only when a trophy is complete and was not recorded as complete, then
		/// records it; every other case hides the effect.
		/// </summary>
		static void UpdateTrophyEffect(bool complete, ref bool menuComplete, Trophy trophy)
		{
			if (!menuComplete && complete)
			{
				menuComplete = true;
				trophy._Effect.SetActive(true);
				return;
			}
			trophy._Effect.SetActive(false);
		}

		bool m_initialized = false;
		rpg.game.GameMode m_gameMode;
	}
}
