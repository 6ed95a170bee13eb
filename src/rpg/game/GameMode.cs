/*
 * Lists how a game is played: single, couch or co-op, or none.
 */
namespace rpg.game
{
    public enum GameMode
    {
        None,
        Single,
        Couch,
        Coop,
    }
}
