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

        static Aliases m_aliases;

        /// <summary>
        /// The iOS build asks for a five-star review; the others link to the store page.
        /// </summary>
        public static bool giveUs5Stars
        {
            get { return Application.platform == RuntimePlatform.IPhonePlayer; }
        }

        public static Aliases aliases
        {
            get { return m_aliases ?? (m_aliases = new Aliases(Resources.Load<TextAsset>("aliases"))); }
        }
    }
}
