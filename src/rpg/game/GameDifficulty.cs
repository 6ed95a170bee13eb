namespace rpg.game
{
    public enum GameDifficulty
    {
        /// <summary>
        /// None is the value of an unset field.
        /// </summary>
        None = 0,
        Easy = 1,
        Normal = 2,
        Hard = 3,
    }
}
