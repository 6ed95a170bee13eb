/*
 * Runs the map screen's HUD every frame. Update sends input to whichever modal window is open,
 * opens the pause window from a click on the pause button or from cancel and pause input, and in
 * co-op games fills the player panels. Awake wires the window open and close events so that the
 * canvas group is interactable only while a window is open. On consoles with a gamepad, Awake also
 * creates one control-info panel that the map and all three windows share. A
 * controller-disconnected window, while shown, stops all other per-frame handling.
 */
using rpg.gameitem;
using rpg.player;
using rpg.game;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using pellavel;
using pellavel.unity;
using System;
using System.Linq;

namespace rpg.ui
{
    public class HUDMap : MonoBehaviour
    {
        [SerializeField]
        Window _DisconnectedWindow;
        [SerializeField]
        Button _ButtonPause;
        [SerializeField]
        PauseWindow _PauseWindow;
        [SerializeField]
        BuyFullVersionWindow _BuyFullVersionWindow;
        [SerializeField]
        GameObject _CoopObject;
        [SerializeField]
        Player[] _CoopPlayers;
        [SerializeField]
        Sprite[] _CoopIndicators;
        [SerializeField]
        Canvas _Canvas;
        [SerializeField]
        CanvasGroup _CanvasGroup;

        ControlInfoPanel m_controlInfoPanel;

        List<RaycastResult> m_raycastResults = new List<RaycastResult>();
        GraphicRaycaster m_raycaster;

        [System.Serializable]
        class Player
        {
            public GameObject _Object;
            public Image _Icon;
            public Image _CoopIndicator;
            public Text _Name;
            public Text _Health;
            public Slider _HealthBar;
            public Text _HeroLevel;
        }

        /// <summary>
        /// True while any of the three HUD windows is open.
        /// </summary>
        public bool paused
        {
            get
            {
                return _PauseWindow.open || _DisconnectedWindow.open || _BuyFullVersionWindow.open;
            }
        }

        void Awake()
        {
            // The raycaster is used in Update to hit-test the pause button by hand when no window
            // is open.
            m_raycaster = _Canvas.GetComponent<GraphicRaycaster>();

            // Input must be assigned before the control-info check below and before Update reads
            // UI.input.
            GameInput.SetInputToFirstAssigned();
            
            if(GameInput.isGamepadPresent && Platform.console)
            {
                m_controlInfoPanel = ObjectCreator.CreateControlInfoPanel();
                if(m_controlInfoPanel)
                {
                    m_controlInfoPanel.transform.SetParent(_Canvas.transform, false);
                    _PauseWindow.SetControlInfoPanel(m_controlInfoPanel);
                    _BuyFullVersionWindow.SetControlInfoPanel(m_controlInfoPanel);
                    _DisconnectedWindow.SetControlInfoPanel(m_controlInfoPanel);
                    // Shows the map's own hints until a window replaces them; OnCloseWindow
                    // restores them.
                    UpdateMapControlInfoPanel();
                }
            }

            Localization.LocalizeUI(gameObject);

            _PauseWindow.onOpen += OnOpenWindow;
            _PauseWindow.onClose += OnCloseWindow;
            _BuyFullVersionWindow.onOpen += OnOpenWindow;
            _BuyFullVersionWindow.onClose += OnCloseWindow;
            _DisconnectedWindow.onOpen += OnOpenWindow;

            // Starts non-interactable; OnOpenWindow enables it and OnCloseWindow disables it
            // again.
            _CanvasGroup.interactable = false;
            _CoopObject.SetActive(App.isCoop);
        }

        public void UI_RateUs()
        {
            GameHelpers.OpenRateUs("map_in_development");
        }

        public void UI_Exit()
        {
            App.LoadMainMenu();
        }

        public void ShowBuyFullVersionWindow()
        {
        }

        public void Update()
        {
            UI.Update();

            // When a controller drops and no disconnect window is showing yet, game time is
            // frozen. A window is then created whose close callback sets timeScale back to 1.
            if(!ControllerDisconnectedWindow.isActive && ControllerDisconnectedWindow.IsAnyControllerDisconnected())
            {
                Time.timeScale = 0;
                ControllerDisconnectedWindow.CreateWindow(_Canvas.transform, () => { Time.timeScale = 1; });
            }

            // Nothing else runs while the disconnect window is up, so that window alone handles
            // input.
            if(ControllerDisconnectedWindow.isActive) return;

            // The open check makes the disconnected window open once, not on every frame the
            // server is out of game.
            if(!App.server.inGame && !_DisconnectedWindow.open)
            {
                _DisconnectedWindow.OpenWindow();
            }

            // Stops this frame's cancel or pause input from acting on a pause window the click
            // just opened. Because activeWindow was chosen before the click, a pause press would
            // otherwise find the window open and close it at once.
            bool pauseOpenedByClick = false;

            float deltaTime = GameTime.gameDeltaTime;

            // The pause window wins over the buy window when both are open. The disconnected
            // window is never chosen here, so it gets no ManualUpdate from this method.
            Window activeWindow = null;
            if(_PauseWindow.open)
            {
                activeWindow = _PauseWindow;
            }
            else if(_BuyFullVersionWindow.open)
            {
                activeWindow = _BuyFullVersionWindow;
            }

            // An open window consumes the frame with game delta time. Mouse clicks are raycast
            // only when no window is open.
            if(activeWindow)
            {
                activeWindow.ManualUpdate(deltaTime);
            }
            else if(Input.GetKeyDown(KeyCode.Mouse0))
            {
                PointerEventData eventData = new PointerEventData(EventSystem.current);
                eventData.position = Input.mousePosition;
                // The result list is reused between clicks, so it is cleared before each raycast;
                // the loop stops at the first hit on the pause button.
                m_raycastResults.Clear();
                m_raycaster.Raycast(eventData, m_raycastResults);
                foreach(RaycastResult r in m_raycastResults)
                {
                    if(r.gameObject == _ButtonPause.gameObject)
                    {
                        _PauseWindow.OpenWindow();
                        pauseOpenedByClick = true;
                        break;
                    }
                }
            }

            if(!pauseOpenedByClick && (UI.input != null))
            {
                // Cancel first goes to the active window's OnCancel; if that returns false, the
                // window is closed. With no window open, cancel opens pause instead.
                if(UI.input.cancel.down)
                {
                    if(activeWindow)
                    {
                        if(!activeWindow.OnCancel())
                        {
                            activeWindow.CloseWindow();
                        }
                    }
                    else
                    {
                        _PauseWindow.OpenWindow();
                    }
                }
                else if(UI.input.pause.down)
                {
                    // Pause toggles the pause window, but OnCancel gets the chance to consume the
                    // press before the window is closed.
                    if(!_PauseWindow.open)
                    {
                        _PauseWindow.OpenWindow();
                    }
                    else if(!_PauseWindow.OnCancel())
                    {
                        _PauseWindow.CloseWindow();
                    }
                }
            }

            if(App.isCoop)
            {
                UpdateCoop();
            }
        }

        void OnOpenWindow(Window w)
        {
            _CanvasGroup.interactable = true;
        }

        void OnCloseWindow(Window w)
        {
            _CanvasGroup.interactable = false;
            UpdateMapControlInfoPanel();
        }

        void UpdateMapControlInfoPanel()
        {
            if(m_controlInfoPanel)
            {
                m_controlInfoPanel.UpdateInfos(new ControlInfo.ControlType[] { ControlInfo.ControlType.SelectLocation, ControlInfo.ControlType.ScrollMap, ControlInfo.ControlType.Apply, ControlInfo.ControlType.Pause });
            }
        }

        /// <summary>
        /// Remote players, sorted by coopID, fill the panel slots after the local heroes. Slots
        /// from heroCount up to 3 are hidden, so _CoopPlayers needs at least four entries. Example:
        /// with heroCount 3 and localHeroCount 1, slot 0 gets the local hero, slots 1 and 2 get
        /// players[0] and players[1], and slot 3 is hidden.
        /// </summary>
        void UpdateCoop()
        {
            List<Coop.IPlayer> players = App.coop.players.ToList();

            players.RemoveAll((Coop.IPlayer p) =>
            {
                return App.game.IsLocalHero(p.hero.instanceID);
            });

            //order players by coopID
            players.Sort((Coop.IPlayer p1, Coop.IPlayer p2) =>
            {
                return p1.coopID.CompareTo(p2.coopID);
            });

            int heroCount = App.game.heroCount;
            int localHeroCount = App.game.localHeroCount;

            //Setup local players
            for(int i = 0; i < localHeroCount; i++)
            {
                Hero h = App.game.localHeroes[i];

                SetupPlayer(i, h, App.coop.GetPlayer(h.instanceID));
            }

            //Setup icons for non local players
            for(int i = localHeroCount; i < heroCount; i++)
            {
                // Relies on the remote list holding at least heroCount minus localHeroCount
                // players.
                Coop.IPlayer player = players[i - localHeroCount];

                SetupPlayer(i, player.hero, player);
            }

            for(int i = heroCount; i < 4; i++)
            {
                _CoopPlayers[i]._Object.SetActive(false);
            }
        }

        /// <summary>
        /// Fills one panel slot. A null hero hides the slot. A null player means no co-op entry, so
        /// the name and indicator are hidden and health comes from the hero.
        /// </summary>
        private void SetupPlayer(int playerIndex, Hero hero, Coop.IPlayer player)
        {
            Player coopPlayer = _CoopPlayers[playerIndex];

            if(!hero)
            {
                coopPlayer._Object.SetActive(false);
                return;
            }

            coopPlayer._Icon.sprite = HeroCustomisationTextures.GetFullSprite(hero.instanceID);

            if(player == null)
            {
                coopPlayer._Name.gameObject.SetActive(false);
                coopPlayer._CoopIndicator.gameObject.SetActive(false);
            }
            else
            {
                coopPlayer._Name.gameObject.SetActive(true);
                coopPlayer._CoopIndicator.gameObject.SetActive(true);
                coopPlayer._Name.text = player.name;
                // coopID is used directly as an index, so _CoopIndicators must cover every coopID
                // in use.
                coopPlayer._CoopIndicator.sprite = _CoopIndicators[player.coopID];
            }

            // The co-op player's health and maxHealth take priority over the hero's, so the text
            // and the bar agree.
            int health = player != null ? player.health : hero.uiHealth;
            coopPlayer._Health.gameObject.SetActive(true);
            coopPlayer._Health.text = health.ToString();

            coopPlayer._HeroLevel.text = hero.level.ToString();

            coopPlayer._HealthBar.minValue = 0;
            coopPlayer._HealthBar.maxValue = player != null ? player.maxHealth : hero.maxHealth;
            coopPlayer._HealthBar.value = health;
            
            if(coopPlayer._Object)
            {
                coopPlayer._Object.SetActive(true);
            } 
        }
    }
}
