using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace SilentBeat.Tests
{
    public class GameTests
    {
        private static readonly Color Board = new Color(0, 48, 78);
        private static readonly Color Orange = new Color(247, 127, 0);
        private static readonly Color Cream = new Color(234, 226, 183);

        // Game1 with the keys a test holds: DesktopGL's Keyboard.GetState reads the list handed to Keyboard.SetKeys.
        private class TestGame : Game1
        {
            private readonly List<Keys> _held = new List<Keys>();

            public TestGame(params Keys[] held)
            {
                _held.AddRange(held);
                typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { _held });
                // MonoGame keeps the first thread that used it as its UI thread; a test may run on another.
                typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
                    .GetField("_mainThreadId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Environment.CurrentManagedThreadId);
            }

            // Runs Update at the game's fixed step (1/60 s) the given times, the keys held throughout.
            public void Step(int steps, params Keys[] keys)
            {
                _held.AddRange(keys);
                for (int i = 0; i < steps; i++)
                {
                    Update(new GameTime(TimeSpan.Zero, TargetElapsedTime));
                }
                _held.Clear();
            }

            public Color Pixel(int x, int y)
            {
                Draw(new GameTime());
                var pixel = new Color[1];
                GraphicsDevice.GetBackBufferData(new Rectangle(x, y, 1, 1), pixel, 0, 1);
                return new Color(pixel[0].R, pixel[0].G, pixel[0].B);
            }
        }

        [Fact]
        public void TheGameStartsOnTheDarkBlueBoardWithTheLeftPlayersTurnSquare()
        {
            using var game = new TestGame();
            game.RunOneFrame(); // Initialize, LoadContent with Content/blip.xnb, the first Update and Draw

            Assert.Equal(Board, game.Pixel(400, 300));
            Assert.NotEqual(Board, game.Pixel(20, 50));
            Assert.NotEqual(Board, game.Pixel(119, 149));
            Assert.Equal(Board, game.Pixel(120, 100));
            Assert.Equal(Board, game.Pixel(730, 100));
            Assert.Equal(Board, game.Pixel(380, 60));
            Assert.Equal(Board, game.Pixel(420, 60));
        }

        [Fact]
        public void EscapeEndsTheGame()
        {
            using var game = new TestGame(Keys.Escape);
            var exited = false;
            game.Exiting += (sender, args) => exited = true;

            game.RunOneFrame();

            Assert.True(exited);
        }
    }
}
