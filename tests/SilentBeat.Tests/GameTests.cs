using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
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
                // The list itself is handed over, not a copy, so the later AddRange and Clear in
                // Step change what Keyboard.GetState reports.
                typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { _held });
                // MonoGame runs one game a process: this one gets the test's thread as its UI thread, and sound anew.
                typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
                    .GetField("_mainThreadId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Environment.CurrentManagedThreadId);
                typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
            }

            // Runs Update at the game's fixed step (1/60 s) the given times, the keys held throughout.
            public void Step(int steps, params Keys[] keys)
            {
                _held.AddRange(keys);
                for (int i = 0; i < steps; i++)
                {
                    // Total time stays zero; each call advances only by one step's elapsed time.
                    Update(new GameTime(TimeSpan.Zero, TargetElapsedTime));
                }
                // This also drops the keys given to the constructor, so those stay held only until
                // the first Step ends.
                _held.Clear();
            }

            public Color Pixel(int x, int y)
            {
                // Draws again before reading, so the pixel shows the state after the last Update.
                Draw(new GameTime());
                var pixel = new Color[1];
                GraphicsDevice.GetBackBufferData(new Rectangle(x, y, 1, 1), pixel, 0, 1);
                // Alpha is dropped and set opaque, so the result can be compared with the opaque
                // colour constants.
                return new Color(pixel[0].R, pixel[0].G, pixel[0].B);
            }
        }

        // The game after its first frame and Enter, which starts the count.
        private static TestGame Started()
        {
            var game = new TestGame();
            game.RunOneFrame();
            game.Step(1, Keys.Enter);
            return game;
        }

        // The turn square at the given pulse: the player's colour faded into the board, within the blend's rounding.
        private static bool Shows(Color colour, float pulse, Color pixel)
        {
            // Components run from 0 to 1. For example, at pulse 59/60 Orange's red is 247 × 59/60
            // ≈ 242.9.
            return Vector3.Distance(Color.Lerp(Board, colour, pulse).ToVector3(), pixel.ToVector3()) < 0.02f;
        }

        [Fact]
        public void TheGameStartsOnTheDarkBlueBoard()
        {
            using var game = new TestGame();
            game.RunOneFrame(); // Initialize, LoadContent with Content/blip.xnb, the first Update and Draw

            Assert.Equal(Board, game.Pixel(400, 300));
            Assert.Equal(Board, game.Pixel(20, 50)); // the turn square shows from the count's first flash
            Assert.Equal(Board, game.Pixel(119, 149));
            Assert.Equal(Board, game.Pixel(120, 100));
            Assert.Equal(Board, game.Pixel(730, 100));
            Assert.Equal(Board, game.Pixel(380, 60));
            Assert.Equal(Board, game.Pixel(420, 60));
        }

        [Fact]
        public void TheTurnSquareFlashesEachHalfSecondAndTheTurnPassesAfterEachLoopsDownbeat()
        {
            using var game = Started();
            Assert.True(Shows(Orange, 59 / 60f, game.Pixel(20, 50)));
            Assert.True(Shows(Orange, 59 / 60f, game.Pixel(119, 149)));

            var x = 70;
            for (int beat = 1; beat <= 33; beat++)
            {
                // Beats are 30 steps apart: Enter's step plus 28 plus the beat step, then 29 plus
                // 1. The square fades by 1/60 a step, so just before a beat it is at 1 - 30/60.
                var steps = beat == 1 ? 28 : 29; // Enter's step was the count's first
                game.Step(steps);
                Assert.True(Shows(x == 70 ? Orange : Cream, 1 - (steps + 1) / 60f, game.Pixel(x, 100)), $"before beat {beat}");

                game.Step(1); // the beat at beat / 2 seconds; the turn passes at 8.5 s and 16.5 s
                // Beats 17 to 32 fall in the right player's turn; from beat 33 the turn is the
                // left player's again.
                x = beat < 17 || beat >= 33 ? 70 : 730;
                Assert.True(Shows(x == 70 ? Orange : Cream, 59 / 60f, game.Pixel(x, 100)), $"beat {beat}");
                // 800 - x is the other player's square, for example 730 when x is 70.
                Assert.Equal(Board, game.Pixel(800 - x, 100));
            }

            game.Step(30 * (1040 - 33)); // 520 s: the fixed step is a little over 1/60 s, so the beat falls ever later inside a step
            Assert.True(Shows(Orange, 59 / 60f, game.Pixel(70, 100)), "beat 1040");
        }

        [Fact]
        public void AHitOnTheDownbeatScoresForThePlayerWhoseTurnItIs()
        {
            using var game = Started();

            // Enter's step, 478 and this step make 480 steps, which is 8 s.
            game.Step(478);
            game.Step(1, Keys.Space); // 8 s, the left player's turn
            Assert.Equal(Orange, game.Pixel(380, 60));
            Assert.Equal(Board, game.Pixel(420, 60));

            // Another 480 steps, so this hit lands at 16 s.
            game.Step(479);
            game.Step(1, Keys.Space); // 16 s, the right player's turn
            Assert.Equal(Cream, game.Pixel(420, 60));
            Assert.Equal(Board, game.Pixel(420, 90));
            Assert.Equal(Board, game.Pixel(380, 90));
        }

        [Fact]
        public void SpaceBeforeEnterOrOffTheDownbeatScoresNothingAndLeavesTheBeat()
        {
            using var game = new TestGame();
            game.RunOneFrame();

            game.Step(1, Keys.Space); // before Enter
            Assert.Equal(Board, game.Pixel(70, 100));

            game.Step(1, Keys.Enter);
            // Enter's step, 448 and the Space step make 450 steps, 7.5 s; 30 more reach 8 s.
            game.Step(448);
            game.Step(1, Keys.Space); // 7.5 s, half a second before the downbeat
            game.Step(30);
            Assert.Equal(Board, game.Pixel(380, 60));
            Assert.NotEqual(Board, game.Pixel(70, 100)); // at 8 s the turn is still the left player's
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
