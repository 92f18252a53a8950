namespace Beware_of_the_Penguins
{
#if WINDOWS || XBOX
	internal static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		private static void Main()
		{
			using (var game = new BewareOfThePenguins())
			{
				game.Run();
			}
		}
	}
#endif
}
