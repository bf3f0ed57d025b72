/*
 * Shows a company logo that fades in from black, then, once the screen has been Active for three
 * seconds, hands off through the loading screen to the intro. Meanwhile HandleInput turns gamepad
 * presses into digits in inputString, and Update empties that buffer after a 0.2 s pause, so only
 * a quick six-press sequence matches. A match sets cheatDetected, plays a sound and stops further
 * recording. Initialise starts the music, and LoadContent creates the logo and sound that input
 * and drawing rely on.
 */
#region Using Statements
using System;
using XN;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
#endregion

namespace Dungeon
{
    class CompanyScreen : XNScreen
    {
        #region Fields

        ContentManager content;

        Texture2D background;
        XNAnimatedSprite logo;

        /// <summary>
        /// Digits of recent presses; emptied after six entries or after a pause, and no longer
        /// written once the sequence has matched.
        /// </summary>
        string inputString;
        /// <summary>
        /// Time since the last recognised press, zeroed by each press and grown in Update.
        /// </summary>
        TimeSpan inputTime;

        SoundEffect cheatSound;
        bool cheatDetected;

        /// <summary>
        /// Remaining display time, counted down only while the screen state is Active.
        /// </summary>
        TimeSpan duration = TimeSpan.FromSeconds(3);

        #endregion

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public CompanyScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(1);
            TransitionOffTime = TimeSpan.FromSeconds(0.3);
        }

        public override void Initialise()
        {
            base.Initialise();

            inputString = "";

            // play music
            XNMusic.Instance.Play("pressstart");
            XNMusic.Instance.Volume = 0.5f;
        }

        public override void LoadContent()
        {
            content = ScreenManager.Game.Content;

            background = content.Load<Texture2D>("blank");
            logo = new XNAnimatedSprite();
            logo.CurrentAnimation.Initialise(content.Load<Texture2D>("Logos/company"), new Vector2(153.0f, 230), "company",0.2f, XNAnimationFrameDirection.RIGHT, false);
            logo.Position = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width / 2, ScreenManager.GraphicsDevice.Viewport.Height / 2);

            // cheat sounds
            cheatSound = content.Load<SoundEffect>("Sounds/menushot");

            base.LoadContent();
        }


        #endregion

        #region Handle Input
        /// <summary>
        /// Lets the screen respond to player input.
        /// </summary>
        public override void HandleInput(XNInput input)
        {
            if (!cheatDetected)
            {
                PlayerIndex playerIndex;
                // tests for the d-pad, shoulder, X and A buttons
                if (input.IsNewButtonPress(Buttons.DPadDown, null, out playerIndex))
                {
                    inputString += "0";
                    inputTime = TimeSpan.Zero;
                }
                else if (input.IsNewButtonPress(Buttons.RightShoulder, null, out playerIndex))
                {
                    inputString += "1";
                    inputTime = TimeSpan.Zero;
                }
                else if (input.IsNewButtonPress(Buttons.DPadUp, null, out playerIndex))
                {
                    inputString += "2";
                    inputTime = TimeSpan.Zero;
                }
                else if (input.IsNewButtonPress(Buttons.LeftShoulder, null, out playerIndex))
                {
                    inputString += "3";
                    inputTime = TimeSpan.Zero;
                }
                else if (input.IsNewButtonPress(Buttons.X, null, out playerIndex))
                {
                    inputString += "4";
                    inputTime = TimeSpan.Zero;
                }
                else if (input.IsNewButtonPress(Buttons.A, null, out playerIndex))
                {
                    inputString += "5";
                    inputTime = TimeSpan.Zero;
                }

                // This is tested before the length reset below, so the six digits must arrive in
                // order from an empty buffer: DPadDown, RightShoulder, DPadUp, LeftShoulder, X, A.
                if (inputString == "012345")
                {
                    cheatDetected = true;
                    cheatSound.Play();
                }
                    
                // Six unmatched digits are thrown away; e.g. pressing RightShoulder and then the
                // full sequence fills "101234" after six presses and clears it, losing the match.
                if (inputString.Length >= 6)
                    inputString = "";
            }
        }

        #endregion

        #region Update and Draw


        /// <summary>
        /// Updates the screen and moves on to the intro once the logo has been shown.
        /// </summary>
        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, screenHasFocus, false);

            if (ScreenState == XNScreenState.Active)
            {
                if (!cheatDetected)
                {
                    inputTime += gameTime.ElapsedGameTime;
                    if (inputTime.TotalSeconds > 0.2f)
                    {
                        inputString = "";
                        inputTime = TimeSpan.Zero;
                    }
                }

                duration -= gameTime.ElapsedGameTime;
                if (duration.TotalSeconds <= 0)
                {
                    // Resetting elapsed time stops the time spent loading from reaching the next
                    // update as one long frame.
                    ScreenManager.Game.ResetElapsedTime();
                    LoadingScreen.Load(ScreenManager, null, new IntroScreen());
                }
            }
        }

        /// <summary>
        /// Draws the company logo.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch batch = ScreenManager.SpriteBatch;

            Viewport view = ScreenManager.GraphicsDevice.Viewport;
            Rectangle viewport = new Rectangle(0, 0, view.Width, view.Height);

            // determine alpha: transitioning onto and off the screen or fixed
            byte alpha = TransitionAlpha;
            // Clamping into the range 0 to 0 always gives 0, so the background is drawn black at
            // every transition alpha.
            byte gb = (byte)MathHelper.Clamp(alpha + 0, 0, 0);
            
            batch.Begin();
            batch.Draw(background, viewport, new Color(gb, gb, gb));

            // All three channels equal the transition alpha, so the logo brightens from black as
            // the screen transitions on and darkens as it transitions off.
            logo.Colour = new Color(alpha, alpha, alpha);
            logo.Draw(gameTime.ElapsedGameTime, batch);

            batch.End();
        }
        #endregion
    }
}
