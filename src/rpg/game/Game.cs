using System.Collections.Generic;
using rpg.gameitem;

namespace rpg.game
{
    public class Game
    {
        public GameMode gameMode { get; set; }

        public List<Hero> heroes { get; } = new List<Hero>();

        public List<Hero> localHeroes { get; } = new List<Hero>();

        public string currentLocationID { get; set; }

        public GameDifficulty difficulty { get; set; }

        /// <summary>
        /// The save the game is written to; -1 for a game without one (survival).
        /// </summary>
        public int saveIndex { get; set; } = -1;

        public int lastTipNumber { get; set; }

        public GameVariables gameVariables { get; } = new GameVariables();

        public Hero firstHero
        {
            get
            {
                return heroes.Count > 0 ? heroes[0] : null;
            }
        }

        public bool IsLocalHero(string heroID)
        {
            return localHeroes.Exists(h => h.instanceID == heroID);
        }
    }
}
