/*
 * Loads each params asset from Resources on first use and caches it, reloading once Unity reports
 * it destroyed.
 */
using UnityEngine;

namespace rpg
{
    public static class GlobalParams
    {
        private static GameParams m_game;
        private static MapParams m_map;

        public static GameParams game => m_game ? m_game : ( m_game = Resources.Load<GameParams>( "GameParams" ) );

        public static MapParams map => m_map ? m_map : ( m_map = Resources.Load<MapParams>( "MapParams" ) );
    }
}
