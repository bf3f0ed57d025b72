namespace Dungeon
{
    /// <summary>
    /// Entry class
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            // Run Application
            using (Main game = new Main())
            {
                // Run blocks until the game exits; the using block then disposes it.
                game.Run();
            }
        }
    }
}
