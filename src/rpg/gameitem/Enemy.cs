/*
 * Declares Enemy as an Attacker subtype that adds no members of its own.
 */
namespace rpg.gameitem
{
    public class Enemy : Attacker
    {
    }
}
