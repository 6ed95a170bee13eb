/*
 * Runs the in-game pause menu. Awake sets up the difficulty list, chooses which of the two rating
 * buttons to show, and on consoles with a gamepad adds a gamepad map. Each time the menu opens,
 * UpdateWindow works out which travel buttons are visible and usable, from master status, the
 * current location and which levels are open, and then rebuilds vertical navigation. The options
 * window is created lazily in game mode and nested under this one. Cancel, close and ManualUpdate
 * are forwarded to it first, and its settings are applied and saved every time it closes.
 */
using UnityEngine;
using UnityEngine.UI;
using pellavel.unity;
using rpg.game;
using pellavel;

namespace rpg.ui
{
	public class PauseWindow : Window
	{
		[SerializeField] Button _GoCamp = null;
		[SerializeField] Button _GoTavern = null;
		[SerializeField] Button _GoSwamp = null;
		[SerializeField] ListControl _Difficulty = null;
		[SerializeField] GameObject _SocialPanel = null;
		[SerializeField] GameObject _SupportPanel = null;
		[SerializeField] Button _ButtonReview = null;
		[SerializeField] Button _ButtonReviewiOS = null;
		[SerializeField] Button _ButtonReport = null;
		[SerializeField] Transform _GamepadMapParent = null;
		[SerializeField] GameObject _BlockPanel = null;

		OptionsWindow m_optionsWindow;

		//------------------------------------------------------
		protected override void Awake()
		{
			if(_Difficulty)
			{
				// The difficulty list is set from the current difficulty first, and its handler is
				// attached afterwards.
				ListControl.InitAsDifficulty(_Difficulty, App.game.difficulty);
				_Difficulty.onSelectedIndexChanged = (index) =>
				{
					// The cast binds before the addition, so list index 0 maps to the
					// GameDifficulty value 1, index 1 to value 2, and so on.
					App.game.SetDifficulty((GameDifficulty) index + 1);
				};
			}

			// Exactly one of the two rating buttons is shown, depending on App.giveUs5Stars.
			if(_ButtonReviewiOS)
			{
				_ButtonReviewiOS.gameObject.SetActive(App.giveUs5Stars);
			}

			if(_ButtonReview)
			{
				_ButtonReview.gameObject.SetActive(!App.giveUs5Stars);
			}

			if(_GamepadMapParent && GameInput.isGamepadPresent && Platform.console)
			{
				GamepadMap map = ObjectCreator.CreateGamepadMap();
				if(map)
				{
					map.transform.SetParent(_GamepadMapParent, false);
				}
			}

			// The base Awake runs after the serialized widgets are set up.
			base.Awake();
		}

		//------------------------------------------------------
		public void UI_RateUs()
		{
			// Tags the rating request with map_pause on the map scene and game_pause anywhere
			// else.
			GameHelpers.OpenRateUs(App.game.currentLocationID == App.MAP_SCENE ? "map_pause" : "game_pause");
		}

		//------------------------------------------------------
		public void UI_RebuildNavigation()
        {
			RebuildNavigation(false);
        }

		//------------------------------------------------------
		public void UI_OpenOptions()
		{
			if(!m_optionsWindow)
			{
				// Created once and kept for later opens. Init(true) runs in game mode, which
				// disables the language tab.
				m_optionsWindow = ObjectCreator.CreateOptions();
				Localization.LocalizeUI(m_optionsWindow.gameObject);
				m_optionsWindow.transform.SetParent(transform, false);
				// Every time options closes, the changed settings are applied and then saved.
				m_optionsWindow.onClose += (w) =>
				{
					App.UpdateSettings();
					App.SaveSettings();
				};
				// The control info panel is handed over before Init.
				m_optionsWindow.SetControlInfoPanel(controlInfoPanel);
				m_optionsWindow.Init(true);
			}

			m_optionsWindow.OpenWindow();
		}

		//------------------------------------------------------
		public void UI_Report()
		{
			UserReportWindow.ShowReportWindow(UI.input, () =>
			{
				// The first callback passes true, which hides this window and its block panel. The
				// second passes false, which shows them again.
				OnScreenshot(true);
			}, () =>
			{
				OnScreenshot(false);
			}, null);
		}

		//------------------------------------------------------
		// PROTECTED
		//------------------------------------------------------
		protected override void OnOpenWindow()
		{
			UpdateWindow();
		}

		//------------------------------------------------------
		public override bool OnCancel()
		{
			if(m_optionsWindow && m_optionsWindow.open)
			{
				// Options gets the first chance at cancel, for example to close its changelog. If
				// it does not take it, options itself closes and the control info panel is
				// refreshed. Either way the cancel is consumed, so the pause menu stays open.
				if(m_optionsWindow.OnCancel())
				{
					return true;
				}
				m_optionsWindow.CloseWindow();
				UpdateControlInfoPanel();
				return true;
			}

			return base.OnCancel();
		}

		//------------------------------------------------------
		protected override void OnCloseWindow()
		{
			if(m_optionsWindow && m_optionsWindow.open)
			{
				m_optionsWindow.CloseWindow();
			}

			base.OnCloseWindow();
		}

		//------------------------------------------------------
		public override void ManualUpdate(float dt)
		{
			if(m_optionsWindow && m_optionsWindow.open)
			{
				// The nested options window is updated only through this call, and before the base
				// update.
				m_optionsWindow.ManualUpdate(dt);
			}

			base.ManualUpdate(dt);
		}

		//------------------------------------------------------
		// PRIVATE
		//------------------------------------------------------
		void UpdateWindow()
		{
			if(_Difficulty)
			{
				// Difficulty can be changed only when the difficulty parameters allow it, this
				// player is the master, and the current location is not a survival level.
				_Difficulty.interactable = App.game.difficultyParams.canBeChanged && App.isMaster && !Game.IsSurvivalLevel(App.game.currentLocationID);
				_Difficulty.selectedIndex = _Difficulty.selectedIndex;
			}

			// Travel is blocked for anyone but the master, and in one specific location.
			bool travelBlocked = (!App.isMaster || App.game.currentLocationID == "level_c2_road_encounter_first_warrior");
			// Camp is always visible. Tavern and swamp are visible only once their levels are
			// open. Each button is usable only when travel is not blocked and its own condition
			// holds.
			UpdateButtonState(true, !travelBlocked && App.game.gameVariables.IsLevelOpen("level_camp"), _GoCamp);
			UpdateButtonState(App.game.gameVariables.IsLevelOpen(Game.TAVERN_LEVEL), !travelBlocked && App.game.CanGoTavern(), _GoTavern);
			UpdateButtonState(App.game.gameVariables.IsLevelOpen(Game.SWAMP_LEVEL), !travelBlocked && App.game.CanGoSwamp(), _GoSwamp);

			// Navigation is rebuilt after visibility changes, and the first item is selected.
			RebuildNavigation(true);
		}
	
		//------------------------------------------------------
		void RebuildNavigation(bool selectFirst)
        {
			NavigationBuilder.BuildNavigation(gameObject, NavigationBuilder.NavigationMode.Vertical, selectFirst);
		}

		//------------------------------------------------------
		void UpdateButtonState(bool visible, bool interactable, Button button)
		{
			if(!button)
			{
				return;
			}

			button.gameObject.SetActive(visible);
			button.interactable = interactable;
			// The animator trigger matches the new interactable state, so the button's look
			// changes at once.
			button.animator.SetTrigger(interactable ? "Normal" : "Disabled");
		}

		//------------------------------------------------------
		void OnScreenshot(bool on)
		{
			gameObject.SetActive(!on);

			if(_BlockPanel)
			{
				_BlockPanel.SetActive(!on);
			}
		}
	}
}
