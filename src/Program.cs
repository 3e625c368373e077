/*
 * Starts the game: creates one Game1, runs its loop, then disposes it.
 */
namespace Murder_On_Snake_Road
{
    static class Program
    {
        static void Main()
        {
            using (Game1 game = new Game1())
                game.Run();
        }
    }
}
