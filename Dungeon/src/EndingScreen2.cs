/*
 * Plays the closing scene, with a scrolling sky and a full-screen background viewed through a
 * camera that zooms out from 1.5 to 1 at 0.1 per second. Four seconds after the zoom reaches 1 the
 * music stops. If it is the player's first time, the progress file is created and the
 * champion-mode unlock is shown. Otherwise the main menu is loaded.
 */
using System;
using System.Linq;
using XN;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Dungeon
{
    /// <summary>
    /// The second ending screen
    /// </summary>
    class EndingScreen2 : XNScreen
    {
        private Texture2D background;
        private XNScrollingLayer sky;
        private XNCamera2D camera;
        /// <summary>
        /// Counts only once the zoom has settled at 1.
        /// </summary>
        private TimeSpan time;

        public EndingScreen2()
        {
            TransitionOnTime = TimeSpan.FromSeconds(1);
            TransitionOffTime = TimeSpan.Zero;
        }

        public override void Initialise()
        {
            camera = new XNCamera2D();
            camera.Position = GlobalVariables.ScreenCentre;
            camera.Zoom = 1.5f;

            // The ending music starts in Initialise and is stopped when the screen leaves.
            XNMusic.Instance.Play("ending");

            base.Initialise();
        }

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;

            background = content.Load<Texture2D>("Menu/endbg");
            sky = new XNScrollingLayer(ScreenManager.GraphicsDevice.Viewport);
            sky.AddSprite(new XNSprite(content.Load<Texture2D>("Menu/endsky")), false, false);
            sky.AddSprite(new XNSprite(content.Load<Texture2D>("Menu/endsky")), false, false);
            sky.Initialise(XNScrollingLayer.ScrollDirection.Right, true);

            base.LoadContent();
        }

        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, screenHasFocus, coveredByOtherScreen);

            sky.Update(gameTime, 25, -1);

            // The zoom goes from 1.5 to 1 in 5 seconds; MathHelper.Max clamps it at exactly 1, so
            // the equality test below can succeed.
            camera.Zoom = MathHelper.Max(camera.Zoom - 0.1f * (float)gameTime.ElapsedGameTime.TotalSeconds, 1);

            if (camera.Zoom == 1)
            {
                time += gameTime.ElapsedGameTime;

                if (time.TotalSeconds >= 4)
                {
                    // Elapsed time is reset so the slow transition frame is not counted by what
                    // follows.
                    ScreenManager.Game.ResetElapsedTime();
                    XNMusic.Instance.Stop(true);

                    if (Player.PlayerOne.First)
                    {
                        DataManager.CreateProgressFile();

                        ExitScreen();
                        GameplayScreen.Instance.ShowChampionModeUnlockedScreen();
                    }
                    else
                        LoadingScreen.Load(ScreenManager, ControllingPlayer, new MainMenuScreen());                    
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch batch = ScreenManager.SpriteBatch;

            // The camera transform applies to both the sky and the background, so they zoom
            // together.
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, camera.GetTransformation(ScreenManager.GraphicsDevice));
            sky.Draw(batch);
            batch.Draw(background, new Rectangle(0, 0, GlobalVariables.ScreenWidth, GlobalVariables.ScreenHeight), Color.White);
            batch.End();

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
            batch.End();
        }
    }
}
