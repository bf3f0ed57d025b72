/*
 * Shows a full-screen DLC image with an "[A] Next" prompt and loads Credits2Screen through a
 * loading screen when A is pressed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using XN;

namespace Dungeon
{
    class DLCScreen : XNScreen
    {
        Texture2D texture;
        XNTextE next;

        public DLCScreen()
        {
            // Zero transition times make the screen appear and leave at once, with no fade.
            TransitionOnTime = TimeSpan.Zero;
            TransitionOffTime = TimeSpan.Zero;
        }

        public override void Initialise()
        {
            // The prompt sits 300 pixels in from the safe area's right edge and 30 above its
            // bottom, at full text scale.
            next = new XNTextE("[A] Next", new Vector2(ScreenManager.SafeArea.Right - 300,
            ScreenManager.SafeArea.Bottom - 30), new Vector2(1f), Color.White, XNTextAlignment.Left);

            base.Initialise();
        }

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;

            texture = content.Load<Texture2D>("Menu/dlc");

            base.LoadContent();
        }

        public override void HandleInput(XNInput input)
        {
            PlayerIndex playerIndex;
            if (input.IsNewButtonPress(Buttons.A, ControllingPlayer, out playerIndex))
            {
                LoadingScreen.Load(ScreenManager, ControllingPlayer, new Credits2Screen());
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin();

            // The image is stretched to the whole viewport.
            spriteBatch.Draw(texture, new Rectangle(0, 0, ScreenManager.GraphicsDevice.Viewport.Width, ScreenManager.GraphicsDevice.Viewport.Height), Color.White);
            next.Draw(spriteBatch);

            spriteBatch.End();
        }
    }
}
