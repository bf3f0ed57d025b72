/*
 * Shows a static help image stretched over the whole screen, with a back prompt drawn on top.
 * Initialise must run before Draw, because it loads the texture and builds the label.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    class MayhemHelpMenuScreen : MenuScreen
    {
        private Texture2D texture;
        private XNTextE back;

        public MayhemHelpMenuScreen()
            : base("")
        {
            // Zero transition times make the screen appear and disappear instantly, with no fade.
            TransitionOnTime = TimeSpan.Zero;
            TransitionOffTime = TimeSpan.Zero;
        }

        public override void Initialise()
        {
            ContentManager content = ScreenManager.Game.Content;
            texture = content.Load<Texture2D>(@"Menu/mayhemhelp");

            // The label is placed relative to the safe area's bottom-right corner, 250 units left
            // and 45 up, which keeps it inside the visible region.
            back = new XNTextE("[B] BACK", new Vector2(ScreenManager.SafeArea.Right - 250, ScreenManager.SafeArea.Bottom - 45),
                                           new Vector2(1),
                                           Color.White,
                                           XNTextAlignment.Left);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            SpriteBatch batch = ScreenManager.SpriteBatch;

            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

            // The image is stretched to the full screen size whatever the texture's own dimensions
            // are.
            batch.Draw(texture, new Rectangle(0, 0, GlobalVariables.ScreenWidth, GlobalVariables.ScreenHeight), Color.White);

            back.Draw(batch);

            batch.End();
        }
    }
}
