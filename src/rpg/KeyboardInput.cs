/*
 * Builds one button per control at construction, each asking the key function for that control's
 * keys. The direction buttons are grouped into a navigation object and the scroll buttons into an
 * axis. The key function decides which layout is read: GameInput passes either its rebindable
 * lookup or a fixed couch row.
 */
using System;
using UnityEngine;
using rpg.ui;

namespace rpg
{
    /// <summary>
    /// A player's input over the keyboard, through the keys bound to each control.
    /// </summary>
    public class KeyboardInput : IInputActions
    {
        /// <summary>
        /// Kept as a function, so the buttons get whatever keys it returns when called, not a
        /// snapshot taken here.
        /// </summary>
        private readonly Func<ControlType, KeyCode[]> m_keys;

        public KeyboardInput( Func<ControlType, KeyCode[]> keys )
        {
            m_keys = keys;
            submit = Button( ControlType.Submit );
            cancel = Button( ControlType.Cancel );
            pause = Button( ControlType.Pause );
            tabLeft = Button( ControlType.TabLeft );
            tabRight = Button( ControlType.TabRight );
            uiAction1 = Button( ControlType.Action1 );
            quickPanel1 = Button( ControlType.QuickPanel1 );
            quickPanel2 = Button( ControlType.QuickPanel2 );
            quickPanel3 = Button( ControlType.QuickPanel3 );
            quickPanel4 = Button( ControlType.QuickPanel4 );
            dialogAnswer1 = Button( ControlType.DialogAnswer1 );
            dialogAnswer2 = Button( ControlType.DialogAnswer2 );
            dialogAnswer3 = Button( ControlType.DialogAnswer3 );
            // Up, Down, Left and Right feed navigation, and ScrollUp then ScrollDown feed the
            // axis; swapping the arguments would flip directions.
            uiNavigation = new InputNavigation( Button( ControlType.Up ), Button( ControlType.Down ), Button( ControlType.Left ), Button( ControlType.Right ) );
            verticalScroll = new InputAxis( Button( ControlType.ScrollUp ), Button( ControlType.ScrollDown ) );
        }

        private InputButton Button( ControlType type )
        {
            // The lambda captures type and calls m_keys anew each time it runs.
            return new InputButton( () => m_keys( type ) );
        }

        /// <summary>
        /// A keyboard is always reported as connected.
        /// </summary>
        public bool connected { get { return true; } }
        public InputButton submit { get; private set; }
        public InputButton cancel { get; private set; }
        public InputButton pause { get; private set; }
        public InputButton tabLeft { get; private set; }
        public InputButton tabRight { get; private set; }
        public InputButton uiAction1 { get; private set; }
        public InputButton quickPanel1 { get; private set; }
        public InputButton quickPanel2 { get; private set; }
        public InputButton quickPanel3 { get; private set; }
        public InputButton quickPanel4 { get; private set; }
        public InputButton dialogAnswer1 { get; private set; }
        public InputButton dialogAnswer2 { get; private set; }
        public InputButton dialogAnswer3 { get; private set; }
        public InputNavigation uiNavigation { get; private set; }
        public InputAxis verticalScroll { get; private set; }
    }
}
