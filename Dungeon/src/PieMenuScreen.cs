/*
 * A popup screen that hosts an XNPieMenu, forwards update and input to it, and exits itself when
 * the menu hides.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using XN;

namespace Dungeon
{
    class PieMenuScreen : XNScreen
    {
        XNPieMenu menu;

        public PieMenuScreen(XNPieMenuNode root)
        {
            menu=new XNPieMenu();
            menu.HiddenDelegate = PieMenuHidden;
            IsPopup=true;
        }

        /// <summary>
        /// Must run after construction to give the menu its root node and show it at the given
        /// position.
        /// </summary>
        public void Initialise(XNPieMenuNode root, Vector2 position)
        {
            menu.RootNode=root;
            menu.Show(position);
        }

        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, screenHasFocus, coveredByOtherScreen);

            menu.Update(gameTime);
        }

        public override void HandleInput(XNInput input)
        {
            base.HandleInput(input);
            // ControllingPlayer.Value requires the screen to have a controlling player.
            menu.HandleInput(input, ControllingPlayer.Value);
        }

        void PieMenuHidden(object sender)
        {
            ExitScreen();
        }

        void QuitMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Asks for confirmation first; only accepting the box loads the main menu through the
            // loading screen.
            MessageBoxScreen confirmQuitMessageBox=new MessageBoxScreen("QUIT TO MAIN MENU?");

            confirmQuitMessageBox.Accepted+=ConfirmQuitMessageBoxAccepted;
            ScreenManager.AddScreen(confirmQuitMessageBox, ControllingPlayer);
        }

        void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, ControllingPlayer, new MainMenuScreen());
        }

        public override void Draw(GameTime gameTime)
        {
            // Darkens whatever is behind the popup by the transition alpha, capped at 175 so the
            // screens below stay visible.
            ScreenManager.FadeBackBufferToBlack((int)MathHelper.Min(TransitionAlpha, 175f));

            menu.Draw(ScreenManager.SpriteBatch, ScreenManager.Fonts["menufont"]);
        }
    }
}
