using UnityEngine;

namespace rpg
{
    public static class GlobalParams
    {
        private static GameParams m_game;

        public static GameParams game => m_game ? m_game : ( m_game = Resources.Load<GameParams>( "GameParams" ) );
    }
}
