/*
 * Shows a full-screen image, then after a two-second wait lets the controlling player press A to
 * replace it with BuyScreen2, or B to go through a loading screen to the main menu. Update counts
 * the wait and sets allowInput. HandleInput and Draw both check that flag, so the button prompts
 * appear at the same moment the buttons start working.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using XN;
using XNMath = XN.XNMath;

namespace Dungeon
{
    /// <summary>
    /// A reminder of the game logo and to encourage the user to buy!
    /// </summary>
    class BuyScreen1 : XNScreen
    {
        // Variables
        private Texture2D texture;

        private XNTextE next;
        private XNTextE exit;

        private TimeSpan delay;
        private bool allowInput;

        // Constructor
        public BuyScreen1() { }

        // Methods
        public override void Initialise()
        {
            // The prompts are anchored to the bottom-right of the safe area. Next starts 500
            // pixels and Exit 300 pixels left of its right edge, both 10 pixels above its bottom.
            next = new XNTextE("[A] Next", new Vector2(ScreenManager.SafeArea.Right-500, ScreenManager.SafeArea.Bottom-10), new Vector2(0.7f), Color.White, XNTextAlignment.Left);
            exit = new XNTextE("[B] Exit", new Vector2(ScreenManager.SafeArea.Right - 300, ScreenManager.SafeArea.Bottom - 10), new Vector2(0.7f), Color.White, XNTextAlignment.Left);
            
            base.Initialise();
        }
        public override void LoadContent()
        {
            ContentManager content = this.ScreenManager.Game.Content;

            texture = content.Load<Texture2D>("Trial/buy1");

            base.LoadContent();
        }
        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, screenHasFocus, coveredByOtherScreen);

            if (!allowInput)
            {
                // Time accumulates only until the flag is set, and the flag is never cleared
                // afterwards. With steps of 1/60 second, the two-second threshold is reached after
                // about 120 updates.
                delay += gameTime.ElapsedGameTime;

                if (delay.TotalSeconds >= 2)
                {
                    allowInput = true;
                }
            }
        }
        public override void HandleInput(XNInput input)
        {
            if (allowInput)
            {
                PlayerIndex player;

                // A is tested first, so if A and B are both newly pressed in the same frame, only
                // the A branch runs.
                if (input.IsNewButtonPress(Buttons.A, ControllingPlayer, out player))
                {
                    ExitScreen();
                    ScreenManager.AddScreen(new BuyScreen2(), ControllingPlayer);
                }
                else if (input.IsNewButtonPress(Buttons.B, ControllingPlayer, out player))
                {
                    LoadingScreen.Load(ScreenManager, ControllingPlayer, new MainMenuScreen());
                }
            }
        }
       
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            SpriteBatch batch = ScreenManager.SpriteBatch;

            batch.Begin();
            // The texture is stretched to fill the whole viewport, whatever its own size or
            // aspect.
            batch.Draw(texture, new Rectangle(0, 0, ScreenManager.GraphicsDevice.Viewport.Width, ScreenManager.GraphicsDevice.Viewport.Height), Color.White);

            if (allowInput)
            {
                next.Draw(batch);
                exit.Draw(batch);
            }

            batch.End();
        }
    }
}
