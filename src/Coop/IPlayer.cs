/*
 * What a co-op player exposes: its two ids, its name, its hero, and its current and maximum
 * health.
 */
using rpg.gameitem;

namespace Coop
{
    public interface IPlayer
    {
        int playerID { get; }
        int coopID { get; }
        string name { get; }
        Hero hero { get; }
        int health { get; }
        int maxHealth { get; }
    }
}
