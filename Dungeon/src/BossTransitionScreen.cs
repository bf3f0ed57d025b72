using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using XN;

namespace Dungeon
{
    /// <summary>
    /// Boss Transition Screen.
    /// </summary>
    class BossTransitionScreen : XNScreen
    {
        #region Fields
        #region Private

        /// <summary>
        /// Content Manager.
        /// </summary>
        private ContentManager content;

        /// <summary>
        /// Chest Textures.
        /// </summary>
        private Texture2D[] chestTextures;

        /// <summary>
        /// Player.
        /// </summary>
        private XNAnimatedSprite player;

        /// <summary>
        /// Chest.
        /// </summary>
        private XNSprite chest;

        /// <summary>
        /// Particles.
        /// </summary>
        private XNParticleSystem particles;

        /// <summary>
        /// Footsteps Sound Instance.
        /// </summary>
        private SoundEffectInstance footstepsSoundInstance;

        #endregion
        #endregion

        /// <summary>
        /// Initialises a new instance of the Boss Transition Screen class.
        /// </summary>
        public BossTransitionScreen(ContentManager content)
        {
            // Fades in over one second. The off time is zero, so once the chest has left the
            // screen the exit takes effect with no fade.
            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.Zero;

            player = new XNAnimatedSprite();
            chest = new XNSprite();

            this.content = content;
        }

        /// <summary>
        /// Load Content.
        /// </summary>
        public override void LoadContent()
        {
            player.CurrentAnimation.Initialise(content.Load<Texture2D>("Player/rightwithsword"), new Vector2(58, 49), "walk", 0.05f, XNAnimationFrameDirection.RIGHT, true);
            player.Scale = new Vector2(5);
            // Starts one sprite width left of the screen so the player walks on from out of view.
            // Reset repeats this for every later run.
            player.Position = new Vector2(-player.Width, GlobalVariables.ScreenCentre.Y);

            chestTextures = new Texture2D[4];
            // One texture per chest upgrade level. Reset indexes this array by (int)UpgradeLevel,
            // so that level must stay within 0 to 3.
            for (int i = 0; i < 4; i++)
            {
                chestTextures[i] = content.Load<Texture2D>("Player/chestfront" + i.ToString());
            }

            particles = new ParticleDust(content.Load<Texture2D>("Particles/trail"), 3);

            SoundEffect footstepsSound = content.Load<SoundEffect>("Player/Sounds/footsteps");
            footstepsSoundInstance = footstepsSound.CreateInstance();

            base.LoadContent();
        }

        /// <summary>
        /// Reset: the player starts off the left edge, the chest (at its current upgrade) behind,
        /// and the footsteps start.
        /// </summary>
        public void Reset()
        {
            player.Position = new Vector2(-player.Width, GlobalVariables.ScreenCentre.Y);

            // The chest texture is chosen here rather than in LoadContent because the upgrade
            // level can differ on each run.
            chest.Initialise(chestTextures[(int)Player.PlayerOne.Chest.UpgradeLevel]);
            chest.Scale = new Vector2(5);
            // The chest starts one player width behind the player, which is the same gap Update
            // keeps.
            chest.Position = new Vector2(player.Position.X - player.Width, player.Position.Y);

            particles.Clear();

            // Looped so the footsteps last however long the walk takes. Update stops the sound
            // before exiting, or it would keep playing.
            footstepsSoundInstance.IsLooped = true;
            footstepsSoundInstance.Play();
        }

        /// <summary>
        /// Update: the player walks across the screen with the chest following; once both are off the
        /// right edge the screen exits.
        /// </summary>
        /// <param name="gameTime">Game Time.</param>
        /// <param name="screenHasFocus">Screen has Focus.</param>
        /// <param name="coveredByOtherScreen">Covered by Other Screen.</param>
        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, screenHasFocus, coveredByOtherScreen);

            // The player moves at 500 pixels per second whatever the frame rate. At 60 frames per
            // second that is about 8.3 pixels a frame.
            player.Position = new Vector2(player.Position.X + 500 * (float)gameTime.ElapsedGameTime.TotalSeconds, player.Position.Y);

            // The chest follows at arm's length.
            if (player.Position.X - chest.Position.X > player.Width)
            {
                chest.Position = new Vector2(player.Position.X - player.Width, chest.Position.Y);
            }

            // Dust at the player's feet.
            particles.Add(new Vector2(player.Position.X, player.Position.Y + player.Height / 2));
            particles.Update(gameTime.ElapsedGameTime);

            // The test uses the chest because it trails the player. Once the chest is a full chest
            // width past the right edge, both sprites are out of view.
            if (chest.Position.X > ScreenManager.GraphicsDevice.Viewport.Width + chest.Width)
            {
                footstepsSoundInstance.Stop();
                ExitScreen();
            }
        }

        /// <summary>
        /// Draw.
        /// </summary>
        /// <param name="gameTime">Game Time.</param>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // Point sampling keeps the 5x-scaled pixel art sharp instead of blurred.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

            player.Draw(gameTime.ElapsedGameTime, spriteBatch);
            particles.Draw(spriteBatch);
            chest.Draw(spriteBatch);

            spriteBatch.End();
        }
    }
}
