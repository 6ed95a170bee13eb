/*
 * Builds and runs a tabbed options screen. Init sets up a tab group and creates one ControlSlot
 * per entry in _Controls, chaining up/down navigation between them. It then copies the current
 * settings into the graphics, audio, game and language widgets, and only after that attaches
 * listeners that write changes back into App.settings, Sound and GameInput. Most settings take
 * effect at once, but a resolution change is staged and applied through UI_ApplyGraphicsChanges,
 * which reverts unless confirmed. ManualUpdate is driven by the owner: it cycles tabs, scrolls the
 * controls list, expires the pending revert and updates an open changelog. Init must run before
 * the window is opened or updated, because it creates the slots, tab array and auto-scroll used
 * there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using pellavel;
using pellavel.math;
using pellavel.unity;
using System.Linq;

namespace rpg.ui
{
	public class OptionsWindow : Window
	{
		[Header("Tabs")]
		[SerializeField] Toggle _ToggleControls = null;
		[SerializeField] Toggle _ToggleGraphics = null;
		[SerializeField] Toggle _ToggleAudio = null;
		[SerializeField] Toggle _ToggleGame = null;
		[SerializeField] Toggle _ToggleLanguage = null;

		[Header("Controls")]
		[SerializeField] GameObject _ControlsObject = null;
		[SerializeField] GameObject _ControlsObjectConsole = null;
		[SerializeField] RectTransform _ControlsParent = null;
		/// <summary>
		/// Defaults to every ControlType value in declaration order, and one slot is created per
		/// entry. Init needs at least one entry, because it links navigation to the last slot and
		/// the Controls tab selects the first.
		/// </summary>
		[SerializeField] ControlType[] _Controls = (ControlType[]) Enum.GetValues(typeof(ControlType));
		[SerializeField] Slider _ControllerDeadZone = null;
		[SerializeField] AudioSource _ButtonSound = null;
		[SerializeField] RectTransform _BlockPanel = null;
		[SerializeField] Button _SetDefaultControls = null;
		[SerializeField] ScrollRect _ControlsScrollRect = null;
		[SerializeField] Transform _GamepadMap1Point = null;
		[SerializeField] Transform _GamepadMap2Point = null;
		[SerializeField] Transform _GamepadMap3Point = null;

		[Header("Graphics")]
		[SerializeField] Toggle _Bloom = null;
		[SerializeField] Toggle _ColorGrading = null;
		[SerializeField] Toggle _Fullscreen = null;
		[SerializeField] ListControl _Antialiasing = null;
		[SerializeField] Toggle _VSync = null;
		[SerializeField] ListControl _Resolution = null;
		[SerializeField] GameObject _FullscreenObject = null;
		[SerializeField] GameObject _VSyncObject = null;
		[SerializeField] GameObject _ResolutionObject = null;
		[SerializeField] GameObject _ApplyGraphicsChangesObject = null;
		[SerializeField] YesNoWindow _ConfirmGraphicsChangesWindow = null;

		[Header("Sound")]
		[SerializeField] Slider _SoundVolume = null;
		[SerializeField] Slider _MusicVolume = null;

		[Header("Game")]
		[SerializeField] GameObject _GamePanelObject = null;
		[SerializeField] InputField _PlayerName = null;
		[SerializeField] GameObject _PlayerNameObject = null;
		[SerializeField] Toggle _AutoAttack = null;
		[SerializeField] Toggle _CoopIndicator = null;
		[SerializeField] Toggle _FriendlyKick = null;
		[SerializeField] Toggle _ShowMoveStick = null;
		[SerializeField] GameObject _ShowMoveStickObject = null;
		[SerializeField] GameObject _ChangelogObject = null;
		[SerializeField] Transform _ChangelogParent = null;

		[Header("Language")]
		[SerializeField] Language[] _Languages = null;
		[SerializeField] ScrollRect _LanguagesScrollRect = null;

		AutoScroll m_controlsAutoScroll;
		/// <summary>
		/// Holds the original parent of the object that is listening for a new binding, so it can
		/// be put back afterwards. A single field means only one slot can listen at a time.
		/// </summary>
		Transform m_listenObjParent;
		/// <summary>
		/// The tabs cycled by the tabLeft/tabRight input. In game mode the language tab is left
		/// out.
		/// </summary>
		Toggle[] m_toggles;
		/// <summary>
		/// Non-null only while a graphics change awaits confirmation. It is cleared on confirm, on
		/// revert, or once ManualUpdate finds it true.
		/// </summary>
		WaitTimer m_revertGraphicsTimer;
		/// <summary>
		/// Restores the resolution captured before the last apply. It is null when nothing is
		/// pending.
		/// </summary>
		Action m_revertGraphicsAction;
		List<ControlSlot> m_controlSlots = new List<ControlSlot>();
		/// <summary>
		/// Confirmation text without the countdown suffix. It is captured only when resolution
		/// changes are supported.
		/// </summary>
		String m_initialConfirmGraphicsChangesWindowText;
		ChangelogWindow m_changeLog;

		//------------------------------------------------------
		// PUBLIC
		//------------------------------------------------------
		public void Init(bool gameMode)
		{
			m_controlSlots.Capacity = _Controls.Length;

			List<Toggle> toggles = new List<Toggle>(new Toggle[] { _ToggleControls, _ToggleGraphics, _ToggleAudio, _ToggleGame, _ToggleLanguage }); 
			ToggleGroup tabGroup = gameObject.AddComponent<ToggleGroup>();
			toggles.ForEach(tabGroup.RegisterToggle);
			// Hides the Controls tab on touch devices unless a gamepad is connected.
			_ToggleControls.gameObject.SetActive(!App.isTouchMode || GameInput.isGamepadPresent);

			_ControlsObject.SetActive(true);
			_ControlsObjectConsole.SetActive(false);

			if(gameMode)
			{
				// Removing the tab here only keeps it out of m_toggles, so tab cycling skips it.
				// It is still registered in the group, and below it is made non-interactable.
				toggles.Remove(_ToggleLanguage);
			}

			m_toggles = toggles.ToArray();

			_ToggleControls.onValueChanged.AddListener((isOn) =>
			{
				if(isOn)
				{
					// Moves focus to the first binding slot and refreshes every slot, so bindings
					// changed elsewhere show up when the tab is entered.
					UI.Select(m_controlSlots[0].selectable);
					UpdateControlSlots();
				}
			});

			_ToggleGraphics.onValueChanged.AddListener((isOn) =>
			{
				if(isOn)
				{
					UI.Select(_Bloom);
				}
			});

			_ToggleAudio.onValueChanged.AddListener((isOn) =>
			{
				if(isOn)
				{
					UI.Select(_MusicVolume);
				}
			});

			_ToggleGame.onValueChanged.AddListener((isOn) =>
			{
				if(isOn)
				{
					UI.Select(_AutoAttack);
				}
			});

			if(!gameMode)
			{
				_ToggleLanguage.onValueChanged.AddListener((isOn) =>
				{
					if(isOn)
					{
						UI.Select(_Languages[0]._Toggle);
					}
				});
			}
			else
			{
				_ToggleLanguage.interactable = false;
			}

			_PlayerName.onEndEdit.AddListener((playerName) =>
			{
				App.settings.SetPlayerName(playerName);
				App.server.SetPlayerName(playerName);
			});

			ControlSlot lastSlot = null;

			foreach(ControlType controlType in _Controls)
			{
				ControlSlot slot = ObjectCreator.CreateControlSlot();

				slot.Init(controlType);
				// While a slot listens for input, the block panel is shown and the listening
				// object is moved onto it, keeping its world position so it stays visible above
				// the block. When listening ends, the object goes back to its saved parent and all
				// slots are refreshed, since a new binding can change what other slots display.
				slot.onListening = (listening, listObj) =>
				{
					_BlockPanel.gameObject.SetActive(listening);

					if(listening)
					{
						m_listenObjParent = listObj.parent;
						listObj.SetParent(_BlockPanel, true);
					}
					else
					{
						listObj.SetParent(m_listenObjParent, true);
						UpdateControlSlots();
					}
				};
				slot.playButtonSound = () =>
				{
					_ButtonSound.Play();
				};

				// Links each slot's three controls to the same column of the slot above, and the
				// slot above back down to this one, so gamepad navigation moves straight through
				// the column.
				if(lastSlot)
				{
					slot.SetUpNeighbours(lastSlot.control1, lastSlot.control2, lastSlot.control3);
					lastSlot.SetDownNeighbours(slot.control1, slot.control2, slot.control3);
				}

				slot.transform.SetParent(_ControlsParent, false);
				m_controlSlots.Add(slot);
				lastSlot = slot;
			}

			// All three columns of the last slot lead down to the dead-zone slider, and the
			// slider's up leads back to the first column of the last slot.
			lastSlot.SetDownNeighbours(_ControllerDeadZone, _ControllerDeadZone, _ControllerDeadZone);
			NavigationBuilder.SetUp(_ControllerDeadZone, lastSlot.control1);
			// A normalized position of 1 scrolls the list to the top.
			_ControlsScrollRect.verticalNormalizedPosition = 1;

			_ApplyGraphicsChangesObject.SetActive(false);
			
			List<string> values = new List<string>();

			// Adds one entry per anti-aliasing mode, from 0 up to the platform maximum inclusive,
			// so a list index equals the enum value. For example, a maximum of 2 gives three
			// entries, for modes 0, 1 and 2. Each label is the localized text for the lowercased
			// enum name.
			for(int i = 0; i <= (int) App.settings.graphics.maxPlatformSupportedAntialiasing; i++)
			{
				values.Add(Localization.GetUIText(((App.AntiAliasingMode) i).ToString().ToLower()));
			}

			_Antialiasing.SetValues(values.ToArray());

			if(App.settings.graphics.resolutionChangesSupported)
			{
				List<string> resolutions = new List<string>(App.settings.graphics.availableResolutions.Length);

				foreach(Resolution resolution in App.settings.graphics.availableResolutions)
				{
					// Builds labels such as 1920x1080, in the same order as availableResolutions,
					// so the selected index matches a resolution index.
					resolutions.Add(resolution.width.ToString() + "x" + resolution.height);
				}

				_Resolution.SetValues(resolutions.ToArray());
				m_initialConfirmGraphicsChangesWindowText = _ConfirmGraphicsChangesWindow.text;
			}
			else
			{
				_Resolution.gameObject.SetActive(false);
			}

			m_controlsAutoScroll = new AutoScroll();
			// The controls list scrolls itself as focus moves. ManualUpdate advances it only while
			// the Controls tab is on.
			m_controlsAutoScroll.Init(_ControlsScrollRect, 0.2f, 0.8f, true);

			// The widgets are filled before any listener is attached. Setting isOn or value here
			// therefore cannot write back into settings or trigger App.ApplyGraphicsSettings.
			UpdateControls();
			UpdateGraphics();
			UpdateSounds();
			UpdateGame();
			UpdateLanguages();

			_Bloom.onValueChanged.AddListener((isOn) =>
			{
				App.settings.graphics.bloom = isOn;
			});

			_ColorGrading.onValueChanged.AddListener((isOn) =>
			{
				App.settings.graphics.colorGrading = isOn;
			});

			_Fullscreen.onValueChanged.AddListener((isOn) =>
			{
				App.settings.graphics.fullscreen = isOn;
				App.ApplyGraphicsSettings();
			});

			_Antialiasing.onSelectedIndexChanged = (index) =>
			{
				App.settings.graphics.antiAliasingMode = (App.AntiAliasingMode) index;
				App.ApplyGraphicsSettings();
			};

			_VSync.onValueChanged.AddListener((isOn) =>
			{
				App.settings.graphics.vsynk = isOn;
				App.ApplyGraphicsSettings();
			});

			_Resolution.onSelectedIndexChanged = (index) =>
			{
				// Choosing a resolution does not apply it. It only shows the apply button when the
				// choice differs from the active resolution, and UI_ApplyGraphicsChanges does the
				// rest.
				_ApplyGraphicsChangesObject.SetActive(index != App.settings.graphics.resolutionIndex);
			};

			_AutoAttack.onValueChanged.AddListener((isOn) =>
			{
				App.settings.game.autoAttack = isOn;
			});

			_CoopIndicator.onValueChanged.AddListener((isOn) =>
			{
				App.settings.game.showCoopIndicator = isOn;
			});

			_FriendlyKick.onValueChanged.AddListener((isOn) =>
			{
				App.settings.game.friendlyKick = isOn;
				// The choice is stored locally and also sent to the server. OnOpenWindow allows
				// changing it only for the master.
				App.server.SetFriendlyKick(isOn);
			});

			_ShowMoveStick.onValueChanged.AddListener((isOn) =>
			{
				App.settings.game.showMoveStick = isOn;
			});

			_SoundVolume.onValueChanged.AddListener((volume) =>
			{
				Sound.soundVolume = volume;
			});

			_MusicVolume.onValueChanged.AddListener((volume) =>
			{
				Sound.musicVolume = volume;
			});

			_ControllerDeadZone.onValueChanged.AddListener((deadZone) =>
			{
				GameInput.SetLowerDeadZone(deadZone);
			});

			_ShowMoveStickObject.SetActiveWithChildren(App.isTouchMode);
		}

		//------------------------------------------------------
		public void UI_SelectTab(String tabName)
		{
			// Only the game tab reloads its values on selection, which picks up a player name or
			// game settings changed since Init.
			if(tabName == "game")
			{
				UpdateGame();
			}
		}

		//------------------------------------------------------
		public void UI_ApplyGraphicsChanges()
		{
			// Captured before the new resolution is set, so the revert closure restores the
			// previous one even after settings change.
			int currentIndex = App.settings.graphics.resolutionIndex;

			if(App.settings.graphics.resolutionChangesSupported)
			{
				App.SetResolution(_Resolution.selectedIndex);
			}

			App.ApplyGraphicsSettings();

			// Shared by three paths: the No button, the timer expiring in ManualUpdate, and
			// nothing else. It restores and applies the old resolution, syncs the list, hides the
			// apply button and clears the pending state. It closes the confirmation window only if
			// that window is still open, because on the No path it may already be closing.
			m_revertGraphicsAction = () =>
			{
				App.SetResolution(currentIndex);
				App.ApplyGraphicsSettings();
				_Resolution.selectedIndex = App.settings.graphics.resolutionIndex;
				_ApplyGraphicsChangesObject.SetActive(false);
				m_revertGraphicsAction = null;
				m_revertGraphicsTimer = null;

				if(_ConfirmGraphicsChangesWindow.open)
				{
					_ConfirmGraphicsChangesWindow.CloseWindow();
				}
			};

			// Starts the countdown that ManualUpdate shows and acts on. Each call replaces the
			// previous timer and handlers.
			m_revertGraphicsTimer = new WaitTimer(10);
			_ConfirmGraphicsChangesWindow.onNo = () => 
			{
				m_revertGraphicsAction();
			};

			// Confirming keeps the new resolution and just drops the pending revert.
			_ConfirmGraphicsChangesWindow.onYes = () =>
			{
				_ApplyGraphicsChangesObject.SetActive(false);
				m_revertGraphicsAction = null;
				m_revertGraphicsTimer = null;
			};

			_ConfirmGraphicsChangesWindow.onClose = (w) => UI.Select(_Resolution.selectable);
			_ConfirmGraphicsChangesWindow.OpenWindow();
		}

		//------------------------------------------------------
		public void UI_SetControlsToDefault()
		{
			GameInput.ResetToDefaults();
			// Resetting the bindings also resets the dead zone, so the slider is synced. This
			// fires its listener, which writes the same value back to GameInput.
			_ControllerDeadZone.value = GameInput.GetLowerDeadZone();
			UpdateControlSlots();
		}

		//------------------------------------------------------
		public void UI_SetLanguage(String languageCode)
		{
			// Picking the active language does nothing. Any other choice reloads the main menu so
			// the UI is rebuilt in the new language.
			if(Localization.currentLanguage == languageCode)
			{
				return;
			}

			App.SetLanguage(languageCode);
			App.LoadMainMenu();
		}

		//------------------------------------------------------
		public void UI_OpenChangelog()
		{
			// The changelog is created, localized and parented once, then reused on later opens.
			if(!m_changeLog)
            {
				m_changeLog = ObjectCreator.CreateChangelog();
				Localization.LocalizeUI(m_changeLog.gameObject);
				m_changeLog.transform.SetParent(_ChangelogParent, false);
            }

			m_changeLog.OpenWindow();
		}

		//------------------------------------------------------
		IEnumerator OpenInFileBrowser(String filePath)
		{
			yield return new WaitForSecondsRealtime(5f);
			NativeFileBrowser.Open(filePath);
		}

		//------------------------------------------------------
		// PROTECTED
		//------------------------------------------------------
		protected override void OnOpenWindow()
		{
			// Switching off and then on lets the Controls tab's onValueChanged handler run again
			// even if it was already selected, so focus returns to the first slot and the slots
			// are refreshed.
			_ToggleControls.isOn = false;
			_ToggleControls.isOn = true;

			_FriendlyKick.interactable = App.isMaster;
			// Navigation for the game panel is rebuilt on every open, since which of its controls
			// can be interacted with, such as the friendly-kick toggle, can change between opens.
			NavigationBuilder.BuildNavigation(_GamePanelObject, NavigationBuilder.NavigationMode.Vertical, false);
		}

		//------------------------------------------------------
		public override bool OnCancel()
		{
			// An open changelog takes the cancel and closes first. Otherwise the base window
			// decides.
			if(m_changeLog && m_changeLog.open)
            {
				m_changeLog.CloseWindow();
				return true;
			}

			return base.OnCancel();
		}

		//------------------------------------------------------
		protected override void OnCloseWindow()
		{
			if(m_changeLog && m_changeLog.open)
			{
				m_changeLog.CloseWindow();
			}

			base.OnCloseWindow();
		}

		//------------------------------------------------------
		public override void ManualUpdate(float dt)
		{
			base.ManualUpdate(dt);

			if(UI.input != null)
			{
				if(UI.input.tabLeft.down)
				{
					// Finds the index of the tab that is on. First throws if no tab in m_toggles
					// is on, so one must always be selected while this runs. Repeat is then given
					// the index one step over.
					int index = Array.IndexOf(m_toggles, m_toggles.First(t => t.isOn));
					index = pellavel.math.Math.Repeat(index - 1, m_toggles.Length);
					m_toggles[index].isOn = true; 
				}

				if(UI.input.tabRight.down)
				{
					int index = Array.IndexOf(m_toggles, m_toggles.First(t => t.isOn));
					index = pellavel.math.Math.Repeat(index + 1, m_toggles.Length);
					m_toggles[index].isOn = true; 
				}
			}

			if(_ToggleControls.isOn)
			{
				m_controlsAutoScroll.Update(dt);
			}

			// When the revert timer tests true, the pending revert runs and both fields are
			// cleared. Confirm and No clear the timer themselves, so this path is reached only
			// when no answer was given.
			if(m_revertGraphicsTimer)
			{
				if(m_revertGraphicsAction != null)
				{
					m_revertGraphicsAction();
				}

				m_revertGraphicsAction = null;
				m_revertGraphicsTimer = null;
			}

			if(_ConfirmGraphicsChangesWindow.open && m_revertGraphicsTimer != null)
			{
				// Appends the remaining time, rounded to whole units, to the saved base text, for
				// example a suffix of (7).
				_ConfirmGraphicsChangesWindow.text = m_initialConfirmGraphicsChangesWindowText + "(" + m_revertGraphicsTimer.timeLeft.ToString("F0") + ")";
			}

			if(m_changeLog && m_changeLog.open)
			{
				m_changeLog.ManualUpdate(dt);
			}
		}

		//------------------------------------------------------
		void AutoOnToggle(Toggle selected, Toggle toggle)
		{
			if(selected == toggle && !toggle.isOn)
			{
				toggle.isOn = true;
			}
		}

		//------------------------------------------------------
		void UpdateControls()
		{
			_ControllerDeadZone.value = GameInput.GetLowerDeadZone();
		}

		//------------------------------------------------------
		void UpdateGraphics()
		{
			App.IGraphics g = App.settings.graphics;

			_Bloom.isOn = g.bloom;
			_ColorGrading.isOn = g.colorGrading;
			_Fullscreen.isOn = g.fullscreen;
			_VSync.isOn = g.vsynk;
			// The stored mode is clamped to the platform maximum, so the index stays within the
			// list built in Init.
			_Antialiasing.selectedIndex = (int) g.ClampMaxAntialiasing(g.antiAliasingMode);

			if(App.settings.graphics.resolutionChangesSupported)
			{
				_Resolution.selectedIndex = App.settings.graphics.resolutionIndex;
			}
		}

		//------------------------------------------------------
		void UpdateGame()
		{
			_PlayerName.text = App.server.playerName;
			_AutoAttack.isOn = App.settings.game.autoAttack;
			_CoopIndicator.isOn = App.settings.game.showCoopIndicator;
			_FriendlyKick.isOn = App.settings.game.friendlyKick;
			_ShowMoveStick.isOn = App.settings.game.showMoveStick;
		}

		//------------------------------------------------------
		void UpdateLanguages()
		{
			foreach(Language lang in _Languages)
			{
				// Switches on the first language whose code matches the current one. If none
				// matches, no toggle is changed.
				if(lang._LanguageCode == Localization.currentLanguage)
				{
					lang._Toggle.isOn = true;
					break;
				}
			}

			_LanguagesScrollRect.verticalNormalizedPosition = 1;
		}

		//------------------------------------------------------
		void UpdateSounds()
		{
			_SoundVolume.value = Sound.soundVolume;
			_MusicVolume.value = Sound.musicVolume;
		}

		//------------------------------------------------------
		void UpdateControlSlots()
		{
			m_controlSlots.ForEach(s =>
			{
				s.UpdateSlot();
			});
		}

		//------------------------------------------------------
		void CreateGamepadMap(String gamepadMapName, Transform point)
		{
			GamepadMap map = ObjectCreator.CreateGamepadMap(gamepadMapName);

            if(!map)
            {
				return;
			}

			Localization.LocalizeUI(map.gameObject);

			map.transform.SetParent(point, false);
		}

		//------------------------------------------------------
		[Serializable]
		class Language
		{
			/// <summary>
			/// Pairs a language code, which is passed to and compared against Localization, with
			/// the toggle that selects it.
			/// </summary>
			public String _LanguageCode = null;
			public Toggle _Toggle = null;
		}
	}
}
