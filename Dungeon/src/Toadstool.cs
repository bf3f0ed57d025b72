/*
 * An enemy that stays at its section position, releases spores in rhythm with its two-frame
 * animation and poisons the player nearby. Update counts each entry into animation frame 1 as one
 * squat. On the third squat it emits one spore wave per Update while still on frame 1, up to 11
 * waves. During those waves the player is poisoned within 120 units. Leaving frame 1 clears the
 * wave count and the poison. Hit starts a short vertical squash pulse that Update plays out, and
 * the spores are updated and drawn alongside the body.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using XN;

namespace Dungeon
{
    /// <summary>
    /// An enemy.
    /// </summary>
    public class Toadstool : Enemy
    {
        #region Declarations

        /// <summary>
        /// Created once in the constructor and cleared on every Initialise, so a reused toadstool
        /// starts with no leftover spores.
        /// </summary>
        XNParticleSystem spores;
        /// <summary>
        /// Waves emitted in the current frame-1 window; 0 to 10 each allow another Add, so one
        /// window emits at most 11.
        /// </summary>
        int sporeWaves;
        /// <summary>
        /// True only while waves are being emitted in the current frame-1 window; it is cleared as
        /// soon as the frame index leaves 1.
        /// </summary>
        public bool PoisonActive;
        bool pulse;
        /// <summary>
        /// Phase of the squash pulse, running from 0 to TwoPi.
        /// </summary>
        float sinAngle;
        int squatCount;
        /// <summary>
        /// Update runs many times while frame 1 is showing (each frame lasts 1 second), so this
        /// latch lets squatCount rise once per entry into frame 1.
        /// </summary>
        bool increasedSquatCount;

        /// <summary>
        /// Kept between hits so PlayIfFinished can tell whether the previous hit sound is still
        /// playing.
        /// </summary>
        SoundEffectInstance hitSoundI;
        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public Toadstool()
        {
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/toadstool"), new Vector2(69, 72), "f", 1.0f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/toadstool"), new Vector2(69, 72), "l", 1.0f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/toadstool"), new Vector2(69, 72), "b", 1.0f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/toadstool"), new Vector2(69, 72), "r", 1.0f, XNAnimationFrameDirection.RIGHT, true));
            // All four views use the same sheet; only Right is mirrored.
            GetAnimation(SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

            SetView(SpriteView.Front);
            SetAnimation(0);

            spores = new ParticleSpores(Content.Load<Texture2D>("Particles/trail2"), 10);
            spores.SortLevel = 4;

            SetShadowProperties(new Vector2(Width / 20.0f), new Vector2(0.0f, 30));
            hasDustTrail = false;
        }


        /// <summary>
        /// Initialise.
        /// </summary>
        public override void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);
            // Placed exactly on the section position, with no random offset.
            Position = section.Position;
            Health = 24;
            SetGibType(GibType.Green, 2, 8, true);
            sporeWaves = 0;
            PoisonActive = false;
            spores.Clear();
            // Immune to all three status effects.
            ImmuneEffects = new StatusEffects(true, true, true);
            pulse = false;
            sinAngle = 0.0f;
            increasedSquatCount = false;
            squatCount = 0;
        }


        /// <summary>
        /// Update.
        /// </summary>
        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);

            //Active behaviour.
            if (State == EnemyState.Active && HasControl)
            {
                //Handle spore waves.
                if (AnimationController.FrameIndex == 1)
                {
                    // Hack - we need to make sure the squat count is only incremented once.
                    if (!increasedSquatCount)
                    {
                        squatCount++;
                        increasedSquatCount = true;
                    }

                    //Count 3 full squats before releasing any spores.
                    if (squatCount == 3)
                    {
                        // Waves 0 to 10 pass, giving 11 Adds. The next Update on frame 1 resets
                        // squatCount, so three more squats are needed before the next release.
                        if (sporeWaves <= 10)
                        {
                            spores.Add(Position);
                            sporeWaves++;
                            PoisonActive = true;
                        }
                        else//Reset squat count.
                        {
                            squatCount = 0;
                        }
                    }
                }
                else
                {
                    // Runs on every Update where the frame index is not 1. It re-arms the latch
                    // and ends the poison window.
                    increasedSquatCount = false;
                    sporeWaves = 0;
                    PoisonActive = false;
                }             

                //Apply poison to the player.
                if (PoisonActive)
                {
                    // Poison is applied every Update while the player is within 120 units.
                    if (Vector2.Distance(Position, Player.PlayerOne.Position) <= 120)
                    {
                        Player.PlayerOne.SetStatusEffects(new StatusEffects(false, true, true));
                    }
                }

                //Handle pulse.
                if (pulse)
                {
                    // Stretches only vertically, by up to 20%. At sinAngle π/2 the Y scale is 1.2,
                    // and at 3π/2 it is 0.8.
                    Scale = new Vector2(1, 1 + (0.2f * (float)Math.Sin(sinAngle)));
                    // At 30 radians per second a full cycle of TwoPi takes about 0.21 seconds.
                    sinAngle += (float)elapsed.TotalSeconds * 30.0f;
                    // The origin is raised to 55% of the height during the pulse, then restored to
                    // 50% when the pulse ends.
                    CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, Height * 0.55f);
                    if (sinAngle >= MathHelper.TwoPi)
                    {
                        pulse = false;
                        Scale = Vector2.One;
                        CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, Height * 0.5f);
                    }
                }
            }

            // Outside the active check, so existing spores keep updating whatever the state.
            spores.Update(elapsed);
        }


        /// <summary>
        /// Hit.
        /// </summary>
        public override HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
        {
            if (damage > 0)
            {
                // Each damaging hit restarts the pulse from phase 0.
                sinAngle = 0.0f;
                pulse = true;
                Rotation = XNMath.RandomBetween(-0.05f, 0.05f);
                Ripples.Add(new Vector2(Position.X, Position.Y + Height / 3.0f), 2.5f);
                hitSoundI = XNSound.PlayIfFinished(hitSoundI, "toadstool", 1f, 0f, Position, Area.Camera.Position);
                // Damaging hits pass a fixed force of 1 whatever force was given; hits with no
                // damage pass 0.
                return base.Hit(damage, direction, 1f, effects);
            }
            else
                return base.Hit(damage, direction, 0f, effects);
        }


        /// <summary>
        /// Draw.
        /// </summary>
        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            base.Draw(elapsed, batch);
            // Spores are drawn after the body in the same batch.
            spores.Draw(batch);
        }

        #endregion
    }
}
