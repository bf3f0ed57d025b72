/*
 * A self-destructing enemy that idles until it is hit or touched by the player. Once armed, it
 * chases the player for five seconds while its attack animation speeds up, then blows up. Explode
 * does the arming, called from Hit or OnCollision, and sets the flag and timer that Update reads
 * each frame. On detonation it pushes the player and other active enemies within 200 units, shakes
 * the screen, spawns a shockwave and kills itself. The shockwave outlives that frame because
 * Update and Draw run the particles outside the active check.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using XN;

namespace Dungeon
{
    public class Cube : Enemy
    {
        #region Construction
        public Cube()
        {
            // Animation index 0 in each view is the idle loop; the Right view reuses the same
            // sheet and is mirrored just below.
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/cube"), new Vector2(23, 25), "f", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/cube"), new Vector2(23, 25), "l", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/cube"), new Vector2(23, 25), "b", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/cube"), new Vector2(23, 25), "r", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            GetAnimation(SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

            // Index 1 in each view is the armed loop that Explode switches to; its frame size
            // differs from the idle sheet.
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/cubeattack"), new Vector2(25, 28), "fa", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/cubeattack"), new Vector2(25, 28), "la", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/cubeattack"), new Vector2(25, 28), "ba", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/cubeattack"), new Vector2(25, 28), "ra", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            GetAnimation(SpriteView.Right, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

            SetView(SpriteView.Front);
            SetAnimation(0);

            Scale = new Vector2(2);

            // A pool of five shockwave particles, filled once at detonation in Update.
            particles = new ParticleShockwave(Content.Load<Texture2D>("Particles/explosion"), 5);
            particles.SortLevel = 6;

            SetShadowProperties(new Vector2(Width / 20f, Width / 20f), new Vector2(0, 22));

            activateSound = Content.Load<SoundEffect>("Enemies/Sounds/cubeawaken");
            explodeSound = Content.Load<SoundEffect>("Sounds/explosion");
        }
        #endregion

        #region Methods
        /// <summary>
        /// Must run each time the cube is placed, because it clears the armed state so a reused
        /// cube starts idle. The spawn point is offset up to a third of the section's size each
        /// way; for example, a 300-wide section gives an X offset roughly between -100 and 100
        /// around the section position.
        /// </summary>
        public void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);

            Vector2 randomPos = new Vector2(XNMath.Random.Next(-section.Width / 3, section.Width / 3),
                XNMath.Random.Next(-section.Height / 3, section.Height / 3));

            Position = section.Position + randomPos;

            // Measured in units per millisecond of frame time: a 16 ms frame moves the armed cube
            // 2.4 units.
            speed = 0.15f;

            Health = 18;
            SetGibType(GibType.Purple, 1, 3, false);

            explode = false;
            explodeTime = TimeSpan.Zero;

            ImmuneEffects = new StatusEffects(true, true, true);

            // Contact damage stays off until Explode turns it on, so touching an idle cube only
            // arms it.
            DoesDamageOnContact = false;

            State = EnemyState.Active;
            SetAnimation(0);
            Play(true);
        }

        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);

            if (State == EnemyState.Active && HasControl)
            {
                if (this.explode)
                {
                    // Only an armed cube moves. It re-aims at the player every frame and keeps the
                    // heading so Kill can send the body the opposite way.
                    direction = Player.GetDirection(Position);

                    Move(direction * (speed * elapsed.Milliseconds));

                    // Frame time drops by 0.01 per second from the 0.1 that Explode sets, with a
                    // floor of 0.01. After the five-second fuse it is 0.05, so the loop runs twice
                    // as fast.
                    CurrentAnimation.FrameTime = MathHelper.Max(CurrentAnimation.FrameTime - 0.01f * (float)elapsed.TotalSeconds, 0.01f);

                    explodeTime += elapsed;
                    if (explodeTime.TotalSeconds >= 5)
                    {
                        // A player within 200 units gets only the third status effect, aimed away
                        // from the cube.
                        if (Vector2.Distance(Position, Player.PlayerOne.Position) <= 200)
                        {
                            Player.PlayerOne.SetStatusEffects(new StatusEffects(false, false, true), 
                                XNMath.GetDirection(Position, Player.PlayerOne.Position));
                        }

                        foreach (Enemy e in Enemy.AllEnemies)
                        {
                            if (e != this && e.State == EnemyState.Active && Vector2.Distance(Position, e.Position) <= 200)
                            {
                                // Other active enemies in the same radius take zero damage but a
                                // force of 15 away from the blast; the cube skips itself.
                                e.Hit(0, XNMath.GetDirection(Position, e.Position), 15, new StatusEffects());
                            }
                        }

                        GameplayScreen.Instance.Shake(Player.PlayerOne.PlayerIndex, 5, 
                            TimeSpan.FromMilliseconds(50));

                        XNSound.Play(explodeSound, 1f, 0, Position, Area.Camera.Position);

                        particles.Add(Position);

                        Kill(-direction);
                    }
                }
            }

            // This sits outside the active check so the shockwave keeps animating after Kill.
            particles.Update(elapsed);
        }

        public override HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
        {
            // Any hit arms an idle cube. Later hits do not restart the fuse, because explode is
            // already set.
            if (this.explode == false)
            {
                Explode();
            }

            // The previous instance is passed back in and the result stored, so hit sounds go
            // through one instance per cube with a slight random pitch.
            hitSoundI = XNSound.PlayIfFinished(hitSoundI, "cubehit", 1f, XNMath.RandomBetween(0.9f, 1), Position, Area.Camera.Position);

            return base.Hit(damage, direction, force, effects);
        }

        protected override void OnCollision(CollisionType type)
        {
            base.OnCollision(type);

            // Bumping into the player arms the cube just like a hit.
            if (type == CollisionType.Player && this.explode == false)
            {
                Explode();
            }
        }

        private void Explode()
        {
            this.explode = true;

            // Zeroing the timer here starts the full five-second fuse from the moment of arming.
            explodeTime = TimeSpan.Zero;

            SetAnimation(1);

            // This undoes any speed-up so the armed loop starts at the slow pace.
            CurrentAnimation.FrameTime = 0.1f;

            DoesDamageOnContact = true;

            XNSound.Play(activateSound, 1f, 0, Position, Area.Camera.Position);
        }

        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            // The shockwave particles are drawn first, then the cube sprite.
            particles.Draw(batch);
            base.Draw(elapsed, batch);
        }
        #endregion

        #region Fields
        private float speed;

        private Vector2 direction;

        /// <summary>
        /// Set only by Explode; it gates the chase and fuse in Update and stops the cube from being
        /// armed twice.
        /// </summary>
        private bool explode;
        private TimeSpan explodeTime;

        private XNParticleSystem particles;

        private SoundEffect activateSound;
        private SoundEffect explodeSound;
        SoundEffectInstance hitSoundI;
        #endregion
    }
}
