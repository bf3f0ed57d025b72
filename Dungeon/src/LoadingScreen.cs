using System;
using XN;
using Microsoft.Xna.Framework;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Dungeon
{
    /// <summary>
    /// The loading screen coordinates transitions between the menu system and the
    /// game itself.
    /// </summary>
    class LoadingScreen : XNScreen
    {
        #region Fields

        /// <summary>
        /// screensLoading is set once the load thread has started. slowLoad stays true until the
        /// message or splash has been shown long enough. loadingIsSlow never changes after
        /// construction and decides whether anything is drawn.
        /// </summary>
        private bool screensLoading;
        private bool slowLoad;

        private bool loadingIsSlow;
        private bool ready;

        private Texture2D texture;
        private string message;
        private XNTextE text;
        private TimeSpan time;
        private TimeSpan delayTime;

        private int length;

        private SoundEffect typeSound;

        private XNScreen[] screensToLoad;

        #endregion

        #region Initialization

        /// <summary>
        /// The constructor is private: loading screens should
        /// be activated via the static Load method instead.
        /// </summary>
        private LoadingScreen(bool loadingIsSlow, string message, Texture2D splash, XNScreen[] screensToLoad)
        {
            slowLoad = loadingIsSlow;
            this.loadingIsSlow = loadingIsSlow;

            this.texture = splash;

            this.screensToLoad = screensToLoad;

            this.TransitionOnTime = TimeSpan.Zero;
            this.TransitionOffTime = TimeSpan.Zero;

            this.message = message;
            // The text starts empty; Update reveals the message one character at a time.
            this.text = new XNTextE("", new Vector2(GlobalVariables.ScreenWidth / 2, GlobalVariables.ScreenHeight / 2), XNTextAlignment.Centered);
        }


        /// <summary>
        /// Activates the loading screen.
        /// </summary>
        public static void Load(XNScreenManager screenManager, PlayerIndex? controllingPlayer, params XNScreen[] screensToLoad)
        {
            // Tell all the current screens to transition off.
            foreach (XNScreen screen in screenManager.GetScreens())
                screen.ExitScreen();

            // Create and activate the loading screen.
            LoadingScreen loadingScreen = new LoadingScreen(false, "", null, screensToLoad);
            screenManager.AddScreen(loadingScreen, controllingPlayer);
        }

        /// <summary>
        /// With a null splash the message is typed out; otherwise the splash is shown for over 4
        /// seconds. Loading does not finish before that time, even if the content is ready.
        /// </summary>
        public static void LoadSlow(XNScreenManager screenManager, string message, Texture2D splash, PlayerIndex? controllingPlayer, params XNScreen[] screensToLoad)
        {
            // Tell all the current screens to transition off.
            foreach (XNScreen screen in screenManager.GetScreens())
                screen.ExitScreen();

            // Create and activate the loading screen.
            LoadingScreen loadingScreen = new LoadingScreen(true, message, splash, screensToLoad);
            screenManager.AddScreen(loadingScreen, controllingPlayer);
        }

        public override void LoadContent()
        {
            typeSound = ScreenManager.Game.Content.Load<SoundEffect>("Sounds/type");
            base.LoadContent();
        }

        #endregion

        #region Update and Draw


        /// <summary>
        /// Updates the loading screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, screenHasFocus, coveredByOtherScreen);

            // If we are the only active screen, that means all the previous screens
            // have finished transitioning off.
            if (ScreenState == XNScreenState.Active && ScreenManager.GetScreens().Length == 1)
            {
                // If we have not loaded the previous screens then we need to do it
                if (!screensLoading)
                {
                    // Start a new thread (asynchronous loading)
                    Thread thread = new Thread(new ThreadStart(LoadScreenContent));
                    // The thread is never joined. Completion is detected by polling each screen's
                    // Initialised and ContentLoaded flags below.
                    thread.Start();

                    screensLoading = true;
                }
                // Otherwise, check whether the screens have finished loading
                else
                {
                    ready = true;

                    // Null entries are skipped, so an array holding only nulls counts as ready at
                    // once.
                    foreach (XNScreen screen in screensToLoad)
                    {
                        if (screen != null)
                            if (!screen.Initialised || !screen.ContentLoaded)
                                ready = false;
                    }

                    // Once loading is complete and no slow load is pending, switch to the new screens
                    if (!slowLoad && ready)
                    {
                        // This screen is removed before the new screens are added, and the new
                        // screens get its controlling player.
                        ScreenManager.RemoveScreen(this);

                        // Add all of the new screens
                        foreach (XNScreen screen in screensToLoad)
                        {
                            if (screen != null)
                                ScreenManager.AddScreen(screen, ControllingPlayer);
                        }

                        // Tell the game to think we are stopping/starting a frame, so that
                        // the first frame after the transition does not count
                        ScreenManager.Game.ResetElapsedTime();
                    }
                }

                // This runs alongside the load thread, so the slow display time and the loading
                // overlap.
                if (slowLoad)
                {
                    if (texture == null)
                    {
                        delayTime += gameTime.ElapsedGameTime;

                        // Typing starts after a one-second wait.
                        if (delayTime.TotalSeconds >= 1)
                        {
                            time += gameTime.ElapsedGameTime;

                            // Once fully typed, the text holds for 2 s. A 10-character message
                            // takes 1 + 10 × 0.2 + 2 = 5 s.
                            if (length == message.Length)
                            {
                                if (time.TotalSeconds >= 2)
                                    slowLoad = false;
                            }
                            else
                            {
                                // Milliseconds is the 0 to 999 component, not the total. Because
                                // time is reset after each character, this gives one character per
                                // 200 ms.
                                if (time.Milliseconds >= 200)
                                {
                                    length++;

                                    text.Text = message.Substring(0, length);

                                    time = TimeSpan.Zero;

                                    typeSound.Play(0.5f, -0.5f, 0);
                                }
                            }
                        }
                    }
                    else
                    {
                        time += gameTime.ElapsedGameTime;

                        if (time.TotalSeconds > 4)
                            slowLoad = false;
                    }
                }
            }
        }

        // The load thread runs this method for us
        private void LoadScreenContent()
        {
            // This runs on the worker thread. ControllingPlayer and ScreenManager are set before
            // Initialise because these screens are not yet added to the manager.
            foreach (XNScreen screen in screensToLoad)
            {
                if (screen != null)
                {
                    screen.ControllingPlayer = ControllingPlayer;
                    screen.ScreenManager = ScreenManager;
                    screen.Initialise();
                    screen.LoadContent();
                }
            }
        }


        /// <summary>
        /// Draws the loading screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // A fast load draws nothing, so only the clear colour shows.
            if (loadingIsSlow)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

                if (texture == null)
                {
                    // Draw string
                    text.Draw(spriteBatch);
                }
                else
                    spriteBatch.Draw(texture, Vector2.Zero, Color.White);

                spriteBatch.End();
            }
        }

        #endregion
    }
}
