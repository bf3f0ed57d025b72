/*
 * Shows a credits page of five text items laid out around the centre of the screen's safe area.
 * Pressing A as the controlling player loads the DLC screen through the loading screen. The text
 * objects are built in Initialise and drawn by Draw without null checks, so Initialise must run
 * before the first Draw. Both transition times are zero, so the screen appears and leaves at once.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XN;

namespace Dungeon
{
    class Credits1Screen : XNScreen
    {
        XNTextE created;
        XNTextE me;
        XNTextE website;
        XNTextE twitter;
        XNTextE next;

        public Credits1Screen()
            : base()
        {
            TransitionOnTime = TimeSpan.Zero;
            TransitionOffTime = TimeSpan.Zero;
        }

        public override void Initialise()
        {
            // Each centred line sits at a fixed vertical offset from the safe-area centre: -100,
            // -30, +50 and +100. The header is drawn at scale 1.5, the name at 1 and the two
            // contact lines at 0.6. The "[A] Next" prompt is placed 300 left of the right edge and
            // 30 above the bottom, with default alignment instead of centred.
            created = new XNTextE("CREATED BY", new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y - 100), new Vector2(1.5f), Color.Gray, XNTextAlignment.Centered);
            me = new XNTextE("ALEX MORGAN", new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y - 30), new Vector2(1f), Color.White, XNTextAlignment.Centered);
            website = new XNTextE("www.game-studio.example", new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y + 50), new Vector2(.6f), Color.White, XNTextAlignment.Centered);
            twitter = new XNTextE("Follow me on Twitter @example_dev ", new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y + 100), new Vector2(.6f), Color.White, XNTextAlignment.Centered);
            next = new XNTextE("[A] Next", new Vector2(ScreenManager.SafeArea.Right - 300, ScreenManager.SafeArea.Bottom - 30), new Vector2(1f), Color.White);

            base.Initialise();
        }

        public override void HandleInput(XNInput input)
        {
            PlayerIndex playerIndex;

            if (input.IsNewButtonPress(Buttons.A, ControllingPlayer, out playerIndex))
            {
                LoadingScreen.Load(ScreenManager, ControllingPlayer, new DLCScreen());
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            SpriteBatch batch = ScreenManager.SpriteBatch;

            // All five items are drawn in one batch between Begin and End. Point-clamp sampling is
            // used and no depth buffer is set.
            batch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

            created.Draw(batch);
            me.Draw(batch);
            website.Draw(batch);
            twitter.Draw(batch);
            next.Draw(batch);

            batch.End();
        }
    }
}
