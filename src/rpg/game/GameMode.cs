namespace rpg.game
{
    public enum GameMode
    {
        Single,
        Couch,
        Coop,
    }
}
