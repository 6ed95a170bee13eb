/*
 * Keeps the players' keyboard bindings, their input assignments and a dead-zone value in static
 * state. The first keyboard layout reads its keys from a rebindable control-to-keys map. SetKey
 * edits that map one slot at a time, and GetBindings and SetBindings turn it to and from string
 * tables; the other three layouts read fixed key rows through CouchKeys. The assigned inputs list
 * maps each local hero index to its input, and SetInputTo and SetInputToFirstAssigned hand one of
 * them to UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using rpg.ui;

namespace rpg
{
    /// <summary>
    /// The players' inputs: four keyboard layouts (the first one rebindable, the single player's),
    /// the inputs assigned to the local heroes, and the gamepad dead zone.
    /// </summary>
    public static class GameInput
    {
        public const float DEFAULT_LOWER_DEAD_ZONE = 0.2f;
        /// <summary>
        /// Number of slots each rebindable control gets; the defaults, unknown-control lookups and
        /// SetBindings all build arrays of this length.
        /// </summary>
        public const int KEYS_PER_CONTROL = 3;

        /// <summary>
        /// Control-to-keys map behind keyboardInputs[0]. ResetToDefaults and SetBindings swap the
        /// whole map, while SetKey puts in a new array for one control rather than editing the old
        /// one.
        /// </summary>
        private static Dictionary<ControlType, KeyCode[]> m_keys = DefaultKeys();
        private static float m_lowerDeadZone = DEFAULT_LOWER_DEAD_ZONE;
        /// <summary>
        /// Indexed by local hero index; entries may be null, which SetInputToFirstAssigned skips.
        /// </summary>
        private static IInputActions[] m_playerInputs = new IInputActions[0];

        // The other couch players' fixed layouts: up, down, left, right, submit, cancel, pause.
        private static readonly KeyCode[][] COUCH_LAYOUTS =
        {
            new[] { KeyCode.I, KeyCode.K, KeyCode.J, KeyCode.L, KeyCode.U, KeyCode.O, KeyCode.Alpha9 },
            new[] { KeyCode.Keypad8, KeyCode.Keypad2, KeyCode.Keypad4, KeyCode.Keypad6, KeyCode.Keypad5, KeyCode.Keypad0, KeyCode.KeypadPlus },
            new[] { KeyCode.T, KeyCode.G, KeyCode.F, KeyCode.H, KeyCode.R, KeyCode.Y, KeyCode.Alpha5 },
        };

        /// <summary>
        /// Entry 0 takes GetKeys itself, so each time its delegate runs it reads m_keys as it then
        /// stands and rebinds apply without rebuilding; entries 1 to 3 use COUCH_LAYOUTS rows 0 to
        /// 2.
        /// </summary>
        public static readonly IInputActions[] keyboardInputs =
        {
            new KeyboardInput( GetKeys ),
            new KeyboardInput( t => CouchKeys( 0, t ) ),
            new KeyboardInput( t => CouchKeys( 1, t ) ),
            new KeyboardInput( t => CouchKeys( 2, t ) ),
        };

        public static IInputActions singlePlayerInput { get { return keyboardInputs[0]; } }

        public static bool isGamepadPresent
        {
            // Unity can list empty names for joystick slots with nothing attached, so only a
            // non-empty name counts as a gamepad.
            get { return Input.GetJoystickNames().Any( n => !string.IsNullOrEmpty( n ) ); }
        }

        public static IInputActions[] assignedInputs { get { return m_playerInputs; } }

        public static void ResetInput( IInputActions[] inputs )
        {
            // A null argument becomes an empty array, so the Length checks and FirstOrDefault
            // below never meet null.
            m_playerInputs = inputs ?? new IInputActions[0];
        }

        public static void SetInputTo( IInputActions input )
        {
            // Only when no hero has an input does this one become hero 0's; with inputs already
            // assigned, the list is left alone and only UI switches.
            if ( m_playerInputs.Length == 0 )
                m_playerInputs = new[] { input };
            UI.SetInput( input );
        }

        public static void SetInputToFirstAssigned()
        {
            // Falls back to the single player's keyboard when the list is empty or every entry is
            // null.
            UI.SetInput( m_playerInputs.FirstOrDefault( i => i != null ) ?? singlePlayerInput );
        }

        public static IInputActions GetPlayerInput( int localHeroIndex )
        {
            // Returns null both for an index outside the list and for a null entry, so callers
            // must check.
            return localHeroIndex >= 0 && localHeroIndex < m_playerInputs.Length ? m_playerInputs[localHeroIndex] : null;
        }

        public static KeyCode[] GetKeys( ControlType type )
        {
            KeyCode[] keys;
            // An unknown control gets a fresh array of three KeyCode.None that is not stored, so
            // writing into it changes nothing.
            return m_keys.TryGetValue( type, out keys ) ? keys : new KeyCode[KEYS_PER_CONTROL];
        }

        public static void SetKey( ControlType type, int slot, KeyCode key )
        {
            // Copies before writing so an array earlier returned by GetKeys is not changed under
            // its holder; slot must be 0 to 2 or the index throws. Example: SetKey(Up, 2,
            // KeyCode.I) stores {UpArrow, W, I}.
            var keys = GetKeys( type ).ToArray();
            keys[slot] = key;
            m_keys[type] = keys;
        }

        public static void ResetToDefaults()
        {
            m_keys = DefaultKeys();
            m_lowerDeadZone = DEFAULT_LOWER_DEAD_ZONE;
        }

        public static void SetLowerDeadZone( float deadZone )
        {
            m_lowerDeadZone = deadZone;
        }

        public static float GetLowerDeadZone()
        {
            return m_lowerDeadZone;
        }

        /// <summary>
        /// The rebindable keys as control name → key names, for the settings file.
        /// </summary>
        public static Dictionary<string, string[]> GetBindings()
        {
            // Example: Up becomes "Up" → ["UpArrow", "W", "None"], so empty slots are written out
            // as None too.
            return m_keys.ToDictionary( kv => kv.Key.ToString(), kv => kv.Value.Select( k => k.ToString() ).ToArray() );
        }

        public static void SetBindings( Dictionary<string, string[]> bindings )
        {
            // Starting from defaults means a control missing from the bindings keeps its default
            // keys rather than losing them.
            m_keys = DefaultKeys();
            if ( bindings == null )
                return;
            foreach ( var kv in bindings )
            {
                ControlType type;
                // Unknown control names and null key lists are skipped, leaving that control at
                // its default.
                if ( !Enum.TryParse( kv.Key, out type ) || kv.Value == null )
                    continue;
                // Slots past the list's end stay None, and names past the third are dropped. A
                // name that fails to parse leaves None because TryParse writes the default on
                // failure, so ["P"] gives {P, None, None}.
                var keys = new KeyCode[KEYS_PER_CONTROL];
                for ( int i = 0; i < keys.Length && i < kv.Value.Length; i++ )
                    Enum.TryParse( kv.Value[i], out keys[i] );
                m_keys[type] = keys;
            }
        }

        private static KeyCode[] CouchKeys( int layout, ControlType type )
        {
            // layout must be 0 to 2. Any control not in the switch, such as TabLeft or the quick
            // panels, gets an empty array, so couch players have only these seven controls.
            var keys = COUCH_LAYOUTS[layout];
            switch ( type )
            {
                case ControlType.Up: return new[] { keys[0] };
                case ControlType.Down: return new[] { keys[1] };
                case ControlType.Left: return new[] { keys[2] };
                case ControlType.Right: return new[] { keys[3] };
                case ControlType.Submit: return new[] { keys[4] };
                case ControlType.Cancel: return new[] { keys[5] };
                case ControlType.Pause: return new[] { keys[6] };
            }
            return new KeyCode[0];
        }

        private static Dictionary<ControlType, KeyCode[]> DefaultKeys()
        {
            return new Dictionary<ControlType, KeyCode[]>
            {
                { ControlType.Up, new[] { KeyCode.UpArrow, KeyCode.W, KeyCode.None } },
                { ControlType.Down, new[] { KeyCode.DownArrow, KeyCode.S, KeyCode.None } },
                { ControlType.Left, new[] { KeyCode.LeftArrow, KeyCode.A, KeyCode.None } },
                { ControlType.Right, new[] { KeyCode.RightArrow, KeyCode.D, KeyCode.None } },
                { ControlType.Submit, new[] { KeyCode.Return, KeyCode.Space, KeyCode.None } },
                { ControlType.Cancel, new[] { KeyCode.Escape, KeyCode.Backspace, KeyCode.None } },
                { ControlType.Pause, new[] { KeyCode.P, KeyCode.None, KeyCode.None } },
                { ControlType.TabLeft, new[] { KeyCode.Q, KeyCode.None, KeyCode.None } },
                { ControlType.TabRight, new[] { KeyCode.E, KeyCode.None, KeyCode.None } },
                { ControlType.Action1, new[] { KeyCode.F, KeyCode.None, KeyCode.None } },
                { ControlType.QuickPanel1, new[] { KeyCode.Alpha1, KeyCode.None, KeyCode.None } },
                { ControlType.QuickPanel2, new[] { KeyCode.Alpha2, KeyCode.None, KeyCode.None } },
                { ControlType.QuickPanel3, new[] { KeyCode.Alpha3, KeyCode.None, KeyCode.None } },
                { ControlType.QuickPanel4, new[] { KeyCode.Alpha4, KeyCode.None, KeyCode.None } },
                { ControlType.DialogAnswer1, new[] { KeyCode.Z, KeyCode.None, KeyCode.None } },
                { ControlType.DialogAnswer2, new[] { KeyCode.X, KeyCode.None, KeyCode.None } },
                { ControlType.DialogAnswer3, new[] { KeyCode.C, KeyCode.None, KeyCode.None } },
                { ControlType.ScrollUp, new[] { KeyCode.PageUp, KeyCode.None, KeyCode.None } },
                { ControlType.ScrollDown, new[] { KeyCode.PageDown, KeyCode.None, KeyCode.None } },
            };
        }
    }
}
