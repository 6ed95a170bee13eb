/*
 * Intro screen that shows either the console set or the default set of skip controls, chosen by
 * Platform.console in Awake. Each frame it keeps UI focus on whichever skip control is visible.
 * While the show-skip button is visible and the skip button is still hidden, focus stays on the
 * show-skip button. Otherwise, once the skip button is visible, it takes focus.
 */
using UnityEngine;
using UnityEngine.UI;
using pellavel;
using pellavel.unity;

namespace rpg.ui
{
    public class Intro : MonoBehaviour
    {
        [System.Serializable]
        class PlatformDepend
        {
            public Button _ShowSkipButton;
            public Button _SkipButton;
            public Text _StartText;

            /// <summary>
            /// Any control left unassigned in a set is skipped, so a platform set may omit some of
            /// them.
            /// </summary>
            public void SetActive(bool active)
            {
                if(_ShowSkipButton)
                {
                    _ShowSkipButton.gameObject.SetActive(active);
                }
                if(_SkipButton)
                {
                    _SkipButton.gameObject.SetActive(active);
                }
                if(_StartText)
                {
                    _StartText.gameObject.SetActive(active);
                }
            }
        }

        [SerializeField]
        PlatformDepend _Default;
        [SerializeField]
        PlatformDepend _Xbox;

        PlatformDepend m_current;

        void Awake()
        {
            bool consolePlatform = Platform.console;

            _Default.SetActive(!consolePlatform);
            _Xbox.SetActive(consolePlatform);

            // Update reads only this chosen set; the other set stays hidden.
            m_current = consolePlatform ? _Xbox : _Default;

            Localization.LocalizeUI(gameObject);

            GameInput.SetInputToFirstAssigned();
        }

        void Update()
        {
            UI.Update();

            if(m_current._ShowSkipButton && m_current._ShowSkipButton.gameObject.activeInHierarchy)
            {
                if(UI.selected != m_current._ShowSkipButton && !m_current._SkipButton.gameObject.activeSelf)
                {
                    UI.Select(m_current._ShowSkipButton);
                }
            }
            else if(m_current._SkipButton.gameObject.activeInHierarchy)
            {
                if(UI.selected != m_current._SkipButton)
                {
                    UI.Select(m_current._SkipButton);
                }
            }
        }
    }
}
