/*
 * Holds the state of the current run: its mode, all heroes and the locally controlled subset, the
 * current location, the difficulty, the save slot and the shared game variables. Static helpers
 * classify items and locations by id prefixes or substrings. SetDifficulty is the only member that
 * reaches outside, sending the new parameters to the server when this instance is master.
 */
using System.Collections.Generic;
using rpg.gameitem;

namespace rpg.game
{
    public class Game
    {
        public GameMode gameMode { get; set; }

        /// <summary>
        /// Every hero in the game. localHeroes is kept as a separate list and is not filled from
        /// this one here.
        /// </summary>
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
                // Null when there are no heroes.
                return heroes.Count > 0 ? heroes[0] : null;
            }
        }

        public bool IsLocalHero(string heroID)
        {
            // Heroes are matched by instanceID, not itemID.
            return localHeroes.Exists(h => h.instanceID == heroID);
        }

        public int heroCount
        {
            get { return heroes.Count; }
        }

        public int localHeroCount
        {
            get { return localHeroes.Count; }
        }

        public int GetLocalHeroIndex(string heroID)
        {
            // Returns -1 when no local hero has that instanceID.
            return localHeroes.FindIndex(h => h.instanceID == heroID);
        }

        public const string TAVERN_LEVEL = "level_c2_tavern_out";
        public const string SWAMP_LEVEL = "level_c3_bandits_camp";

        public DifficultyParams difficultyParams
        {
            // Looked up again on every access, so it always follows the current difficulty.
            get { return DifficultyParams.Get(difficulty); }
        }

        public void SetDifficulty(GameDifficulty difficulty)
        {
            this.difficulty = difficulty;
            // Only the master sends the change on. It sends the hero levels in the same order as
            // the heroes list.
            if (App.isMaster)
            {
                App.server.UpdateCurrentGameParams(difficulty, heroes.ConvertAll(h => h.level).ToArray());
            }
        }

        public bool CanGoTavern()
        {
            // False while already in the tavern, even when it is open.
            return gameVariables.IsLevelOpen(TAVERN_LEVEL) && currentLocationID != TAVERN_LEVEL;
        }

        public bool CanGoSwamp()
        {
            return gameVariables.IsLevelOpen(SWAMP_LEVEL) && currentLocationID != SWAMP_LEVEL;
        }

        public static bool IsQuestItem(GameItem item)
        {
            // Items with a null itemID are never quest items.
            return item.itemID != null && item.itemID.StartsWith("quest_");
        }

        public static bool IsRoadLevel(string locationID)
        {
            // Matches "_road_" anywhere in the id, not only as a prefix.
            return locationID != null && locationID.Contains("_road_");
        }

        public static bool IsSurvivalLevel(string locationID)
        {
            return locationID != null && locationID.StartsWith("level_survival");
        }
    }
}
