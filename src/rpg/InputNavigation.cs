/*
 * Turns four direction buttons into one combined navigation state.
 */
using UnityEngine;

namespace rpg
{
    /// <summary>
    /// UI navigation over four direction buttons.
    /// </summary>
    public class InputNavigation
    {
        private readonly InputButton m_up, m_down, m_left, m_right;

        public InputNavigation( InputButton up, InputButton down, InputButton left, InputButton right )
        {
            m_up = up;
            m_down = down;
            m_left = left;
            m_right = right;
        }

        public Vector2 axes
        {
            get
            {
                // Opposite buttons cancel and diagonals are not normalized: right and up held
                // gives (1, 1), left and right held gives x = 0.
                return new Vector2( ( m_right.pressed ? 1f : 0f ) - ( m_left.pressed ? 1f : 0f ), ( m_up.pressed ? 1f : 0f ) - ( m_down.pressed ? 1f : 0f ) );
            }
        }

        /// <summary>
        /// Each of these states is true when any one of the four buttons has it.
        /// </summary>
        public bool pressed { get { return m_up.pressed || m_down.pressed || m_left.pressed || m_right.pressed; } }
        public bool down { get { return m_up.down || m_down.down || m_left.down || m_right.down; } }
        public bool up { get { return m_up.up || m_down.up || m_left.up || m_right.up; } }
    }
}
