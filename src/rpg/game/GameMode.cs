namespace rpg.game
{
	public enum GameMode
	{
		None = 0,
		Single = 1,
		Couch = 2,
		Coop = 3,
	}
}
