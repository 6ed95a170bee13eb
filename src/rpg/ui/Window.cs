/*
 * A base UI window that subclasses extend through the OnOpenWindow, AfterOpenWindow, OnCloseWindow
 * and AfterCloseWindow hooks. OpenWindow and CloseWindow do nothing when the window is already in
 * the target state. In between they save and restore the UI selection, refresh or hide the
 * control-info panel, and fire the inspector UnityEvents and the onOpen and onClose delegates in a
 * fixed order. The owner must call ManualUpdate each frame; it drives auto-scroll and input
 * scrolling only while the window is open.
 */
using System;
using pellavel;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using pellavel.unity;

namespace rpg.ui
{
    public class Window : MonoBehaviour
    {
        public bool open
        {
            get; private set;
        }

        [SerializeField] private Selectable _SelectOnOpen;
        [SerializeField] private UnityEvent _OpenActions;
        [SerializeField] private UnityEvent _CloseActions;
        [SerializeField] private ControlInfo.ControlType[] _ControlInfos;

        [SerializeField] private ScrollRect _VerticalScroll;
        [SerializeField] private ScrollRect _AutoScroll;
        [SerializeField] private float _AutoScrollUp = 0.2f;
        [SerializeField] private float _AutoScrollDown = 0.8f;

        private GameObject m_prevSelection;

        /// <summary>
        /// Starts as the inspector array and can be replaced through SetControlInfos;
        /// UpdateControlInfoPanel pushes it to the panel.
        /// </summary>
        private ControlInfo.ControlType[] m_controlInfos;

        private AutoScroll m_autoscroll;

        public GameObject lastSelected
        {
            get;
            set;
        }

        public Action<Window> onOpen;
        public Action<Window> onClose;

        protected ControlInfoPanel controlInfoPanel
        {
            get;
            set;
        }

        protected virtual void Awake()
        {
            m_controlInfos = _ControlInfos;
            if (_AutoScroll)
            {
                m_autoscroll = new AutoScroll();
                m_autoscroll.Init(_AutoScroll, _AutoScrollUp, _AutoScrollDown);
            }

        }

        public virtual void SetControlInfoPanel(ControlInfoPanel controlInfo)
        {
            controlInfoPanel = controlInfo;
        }

        public void SetControlInfos(ControlInfo.ControlType[] controlInfos)
        {
            m_controlInfos = controlInfos;
        }

        public void UpdateControlInfoPanel()
        {
            if (controlInfoPanel)
            {
                controlInfoPanel.UpdateInfos(m_controlInfos);
            }
        }

        public void OpenWindow()
        {
            if (open)
            {
                return;
            }

            if (_VerticalScroll)
            {
                _VerticalScroll.verticalNormalizedPosition = 1.0f;
            }
            if (_AutoScroll)
            {
                _AutoScroll.verticalNormalizedPosition = 1.0f;
            }

            // The old selection is saved before _SelectOnOpen takes focus, so CloseWindow can give
            // focus back.
            m_prevSelection = UI.selectedOrDelayedGameObject;
            if (_SelectOnOpen)
            {
                UI.Select(_SelectOnOpen);
            }
            UpdateControlInfoPanel();
            OnOpenWindow();
            _OpenActions.Invoke();
            AfterOpenWindow();
            // open becomes true only after every hook and event has run, so OnOpenWindow and
            // AfterOpenWindow still see it as false.
            open = true;
            onOpen?.Invoke(this);
        }

        public void CloseWindow()
        {
            if (!open)
            {
                return;
            }

            if (controlInfoPanel)
            {
                controlInfoPanel.gameObject.SetActive(false);
            }

            OnCloseWindow();
            // open is cleared after OnCloseWindow, but before the close events and before
            // AfterCloseWindow.
            open = false;
            _CloseActions.Invoke();
            // lastSelected is recorded before focus returns to the earlier selection.
            lastSelected = UI.selectedGameObject;
            UI.Select(m_prevSelection);
            onClose?.Invoke(this);
            AfterCloseWindow();
        }

        public virtual bool OnCancel()
        {
            return false;
        }

        public virtual void ManualUpdate(float dt)
        {
            if (!open)
            {
                return;
            }

            if (m_autoscroll != null)
            {
                m_autoscroll.Update(dt);
            }

            if (_VerticalScroll && UI.input != null)
            {
                // The result is clamped to the 0–1 range: at 0.95 with input 0.1 and sensitivity
                // 1, the position stays at 1.
                var scroll = UI.input.verticalScroll.value * _VerticalScroll.scrollSensitivity;
                _VerticalScroll.verticalNormalizedPosition =
                    Mathf.Clamp01(_VerticalScroll.verticalNormalizedPosition + scroll);
            }
        }

        protected virtual void OnOpenWindow()
        {
        }

        protected virtual void AfterOpenWindow()
        {
        }

        protected virtual void OnCloseWindow()
        {
        }

        protected virtual void AfterCloseWindow()
        {
        }

    }
}
