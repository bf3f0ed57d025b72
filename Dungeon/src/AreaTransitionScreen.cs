#region File Description

//-----------------------------------------------------------------------------
// AreaTransitionScreen.cs
//-----------------------------------------------------------------------------

#endregion

#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XN;
#endregion

namespace Dungeon
{
    /// <summary>
    /// The transition screen shows the player an empty chest and moving away from the screen.
    /// After a while, the game progresses and the player is shown as having arrived
    /// at a new area in the game. The description and the time taken are shown. The arrows
    /// are then shown to signify the route choice.
    /// </summary>
    class AreaTransitionScreen : XNScreen
    {
        #region Fields
        ContentManager content;
        Texture2D bgTexture;
        Texture2D[] chestTextures;
        XNAnimatedSprite player;
        XNSprite chest;
        XNParticleSystem particles;
        /// <summary>
        /// approach is true while the player walks in. direction is 0 while choosing, 1 for up and
        /// -1 for down.
        /// </summary>
        bool approach;
        int direction;
        XNSprite upArrow, downArrow;
        XNTextE upText, downText;
        int upArrowDirection, downArrowDirection;
        public Area.AreaEnvironment SelectedEnvironment;
        public int Level;
        SoundEffectInstance footstepsSoundInstance;
        TimeSpan time;
        /// <summary>
        /// Stick input is only accepted while this is true. It is set half a second after arrival
        /// and cleared once a route is chosen.
        /// </summary>
        bool allowSelection = false;
        #endregion

        #region Initialization
        /// <summary>
        /// Constructor.
        /// </summary>
        public AreaTransitionScreen(ContentManager content)
        {
            // The screen fades in over one second and goes at once when it exits.
            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.Zero;

            player = new XNAnimatedSprite();
            chest = new XNSprite();
            upArrow = new XNSprite();
            downArrow = new XNSprite();
            upText = new XNTextE();
            downText = new XNTextE();

            this.content = content;
            SelectedEnvironment = Area.AreaEnvironment.Dungeon;
        }

        public override void LoadContent()
        {
            // Get the background
            bgTexture = content.Load<Texture2D>("Menu/routebg");

            // Init the player
            player.CurrentAnimation.Initialise(content.Load<Texture2D>("Player/rightwithsword"), new Vector2(58, 49),
                "walk", 0.05f, XNAnimationFrameDirection.RIGHT, true);
            player.Scale = new Vector2(5);
            // The player starts one full width off the left edge, out of sight.
            player.Position = new Vector2(-player.Width, GlobalVariables.ScreenCentre.Y);

            // Init the chest
            chestTextures = new Texture2D[4];
            // There is one chest texture per upgrade level, so Reset needs UpgradeLevel to be
            // between 0 and 3.
            for (int i = 0; i < 4; i++)
                chestTextures[i] = content.Load<Texture2D>("Player/chestfront" + i.ToString());

            // Dust particles
            particles = new ParticleDust(content.Load<Texture2D>("Particles/trail"), 3);

            // Arrows
            upArrow.Initialise(content.Load<Texture2D>("Player/arrow"));
            // Moving the origin to the bottom edge makes each arrow turn and stand on its base.
            upArrow.Origin = new Vector2(upArrow.Origin.X, upArrow.Height);
            // A half turn about the base makes the up arrow hang down from its position, pointing
            // the other way from the down arrow.
            upArrow.Rotation = -MathHelper.Pi;
            upArrow.Scale = new Vector2(3.0f);
            upArrowDirection = 1;
            downArrow.Initialise(content.Load<Texture2D>("Player/arrow"));
            downArrow.Origin = new Vector2(downArrow.Origin.X, downArrow.Height);
            downArrow.Scale = new Vector2(3.0f);
            downArrowDirection = -1;

            // Sounds
            footstepsSoundInstance = content.Load<SoundEffect>("Player/Sounds/footsteps").CreateInstance();
            footstepsSoundInstance.IsLooped = true;
            
            base.LoadContent();
        }

        /// <summary>
        /// Starts the screen again each time it is shown: the player walks in from the left with the chest
        /// following, and the two routes of this Level are named above and below.
        /// </summary>
        public void Reset()
        {
            player.Position = new Vector2(-player.Width, GlobalVariables.ScreenCentre.Y);

            // The chest can change between visits, so its texture is chosen again on every reset.
            chest.Initialise(chestTextures[(int)Player.PlayerOne.Chest.UpgradeLevel]);
            chest.Scale = new Vector2(5);
            // The chest starts one player width behind the player.
            chest.Position = new Vector2(player.Position.X - player.Width, player.Position.Y);

            // Level 0 offers Chambers and Underground, and any other level offers Temple and
            // Infested. HandleInput makes the same choice and the two must stay in step.
            upText.Initialise((Level == 0 ? Area.AreaEnvironment.Chambers : Area.AreaEnvironment.Temple).ToString(),
                new Vector2(GlobalVariables.ScreenCentre.X, 100), 0, Vector2.One, Color.White, XNTextAlignment.Centered);
            downText.Initialise((Level == 0 ? Area.AreaEnvironment.Underground : Area.AreaEnvironment.Infested).ToString(),
                new Vector2(GlobalVariables.ScreenCentre.X, 620), 0, Vector2.One, Color.White, XNTextAlignment.Centered);

            particles.Clear();

            approach = true;
            direction = 0;
            allowSelection = false;
            time = TimeSpan.Zero;

            // The footsteps loop until the player arrives.
            footstepsSoundInstance.Play();
        }
        #endregion

        #region Update
        /// <summary>
        /// Walks the player in to the middle, waits half a second, then lets the stick choose the route;
        /// once chosen the player walks off that way and the screen exits.
        /// </summary>
        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, screenHasFocus, coveredByOtherScreen);

            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (approach)
            {
                // The player walks at 500 per second, about 8.3 per frame at 60 frames per second.
                // Min stops him exactly on the centre, so the equality test below can succeed.
                player.Position = new Vector2(MathHelper.Min(player.Position.X + 500 * elapsed, GlobalVariables.ScreenCentre.X), player.Position.Y);

                if (player.Position.X == GlobalVariables.ScreenCentre.X)
                {
                    approach = false;
                    footstepsSoundInstance.Stop();
                }
            }
            else if (direction == 0)
            {
                // The half-second wait starts only once the player has arrived.
                if (!allowSelection)
                {
                    time += gameTime.ElapsedGameTime;
                    if (time.TotalSeconds >= 0.5)
                        allowSelection = true;
                }

                // Bob the arrows, away from the player and back
                float bob = 10 * (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 8);
                // Both arrows move together, ±10 with a period of about 0.79 s, away from the
                // player and back. At rest each one ends 20 from the player's edge.
                upArrow.Position = new Vector2(GlobalVariables.ScreenCentre.X, GlobalVariables.ScreenCentre.Y - player.Height / 2 - 20 - upArrow.Height - upArrowDirection * bob);
                downArrow.Position = new Vector2(GlobalVariables.ScreenCentre.X, GlobalVariables.ScreenCentre.Y + player.Height / 2 + 20 + downArrow.Height - downArrowDirection * bob);
            }
            else
            {
                // This restarts the footsteps only once, since a sound that is already playing is
                // left alone.
                if (footstepsSoundInstance.State != SoundState.Playing)
                    footstepsSoundInstance.Play();

                // direction 1 means Y decreases, so the player walks up the screen.
                player.Position = new Vector2(player.Position.X, player.Position.Y - direction * 500 * elapsed);

                // The player leaves only after being a full height past the top or bottom. The
                // return skips the chest and dust updates after the exit.
                if (player.Position.Y < -player.Height || player.Position.Y > GlobalVariables.ScreenHeight + player.Height)
                {
                    footstepsSoundInstance.Stop();
                    ExitScreen();
                    return;
                }
            }

            // The chest follows the player at arm's length
            Vector2 offset = chest.Position - player.Position;
            // If the chest falls behind, it is pulled back to exactly one player width along the
            // same line. For example, an offset of (-150, 0) with width 100 becomes (-100, 0).
            if (offset.Length() > player.Width)
            {
                offset.Normalize();
                chest.Position = player.Position + offset * player.Width;
            }

            // Dust at the player's feet while walking
            if (approach || direction != 0)
                particles.Add(new Vector2(player.Position.X, player.Position.Y + player.Height / 2));
            // Particles keep updating while the player stands still, so the dust already made can
            // fade out.
            particles.Update(gameTime.ElapsedGameTime);
        }
        #endregion

        #region Handle Input
        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(XNInput input)
        {
            base.HandleInput(input);

            // If the transition has finished, wait for player input
            if (allowSelection)
            {
                // The stick's Y is positive when pushed up, so it is negated here, and a push
                // beyond half way either way picks a route.
                float stickDirection = -input.CurrentGamePadStates[(int)Player.PlayerOne.PlayerIndex].ThumbSticks.Left.Y;
                if (stickDirection < -0.5f)
                {
                    // Head upwards
                    SelectedEnvironment = Level == 0 ? Area.AreaEnvironment.Chambers : Area.AreaEnvironment.Temple;
                    // Clearing allowSelection makes the first choice final.
                    this.direction = 1;
                    allowSelection = false;
                }
                else if (stickDirection > 0.5f)
                {
                    // Head downwards
                    SelectedEnvironment = Level == 0 ? Area.AreaEnvironment.Underground : Area.AreaEnvironment.Infested;
                    this.direction = -1;
                    allowSelection = false;
                }
            }
        }
        #endregion

        #region Draw
        /// <summary>
        /// Draws the transition screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // PointClamp keeps the scaled-up pixel art sharp.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp,
                          DepthStencilState.None, RasterizerState.CullNone);

            // Background
            var color = new Color((int)TransitionAlpha, (int)TransitionAlpha, (int)TransitionAlpha, (int)TransitionAlpha);
            // All four channels equal TransitionAlpha because AlphaBlend expects premultiplied
            // colour, so the background fades in with the screen.
            spriteBatch.Draw(bgTexture, new Rectangle(0, 0, GlobalVariables.ScreenWidth, GlobalVariables.ScreenHeight), color);
            
            // Player can be drawn over background
            player.Draw(approach || direction != 0 ? gameTime.ElapsedGameTime : TimeSpan.Zero, spriteBatch);

            // Particles can be drawn over player
            particles.Draw(spriteBatch);
            
            // Chest over everything
            chest.Draw(spriteBatch);
            // Route names show once the player has arrived and until a route is chosen. The arrows
            // show only after the half-second wait.
            if (!approach && direction == 0)
            {
                upText.Draw(spriteBatch);
                downText.Draw(spriteBatch);
                if (allowSelection)
                {
                    upArrow.Draw(spriteBatch);
                    downArrow.Draw(spriteBatch);
                }
            }
            
            spriteBatch.End();
        }
        #endregion
    }
    
    /// <summary>
    /// Class for some dust particles.
    /// </summary>
    public class ParticleDust : XNParticleSystem
    {
        public ParticleDust(Texture2D texture, int howManyEffects)
            : base(texture, howManyEffects)
        {

        }

        protected override void InitializeConstants()
        {
            // The angles span about ±0.18 radians either side of 2π. With no speed and no
            // acceleration, the dust stays where it is spawned.
            minAngle = 6.1f;
            maxAngle = 6.46f;
            minInitialSpeed = 0;
            maxInitialSpeed = 0;
            minAcceleration = 0;
            maxAcceleration = 0;
            minLifetime = 0.2f;
            maxLifetime = 0.5f;
            minScale = 1;
            maxScale = 2;
            minNumParticles = 5;
            maxNumParticles = 5;
            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;
            startColour = Color.Gray;
            endColour = Color.White;
        }

        public override void UpdateParticle(XNParticle p, float delta)
        {
            // The dust swells as it lives, gaining five in scale per unit of delta before the base
            // update runs.
            p.Scale += delta * 5;
            base.UpdateParticle(p, delta);
        }
    }

    /// <summary>
    /// Particle for a shockwave.
    /// </summary>
    public class ParticleShockwave : XNParticleSystem
    {
        public ParticleShockwave(Texture2D texture, int howManyEffects)
            : base(texture, howManyEffects)
        {

        }

        protected override void InitializeConstants()
        {
            // Fifty identical particles go out over the full circle, so the ring spreads evenly.
            minAngle = 0.0f;
            maxAngle = MathHelper.TwoPi;
            minInitialSpeed = 500;
            maxInitialSpeed = 500;
            minAcceleration = 200;
            maxAcceleration = 200;
            minLifetime = 0.5f;
            maxLifetime = 0.5f;
            minScale = 2;
            maxScale = 2;
            minNumParticles = 50;
            maxNumParticles = 50;
            minRotationSpeed = 0;
            maxRotationSpeed = 0;
            startColour = Color.White;
            endColour = Color.Purple;
        }
    }
}
