/*
 * A start screen for choosing the Xbox user. Init subscribes to the user's sign-in events and
 * shows the current gamertag. Update handles input only in the Default state: when needed it first
 * pauses the game behind a controller-disconnected window, then maps submit to starting the game
 * and uiAction1 to the user picker. m_state gates that input, moving to PickUser while the picker
 * is open, to Started once loading begins, and back to Default after each sign-in result.
 * OnDestroy removes the event handlers.
 */
using pellavel.social;
using pellavel.unity;
using pellavel.utils;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class XboxChooseUserScreen : MonoBehaviour
    {
        [SerializeField] private Button _ChooseCurrentUserButton;
        [SerializeField] private Text _CurrentUserName;
        [SerializeField] private Image _CurrentUserAvatar;

        [SerializeField] private GameObject _ChooseCurrentUserObject;

        [SerializeField] private Canvas _Canvas;

        private enum State
        {
            None,
            Default,
            PickUser,
            Started
        }

        private XBoxUser m_user;
        /// <summary>
        /// Stays None until Init, so Update ignores input before a user is assigned.
        /// </summary>
        private State m_state;

        private void Awake()
        {
            App.SetLanguage(Locale.languageFull);
            Localization.LocalizeUI(gameObject);
        }

        private void OnDestroy()
        {
            if (m_user != null)
            {
                m_user.OnUserSignedIn -= OnUserSignedIn;
                m_user.OnUserSignedOut -= OnUserSignedOut;
            }
        }

        public void Init(XBoxUser user)
        {
            m_user = user;
            // These handlers are removed in OnDestroy.
            m_user.OnUserSignedIn += OnUserSignedIn;
            m_user.OnUserSignedOut += OnUserSignedOut;
            UpdateScreen();
            UI.Select(_ChooseCurrentUserButton);
            // The state becomes Default only after the screen and selection are set, which is when
            // Update starts reading input.
            m_state = State.Default;
        }

        /// <summary>
        /// Each listed status refreshes the screen, removes the loading screen and returns to
        /// Default; any other status leaves the state unchanged.
        /// </summary>
        private void OnUserSignedIn(XBoxUser user, XboxSignInStatus status)
        {
            switch (status)
            {
                case XboxSignInStatus.Success:
                    UpdateScreen();
                    App.DestroyLoading();
                    m_state = State.Default;
                    break;

                case XboxSignInStatus.UserCancel:
                    UpdateScreen();
                    App.DestroyLoading();

                    m_state = State.Default;
                    break;

                case XboxSignInStatus.UserInteractionRequired:
                    UpdateScreen();
                    App.DestroyLoading();

                    m_state = State.Default;
                    break;

                case XboxSignInStatus.Unknown:
                    UpdateScreen();
                    App.DestroyLoading();

                    m_state = State.Default;
                    break;
            }
        }

        private void OnUserSignedOut(XBoxUser user)
        {
            UpdateScreen();
        }

        private void Update()
        {
            switch (m_state)
            {
                case State.None:
                case State.PickUser:
                case State.Started:
                    return;
            }

            if (!ControllerDisconnectedWindow.isActive)
            {
                if (ControllerDisconnectedWindow.IsAnyControllerDisconnected() || !GameInput.isGamepadPresent)
                {
                    // The game stays paused until the disconnected window's callback sets the time
                    // scale back to 1.
                    Time.timeScale = 0;
                    ControllerDisconnectedWindow.CreateWindow(_Canvas.transform, () => { Time.timeScale = 1; });
                }
            }

            if (ControllerDisconnectedWindow.isActive)
            {
                return;
            }

            if (m_user == null)
            {
                return;
            }

            if (GameInput.singlePlayerInput.submit.down)
            {
                ChooseCurrentUser();
            }
            else if (GameInput.singlePlayerInput.uiAction1.down)
            {
                ShowUserPicker();
            }
            else
            {
                // The avatar is built lazily from App.xboxUser once its picture exists.
                // UpdateScreen clears the sprite, so it is rebuilt after a user change.
                if (_CurrentUserAvatar.sprite == null && App.xboxUser.userPicture)
                {
                    _CurrentUserAvatar.sprite = Sprite.Create(App.xboxUser.userPicture, new Rect(0, 0, App.xboxUser.userPicture.width, App.xboxUser.userPicture.height), Vector2.zero);
                }
            }
        }

        private void UpdateScreen()
        {
            // With no signed-in user, the choose-user panel is hidden and the name and avatar keep
            // their old values.
            if (!m_user.signedIn)
            {
                _ChooseCurrentUserObject.SetActive(false);
                return;
            }

            _ChooseCurrentUserObject.SetActive(true);
            _CurrentUserName.text = m_user.gameTag;
            _CurrentUserAvatar.sprite = null;
        }

        public void ShowUserPicker()
        {
            if (m_state != State.Default)
            {
                return;
            }
            m_state = State.PickUser;
            App.CreateLoading();
            // When a user is picked, the state stays PickUser and loading stays up until
            // OnUserSignedIn reports back. When none is picked, both are undone here.
            m_user.PickUser(newUser =>
            {
                if (newUser)
                {
                    _CurrentUserAvatar.sprite = null;
                }
                else
                {
                    m_state = State.Default;
                    App.DestroyLoading();
                }
            });
        }

        public void ChooseCurrentUser()
        {
            if (m_state != State.Default || !m_user.signedIn)
            {
                return;
            }
            // Started blocks any further input before the game begins loading, and the component
            // is then destroyed.
            m_state = State.Started;

            App.XboxLoadGame();
            ObjectHelper.Destroy(this);
        }
    }
}
