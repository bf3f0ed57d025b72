using System.Linq;
using Microsoft.Xna.Framework;

using XN;

namespace Dungeon
{
    /// <summary>
    /// Pause Menu Screen.
    /// </summary>
    class PauseMenuScreen : MenuScreen
    {
        #region Initialisation

        /// <summary>
        /// Constructor.
        /// </summary>
        public PauseMenuScreen()
            : base("PAUSED")
        {
            // Flag that there is no need for the game to transition
            // off when the pause menu is on top of it.
            IsPopup = true;
        }

        /// <summary>
        /// Initialise.
        /// </summary>
        public override void Initialise()
        {
            // Create entries.
            MenuEntry cont = new MenuEntry("CONTINUE", this);
            MenuEntry quit = new MenuEntry("QUIT", this);

            // Set scales.
            cont.Scale = new Vector2(0.7f);
            quit.Scale = new Vector2(0.7f);

            // Subscribe to the event.
            cont.Selected += ContinueMenuEntrySelected;
            quit.Selected += QuitMenuEntrySelected;

            // Add entries.
            MenuEntries.Add(cont);
            MenuEntries.Add(quit);

            // Set positions.
            TitlePosition = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width / 2, ScreenManager.GraphicsDevice.Viewport.Height / 3);
            // The title sits at half the width and a third of the height, with entries 125 below
            // it. On a 1280x720 viewport that is (640, 240) and (640, 365).
            MenuEntriesStartPosition = new Vector2(TitlePosition.X, TitlePosition.Y + 125);

            // Pause music.
            XNMusic.Instance.Pause();
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Responds to user pressing the cancel button.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Undoes the Pause in Initialise. Continue also comes through here, so both ways out
            // of the menu resume the music.
            XNMusic.Instance.Resume();
            base.OnCancel(playerIndex);
        }

        /// <summary>
        /// Event handler for when the Continue menu entry is selected.
        /// </summary>
        protected void ContinueMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Routed through OnCancel so that the music resumes the same way as on cancel.
            OnCancel(e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the Quit menu entry is selected.
        /// </summary>
        void QuitMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            MessageBoxScreen confirmQuitMessageBox = new MessageBoxScreen("QUIT TO MAIN MENU?");

            // Only acceptance is handled; no handler is attached for any other outcome of the box.
            confirmQuitMessageBox.Accepted += ConfirmQuitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmQuitMessageBox, ControllingPlayer);
        }

        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to quit" message box. This uses the loading screen to
        /// transition from the game back to the main menu screen.
        /// </summary>
        void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, ControllingPlayer, new MainMenuScreen());
        }
        #endregion

        #region Draw

        /// <summary>
        /// Draw.
        /// </summary>
        /// <param name="gameTime">Game Time.</param>
        public override void Draw(GameTime gameTime)
        {
            // Darken.
            ScreenManager.FadeBackBufferToBlack((int)MathHelper.Min((float)TransitionAlpha, 175));

            // Entries are drawn after the fade so they are not darkened along with the screen
            // below.
            base.Draw(gameTime);
        }
        #endregion
    }
}
