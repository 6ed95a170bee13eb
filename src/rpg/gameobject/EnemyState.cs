/*
 * Lists the kinds of enemy attack state, with None first.
 */
namespace rpg.gameobject
{
    public enum EnemyState
    {
        None,
        Melee,
        RangedAttack,
        InstantRangedAttack
    }
}
