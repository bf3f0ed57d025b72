/*
 * Shows the extra credits page. LoadContent loads one image, Draw stretches it across the whole
 * screen with an exit prompt, and an A press by the controlling player loads the main menu through
 * the loading screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using XN;

namespace Dungeon
{
    class Credits2Screen : XNScreen
    {
        Texture2D texture;

        XNTextE exit;

        public Credits2Screen()
            : base()
        {
            // Zero transition times make the screen appear and leave at once.
            TransitionOnTime = TimeSpan.Zero;
            TransitionOffTime = TimeSpan.Zero;
        }

        public override void Initialise()
        {
            // The prompt sits 300 units left of the safe area's right edge and 30 above its
            // bottom.
            exit = new XNTextE("[A] Exit", new Vector2(ScreenManager.SafeArea.Right - 300,
                ScreenManager.SafeArea.Bottom - 30), new Vector2(1f), Color.White, XNTextAlignment.Left);

            base.Initialise();
        }

        public override void LoadContent()
        {
            texture = ScreenManager.Game.Content.Load<Texture2D>("Menu/extracredits");

            base.LoadContent();
        }

        public override void HandleInput(XNInput input)
        {
            PlayerIndex playerIndex;
            if (input.IsNewButtonPress(Buttons.A, ControllingPlayer, out playerIndex))
            {
                LoadingScreen.Load(ScreenManager, ControllingPlayer, new MainMenuScreen());
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            SpriteBatch batch = ScreenManager.SpriteBatch;

            // Uses immediate mode with point-clamp sampling; the image is scaled to the full
            // GlobalVariables screen size, not to the safe area.
            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend,
                SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
            batch.Draw(texture, new Rectangle(0, 0, GlobalVariables.ScreenWidth, GlobalVariables.ScreenHeight), Color.White);
            exit.Draw(batch);
            batch.End();
        }
    }
}
