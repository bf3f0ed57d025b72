using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XN
{
    /// <summary>
    /// Runs the stack of screens. Each frame it reads the pads once, updates the screens from the top
    /// down, gives input to the top active screen only, and draws the screens that are not hidden from the
    /// bottom up. A screen that is not a popup covers the screens under it; a popup only takes their focus.
    /// </summary>
    public class XNScreenManager : DrawableGameComponent
    {
        #region Fields

        List<XNScreen> screens = new List<XNScreen>();
        List<XNScreen> screensToUpdate = new List<XNScreen>();

        XNInput input = new XNInput();

        Texture2D blankTexture;

        bool contentLoaded;

        #endregion

        #region Properties

        /// <summary>The part of the screen that is safe to draw on (title safe area).</summary>
        public Rectangle SafeArea { get; set; }

        /// <summary>Shared by all screens.</summary>
        public SpriteBatch SpriteBatch { get; private set; }

        /// <summary>The fonts shared by all screens: "menufont" is loaded from "Fonts/menufont".</summary>
        public Dictionary<string, SpriteFont> Fonts { get; private set; }

        #endregion

        #region Initialisation

        public XNScreenManager(Rectangle safeArea, Game game)
            : base(game)
        {
            SafeArea = safeArea;
            Fonts = new Dictionary<string, SpriteFont>();
        }

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);

            Fonts["menufont"] = Game.Content.Load<SpriteFont>("Fonts/menufont");

            blankTexture = new Texture2D(GraphicsDevice, 1, 1);
            blankTexture.SetData(new Color[] { Color.White });

            contentLoaded = true;

            // Screens added before the content was loaded load theirs now
            foreach (XNScreen screen in screens)
            {
                if (!screen.ContentLoaded)
                {
                    screen.LoadContent();
                    screen.ContentLoaded = true;
                }
            }
        }

        protected override void UnloadContent()
        {
            foreach (XNScreen screen in screens)
            {
                screen.UnloadContent();
                screen.ContentLoaded = false;
            }

            contentLoaded = false;
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime)
        {
            input.Read();
            XNInput.UpdateRumble(gameTime.ElapsedGameTime);

            // Update a copy: screens may add or remove screens while they update
            screensToUpdate.Clear();
            screensToUpdate.AddRange(screens);

            bool otherScreenHasFocus = !Game.IsActive;
            bool coveredByOtherScreen = false;

            while (screensToUpdate.Count > 0)
            {
                XNScreen screen = screensToUpdate[screensToUpdate.Count - 1];
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                if (screen.ScreenState == XNScreenState.TransitionOn || screen.ScreenState == XNScreenState.Active)
                {
                    // The first active screen takes the input
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input);
                        otherScreenHasFocus = true;
                    }

                    // An active screen that is not a popup covers the screens under it
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (XNScreen screen in GetScreens())
            {
                if (screen.ScreenState == XNScreenState.Hidden)
                    continue;

                screen.Draw(gameTime);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a screen on top: it transitions on, taking input from controllingPlayer (null: any pad).
        /// It is initialised and its content loaded unless that was done already (e.g. by a loading screen).
        /// </summary>
        public void AddScreen(XNScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.IsExiting = false;
            screen.TransitionPosition = 1;
            screen.ScreenState = XNScreenState.TransitionOn;

            if (!screen.Initialised)
            {
                screen.Initialise();
                screen.Initialised = true;
            }

            if (contentLoaded && !screen.ContentLoaded)
            {
                screen.LoadContent();
                screen.ContentLoaded = true;
            }

            screens.Add(screen);
        }

        /// <summary>
        /// Removes a screen at once (ExitScreen transitions it off first) and unloads its content; it is
        /// Inactive until it is added again, when it is initialised and loaded anew.
        /// </summary>
        public void RemoveScreen(XNScreen screen)
        {
            if (contentLoaded && screen.ContentLoaded)
                screen.UnloadContent();

            screen.Initialised = false;
            screen.ContentLoaded = false;
            screen.ScreenState = XNScreenState.Inactive;

            screens.Remove(screen);
            screensToUpdate.Remove(screen);
        }

        /// <summary>A copy of the screens, bottom first.</summary>
        public XNScreen[] GetScreens()
        {
            return screens.ToArray();
        }

        /// <summary>Draws black over the whole back buffer, alpha 0 (clear) to 255 (opaque).</summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            SpriteBatch.Begin();
            SpriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), new Color(0, 0, 0, alpha));
            SpriteBatch.End();
        }

        #endregion
    }
}
