/*
 * A stationary mushroom enemy that fires slow projectiles one at a time: up, right, down, then
 * left. It squashes when hit. Update runs a two-second idle timer, then a shooting phase paced by
 * the sprite animation: each arrival at frame 1 fires the next shot. Draw passes real frame time
 * only while shooting. Projectiles come from a pool of twelve. Update moves them, checks them
 * against the player and gives them yellow trails whatever the toadstool's own state. Hit starts a
 * short vertical pulse and overrides the knockback force.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using XN;

namespace Dungeon
{
    public class Toadstool2 : Enemy
    {
        #region Construction
        public Toadstool2()
        {
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/toadstool2"), new Vector2(69, 72), "f", 0.15f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/toadstool2"), new Vector2(69, 72), "l", 0.15f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/toadstool2"), new Vector2(69, 72), "b", 0.15f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/toadstool2"), new Vector2(69, 72), "r", 0.15f, XNAnimationFrameDirection.RIGHT, true));
            GetAnimation(SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;
            SetView(SpriteView.Front);
            SetAnimation(0);

            // Twelve pooled projectiles, all set to sort level 2 once here.
            projectiles = new XNPool<Projectile>(12);

            foreach (XNPool<Projectile>.Node n in projectiles.AllNodes)
            {
                n.Item.SortLevel = 2;
            }

            projectileTexture = Content.Load<Texture2D>("Enemies/Textures/tsprojectile");
            impactTexture = Content.Load<Texture2D>("Enemies/Textures/projectileimpact");
            projectileTrails = new ParticleBoss1ProjectileTrail(Content.Load<Texture2D>("Particles/trail2"), 100);
            projectileTrails.SortLevel = 6;

            SetShadowProperties(new Vector2(Width / 20f, Width / 20f), new Vector2(0, 30));
            hasDustTrail = false;
        }
        #endregion

        #region Methods
        public override void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);

            // Placed exactly at the section position, with no random offset.
            Position = section.Position;
            Health = 24;
            SetGibType(GibType.Green, 2, 8, true);
            ImmuneEffects = new StatusEffects(true, true, true);

            shoot = false;
            shot = false;
            shots = 0;
            shootTime = TimeSpan.Zero;

            pulse = false;
            sinAngle = 0;

            // Clearing both pools drops projectiles and trails left over from a previous use.
            projectiles.Clear();
            projectileTrails.Clear();
        }

        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);

            if (State == EnemyState.Active && HasControl)
            {
                if (shoot)
                {
                    // Frame 1 is the firing frame. The shot flag lets only one projectile leave
                    // per visit, however many updates the frame lasts.
                    if (AnimationController.FrameIndex == 1)
                    {
                        if (shot == false)
                        {
                            if (projectiles.AvailableCount > 0)
                            {
                                // Screen Y grows downward, so shots 0 to 3 go up, right, down and
                                // left.
                                switch (shots)
                                {
                                    case 0:
                                        projectiles.Get().Item.Initialise(Area, Section, projectileTexture, impactTexture, 1, Position,
                                            new Vector2(0, -1f), 0.15f, 10);
                                        break;
                                    case 1:
                                        projectiles.Get().Item.Initialise(Area, Section, projectileTexture, impactTexture, 1, Position,
                                                new Vector2(1f, 0), 0.15f, 10);
                                        break;
                                    case 2:
                                        projectiles.Get().Item.Initialise(Area, Section, projectileTexture, impactTexture, 1, Position,
                                            new Vector2(0, 1f), 0.15f, 10);
                                        break;
                                    case 3:
                                        projectiles.Get().Item.Initialise(Area, Section, projectileTexture, impactTexture, 1, Position,
                                            new Vector2(-1f, 0), 0.15f, 10);
                                        break;
                                }
                            }

                            // The shot is counted even when the pool is empty, so the volley still
                            // ends after four passes.
                            shots++;

                            shot = true;
                        }
                    }
                    else
                    {
                        // After the fourth shot, leaving frame 1 ends the volley and restarts the
                        // idle timer. Otherwise the flag is cleared, ready for the next loop back
                        // to frame 1.
                        if (shots == 4)
                        {
                            shoot = false;
                            shot = false;
                            shots = 0;
                            shootTime = TimeSpan.Zero;
                        }
                        else
                        {
                            shot = false;
                        }
                    }
                }
                else
                {
                    // Idle wait: after 2 s the volley starts, and shootTime holds until the fourth
                    // shot zeroes it.
                    shootTime += elapsed;

                    if (shootTime.TotalSeconds >= 2)
                    {
                        shoot = true;
                    }
                }

                if (pulse)
                {
                    // The vertical stretch swings from 1 up to 1.2, down to 0.8 and back. sinAngle
                    // runs to 2 pi at 30 radians a second, which takes about 0.21 s.
                    Scale = new Vector2(1, 1 + 0.2f * (float)Math.Sin(sinAngle));
                    sinAngle += (float)elapsed.TotalSeconds * 30;

                    // The origin is held at 55% of the height during the pulse and put back to 50%
                    // when it ends.
                    CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, Height * 0.55f);

                    if (sinAngle >= MathHelper.Pi * 2)
                    {
                        pulse = false;
                        Scale = Vector2.One;

                        CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, Height * 0.5f);
                    }
                }
            }

            // This runs outside the active check, so fired projectiles keep flying and can still
            // hit after the toadstool stops being active.
            foreach (XNPool<Projectile>.Node n in projectiles.ActiveNodes)
            {
                n.Item.Update(elapsed);

                if (n.Item.State == Projectile.ProjectileState.Finished)
                {
                    projectiles.FlagForReturn(n);
                }
                else
                {
                    if (Player.PlayerOne.State == Player.PlayerState.Active && Player.PlayerOne.InChest == false)
                    {
                        if (XNMath.CirclesIntersect(n.Item.BoundingCircle(), Player.PlayerOne.CollisionCircle))
                        {
                            // Fixed 5 damage to the player, after which the projectile is
                            // returned.
                            Player.PlayerOne.Hit(5, n.Item.Direction, true);

                            projectiles.FlagForReturn(n);
                        }
                    }
                }
                
                // A yellow to yellow-green trail goes out behind each projectile, turned by pi
                // with up to 0.1 radians of jitter.
                projectileTrails.Add(n.Item.Position, Color.Yellow, Color.YellowGreen,  n.Item.Rotation - MathHelper.Pi + 
                    XNMath.RandomBetween(-0.1f, 0.1f), 
                    n.Item.Rotation - MathHelper.Pi + XNMath.RandomBetween(-0.1f, 0.1f), 1, 3);
            }

            projectiles.ReturnAllFlagged();

            projectileTrails.Update(elapsed);
        }

        public override HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
        {
            // Only damaging hits pulse, tilt and ripple. The base gets force 1 for damaging hits
            // and 0 otherwise, whatever force was passed in.
            if (damage > 0)
            {
                sinAngle = 0;
                pulse = true;

                // A random tilt of up to 0.05 radians each way.
                Rotation = XNMath.RandomBetween(-0.05f, 0.05f);

                // The ripple starts a third of the height below the centre.
                Ripples.Add(new Vector2(Position.X, Position.Y + Height / 3f), 2.5f);

                hitSoundI = XNSound.PlayIfFinished(hitSoundI, "toadstool", 1, 0, Position, Area.Camera.Position);

                return base.Hit(damage, direction, 1, effects);
            }

            return base.Hit(damage, direction, 0, effects);
        }

        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            // Idle draws pass zero elapsed, so the animation that Update reads through FrameIndex
            // advances only during a volley.
            if (shoot)
            {
                base.Draw(elapsed, batch);
            }
            else
            {
                base.Draw(TimeSpan.Zero, batch);
            }

            projectileTrails.Draw(batch);

            foreach (XNPool<Projectile>.Node n in projectiles.ActiveNodes)
            {
                n.Item.Draw(batch);
            }
        }
        #endregion

        #region Fields
        private XNPool<Projectile> projectiles;
        private Texture2D projectileTexture;
        private Texture2D impactTexture;
        private XNParticleSystem projectileTrails;

        private bool shoot;
        /// <summary>
        /// True once the current visit to frame 1 has fired.
        /// </summary>
        private bool shot;
        /// <summary>
        /// Shots fired in the current volley, from 0 to 4.
        /// </summary>
        private int shots;
        private TimeSpan shootTime;

        private bool pulse;
        private float sinAngle;

        SoundEffectInstance hitSoundI;
        #endregion
    }
}
