/*
 * Runs a two-player rhythm game: Start or Enter begins a half-second beat clock that blips and
 * flashes the active player's square, and A or Space near each eight-second loop boundary scores
 * for that player. Update advances the timer, score and turn, then saves the input states used for
 * edge detection, and Draw renders the pulse and score stacks from those fields.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SilentBeat
{
    public class Game1 : Game
    {
        private const double BPM = 120;
        private const double FullBars = 3;
        private const double EmptyBars = 1;

        private GraphicsDeviceManager _graphics;
        private SpriteBatch _spriteBatch;

        private SoundEffect _blip;

        private Texture2D _rectPulseLeft;
        private Texture2D _rectPulseRight;

        private Color ColorBg = new Color(0, 48, 78, 1);
        private Color ColorPlayerLeft = new Color(247, 127, 0);
        private Color ColorPlayerRight = new Color(234, 226, 183);

        private bool _isLeftTurn = true;
        private int _scoreLeft;
        private int _scoreRight;

        private float _pulseAlpha;
        private double _timer;
        private bool _isCounting;
        private int _blipCount;

        private GamePadState _prevGamePadState;
        private KeyboardState _prevKeyboardState;

        public Game1()
        {
            _graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            // Capturing the pad state here keeps a Start button held at launch from reading as a
            // fresh press.
            _prevGamePadState = GamePad.GetState(PlayerIndex.One);
            base.Initialize();
        }

        protected override void LoadContent()
        {
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            _blip = Content.Load<SoundEffect>("blip");
            _rectPulseLeft = new Texture2D(GraphicsDevice, 1, 1);
            _rectPulseLeft.SetData(new[] { Color.White });
            _rectPulseRight = new Texture2D(GraphicsDevice, 1, 1);
            _rectPulseRight.SetData(new[] { Color.White });
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Escape))
            {
                Exit();
            }

            if (IsButtonStartJustPressed())
            {
                // A Start press sets the count back at beat one with a blip and full flash; the
                // timer keeps its value.
                _isCounting = true;
                _blipCount++;
                _pulseAlpha = 1;
                _blip.Play();
            }

            if (_isCounting)
            {
                _timer += gameTime.ElapsedGameTime.TotalSeconds;

                if (IsButtonAJustPressed())
                {
                    // Rounds the timer to the nearest multiple of LOOP_DURATION: at 7.95 s, 11.95
                    // − 3.95 gives 8, a distance of 0.05, so the hit scores; at 3.9 s the target
                    // is 0 and it misses.
                    double LOOP_DURATION = 8d;
                    double winningTime = _timer + (LOOP_DURATION / 2d);
                    winningTime -= winningTime % LOOP_DURATION;
                    double distFromTarget = Math.Abs(_timer - winningTime);

                    if (distFromTarget < 0.1)
                    {
                        if (_isLeftTurn)
                        {
                            _scoreLeft++;
                        }
                        else
                        {
                            _scoreRight++;
                        }
                    }
                }

                // Treats the frame as a beat when the remainder past a 0.5 s multiple is smaller
                // than this frame's length; at 60 fps, 1.01 % 0.5 = 0.01 < 0.0167.
                if (Math.Abs(_timer % 0.5) < gameTime.ElapsedGameTime.TotalSeconds)
                {
                    // Turns swap on the beat after the wrap to 1, half a second past the 8 s
                    // scoring window, so a hit near the boundary still credits the current player;
                    // the timer check skips the first beat after Start, where the count is also 1.
                    if (_blipCount == 1 && _timer > 1)
                    {
                        _isLeftTurn = !_isLeftTurn;
                    }

                    _blipCount++;
                    // The flash restarts on every beat, silent ones included.
                    _pulseAlpha = 1;
                    // Counts 2 to 12 sound, which with the Start blip gives twelve audible beats;
                    // 13 to 16 are silent, and the 17th, at the 8 s boundary, wraps to 1 and
                    // sounds.
                    if (_blipCount <= 12)
                    {
                        _blip.Play();
                    }
                    else if (_blipCount > 16)
                    {
                        _blipCount = 1;
                        _blip.Play();
                    }
                }

                // Set prevPresseds
                _prevGamePadState = GamePad.GetState(PlayerIndex.One);
                _prevKeyboardState = Keyboard.GetState();

                // Fades by one per second, so the flash is at about half strength when the next
                // beat resets it.
                _pulseAlpha -= (float)gameTime.ElapsedGameTime.TotalSeconds * 1f;
            }
            base.Update(gameTime);
        }

        private bool IsKeyJustPressed(Keys key)
        {
            // Compares against the state saved at the end of the last counting frame.
            return (Keyboard.GetState().IsKeyDown(key) && _prevKeyboardState.IsKeyUp(key));
        }

        private bool IsButtonAJustPressed()
        {
            return (
                (GamePad.GetState(PlayerIndex.One).Buttons.A == ButtonState.Pressed && _prevGamePadState.Buttons.A == ButtonState.Released) ||
                (IsKeyJustPressed(Keys.Space)));
        }

        private bool IsButtonStartJustPressed()
        {
            return (
                (GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed && _prevGamePadState.Buttons.Start == ButtonState.Released) ||
                (IsKeyJustPressed(Keys.Enter)));
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(ColorBg);

            var windowWidth = GraphicsDevice.Viewport.Width;

            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            if (_isLeftTurn)
            {
                // Multiplying the colour by the alpha scales all four channels, fading the square.
                _spriteBatch.Draw(_rectPulseLeft, new Rectangle(20, 50, 100, 100), ColorPlayerLeft * _pulseAlpha);
            }
            else
            {
                _spriteBatch.Draw(_rectPulseRight, new Rectangle(windowWidth - 100 - 20, 50, 100, 100), ColorPlayerRight * _pulseAlpha);
            }

            // At width 800 the left column sits at x 370 and the right at x 410, 10 px either side
            // of centre.
            var scoreColumnLeft = (windowWidth / 2) - 20 - 10;
            var scoreColumnRight = (windowWidth / 2) + 10;

            for (int i = 0; i < _scoreLeft; i++)
            {
                // Each point adds a 20 px square 30 px lower, starting at y 50.
                _spriteBatch.Draw(_rectPulseLeft, new Rectangle(scoreColumnLeft, 50 + i * 30, 20, 20), ColorPlayerLeft);
            }
            for (int i = 0; i < _scoreRight; i++)
            {
                _spriteBatch.Draw(_rectPulseRight, new Rectangle(scoreColumnRight, 50 + i * 30, 20, 20), ColorPlayerRight);
            }

            _spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
