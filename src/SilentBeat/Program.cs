/*
 * Entry point that creates the game, runs its loop, then disposes it.
 */
using System;

namespace SilentBeat
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            using (var game = new Game1())
                game.Run();
        }
    }
}
