/*
 * Plays the final ending: a background image over an upward-scrolling sky, seen through a camera
 * that zooms out from 1.5 to 1.0 while the ending music plays. Initialise sets up the camera and
 * the music, and LoadContent builds the sky layer. Update drives the zoom, then waits four seconds
 * at full zoom-out before it stops the music. Then, depending on Player.PlayerOne.First, it either
 * creates the progress file, exits and shows the champion-mode unlock, or loads the main menu.
 * Draw renders both layers through the camera transform.
 */
using System;
using System.Linq;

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
    /// <summary>
    /// Ending screen shown after the final victory
    /// </summary>
    class EndingScreen3 : XNScreen
    {
        private Texture2D background;
        private XNScrollingLayer sky;
        private XNCamera2D camera;
        private TimeSpan time;

        /// <summary>
        /// Constructor
        /// </summary>
        public EndingScreen3()
        {
            // Fades in over one second and leaves with no transition.
            TransitionOnTime = TimeSpan.FromSeconds(1.0f);
            TransitionOffTime = TimeSpan.Zero;
        }

        /// <summary>
        /// Initialise screen
        /// </summary>
        public override void Initialise()
        {
            camera = new XNCamera2D();
            camera.Position = GlobalVariables.ScreenCentre;
            camera.Zoom = 1.5f;

            XNMusic.Instance.Play("ending");

            base.Initialise();
        }

        /// <summary>
        /// Load content
        /// </summary>
        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;

            // Titles
            background = content.Load<Texture2D>("Menu/endbgtrue");

            // Setup the scrolling background
            sky = new XNScrollingLayer(ScreenManager.GraphicsDevice.Viewport);
            // Two copies of the same sky texture are added, so one can follow the other as the
            // layer scrolls up.
            sky.AddSprite(new XNSprite(content.Load<Texture2D>("Menu/endsky")), false);
            sky.AddSprite(new XNSprite(content.Load<Texture2D>("Menu/endsky")), false);
            sky.Initialise(XNScrollingLayer.ScrollDirection.Up, true);

            base.LoadContent();
        }

        /// <summary>
        /// Update
        /// </summary>
        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, screenHasFocus, coveredByOtherScreen);

            // Scroller
            sky.Update(gameTime, 25, -1);

            // Zoom falls 0.1 per second and is clamped at 1.0, so from 1.5 it takes 5 seconds; the
            // clamp lands on exactly 1.0f, which keeps the equality test below reliable.
            camera.Zoom = MathHelper.Max(camera.Zoom - 0.1f * (float)gameTime.ElapsedGameTime.TotalSeconds , 1.0f);

            // See if finished
            if (camera.Zoom == 1.0f)
            {
                // The timer runs only after the zoom-out, so the screen finishes about 9 s after
                // it starts (5 s of zoom plus a 4 s hold).
                time += gameTime.ElapsedGameTime;

                if (time.TotalSeconds >= 4)
                {
                    // Resets the game's elapsed time, so the switch to the next screen is not
                    // followed by one long catch-up frame.
                    ScreenManager.Game.ResetElapsedTime();
                    
                    XNMusic.Instance.Stop(true);

                    if (Player.PlayerOne.First)
                    {
                        // Create progress
                        DataManager.CreateProgressFile();

                        ExitScreen();
                        GameplayScreen.Instance.ShowChampionModeUnlockedScreen();
                       
                    }
                    else
                    {
                        LoadingScreen.Load(ScreenManager, ControllingPlayer, new XNScreen[] { new MainMenuScreen() });
                    }
                }
            }
        }

        /// <summary>
        /// Draws menu screen
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch batch = ScreenManager.SpriteBatch;

            // Camera
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, camera.GetTransformation(ScreenManager.GraphicsDevice));

            // Both layers use the camera transform, so the zoom scales the sky and the full-screen
            // background together, with the background drawn over the sky.
            sky.Draw(batch);
            batch.Draw(background, new Rectangle(0, 0, GlobalVariables.ScreenWidth, GlobalVariables.ScreenHeight), Color.White);

            batch.End();

            // HUD
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

            batch.End();
        }
    }
}
