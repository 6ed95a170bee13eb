/*
 * Keeps the list of co-op players. Players are added as given and removed by playerID, which drops
 * every match. Lookup goes by the instance ID of a player's hero; players whose hero tests false
 * are skipped, and a miss gives null.
 */
using System.Collections.Generic;

namespace Coop
{
    public class CoopManager
    {
        List<IPlayer> m_players = new List<IPlayer>();

        public IEnumerable<IPlayer> players
        {
            get
            {
                return m_players;
            }
        }

        public void AddPlayer(IPlayer player)
        {
            m_players.Add(player);
        }

        public void RemovePlayer(int playerID)
        {
            m_players.RemoveAll(p => p.playerID == playerID);
        }

        public IPlayer GetPlayer(string heroID)
        {
            return m_players.Find(p => p.hero && p.hero.instanceID == heroID);
        }
    }
}
