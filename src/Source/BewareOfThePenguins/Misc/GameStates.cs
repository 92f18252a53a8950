/*
 * The screens and phases the game moves between, from splash to death.
 */
namespace Beware_of_the_Penguins
{
	public enum GameStates
	{
		Splash,
		MainMenu,
		Help,
		HighScores,
		Credits,
		Options,
		Purchase,
		Exit,
		Loading,
		Playing,
		Paused,
		Dead
	}
}
