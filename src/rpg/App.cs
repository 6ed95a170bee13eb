using Coop;
using rpg.game;
using UnityEngine;

namespace rpg
{
    public class App : MonoBehaviour
    {
        static GameVersion m_gameVersion;

        public static Game game { get; set; }

        public static CoopManager coop { get; } = new CoopManager();

        public static GameVersion gameVersion
        {
            get
            {
                if (m_gameVersion == null)
                {
                    m_gameVersion = new GameVersion(Application.version);
                }
                return m_gameVersion;
            }
        }
    }
}
