/*
 * Shows a popup over the game that darkens what is beneath it and draws a full-screen game-over
 * image, fading both with the screen's transition. After three seconds in the Active state it
 * shows the button prompts and starts accepting input. Initialise must run before the first Update
 * or Draw, because it creates the prompts and resets that delay. A restarts the level through the
 * gameplay screen and closes this popup, but only when restarting was allowed. B stops the music
 * and loads the main menu through the loading screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using XN;

namespace Dungeon
{
    /// <summary>
    /// The game over screen comes up over the top of the game,
    /// giving the player options to retry or return to the main menu.
    /// </summary>
    class GameOverScreen : XNScreen
    {
        Texture2D texture;
        /// <summary>
        /// Counts down from three seconds in Update; once it reaches zero or below, allowInput
        /// turns on.
        /// </summary>
        TimeSpan duration;

        XNTextE retry, exit;

        /// <summary>
        /// allowInput gates both HandleInput and the drawing of the prompts, so the player never
        /// sees a prompt that doesn't yet respond.
        /// </summary>
        bool allowInput, allowRestart;

        /// <summary>
        /// Constructor.
        /// </summary>
        public GameOverScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.3);
            TransitionOffTime = TimeSpan.FromSeconds(0.3);

            IsPopup = true;
        }
        public void Initialise(bool allowRestart)
        {
            this.allowRestart = allowRestart;

            // retry exists only when restarting is allowed; every later use of it sits behind the
            // same flag, so it is never touched while unset.
            if (allowRestart)
                retry = new XNTextE("[A] Retry", new Vector2(ScreenManager.SafeArea.Right - 700, ScreenManager.SafeArea.Bottom - 50), new Vector2(1), Color.White, XNTextAlignment.Left);

            // The prompts sit 700 and 400 pixels left of the safe area's right edge, 50 pixels
            // above its bottom.
            exit = new XNTextE("[B] Main Menu", new Vector2(ScreenManager.SafeArea.Right - 400, ScreenManager.SafeArea.Bottom - 50), new Vector2(1), Color.White, XNTextAlignment.Left);

            duration = TimeSpan.FromSeconds(3);
            allowInput = false;
        }
        public override void LoadContent()
        {
            texture = ScreenManager.Game.Content.Load<Texture2D>("Menu/gameover");

            base.LoadContent();
        }
        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            // Passes false for coveredByOtherScreen whatever the caller reports, so the base
            // update never treats this popup as covered.
            base.Update(gameTime, screenHasFocus, false);

            // The countdown runs only while the screen is Active, so time spent in any other state
            // does not shorten the delay.
            if (ScreenState == XNScreenState.Active)
            {
                duration -= gameTime.ElapsedGameTime;
                if (duration.TotalSeconds <= 0)
                    allowInput = true;
            }
        }
        public override void HandleInput(XNInput input)
        {
            if (allowInput)
            {
                PlayerIndex index;

                // When restarting isn't allowed, an A press does nothing and the B check below
                // still runs.
                if (input.IsNewButtonPress(Buttons.A, ControllingPlayer, out index))
                {
                    if (allowRestart)
                    {
                        // Resetting elapsed time keeps the next update from trying to catch up on
                        // the time spent in the reset.
                        ScreenManager.Game.ResetElapsedTime();

                        GameplayScreen.Instance.Retry();

                        XNMusic.Instance.Stop(true);

                        ExitScreen();

                        // Returning here keeps a B press in the same frame from also loading the
                        // main menu after this screen has begun exiting.
                        return;
                    }
                }

                if (input.IsNewButtonPress(Buttons.B, ControllingPlayer, out index))
                {
                    ScreenManager.Game.ResetElapsedTime();

                    XNMusic.Instance.Stop(true);

                    LoadingScreen.Load(ScreenManager, ControllingPlayer, new MainMenuScreen());
                }
            }
        }
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Rectangle rectangle = new Rectangle(0, 0, viewport.Width, viewport.Height);

            // Caps the darkening at 200 on the 0–255 scale; for example, TransitionAlpha 255 gives
            // 200, so the game stays faintly visible.
            ScreenManager.FadeBackBufferToBlack(MathHelper.Min(TransitionAlpha, 200));
            
            spriteBatch.Begin();

            // All four channels equal TransitionAlpha, so the image fades in and out with the
            // transition.
            spriteBatch.Draw(texture, rectangle, new Color((int)TransitionAlpha, (int)TransitionAlpha, (int)TransitionAlpha, (int)TransitionAlpha));

            if (allowInput)
            {
                if (allowRestart)
                    retry.Draw(spriteBatch);

                exit.Draw(spriteBatch);
            }

            spriteBatch.End();
        }
    }
}
