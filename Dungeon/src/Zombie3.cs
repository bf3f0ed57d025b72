/*
 * Builds a two-part enemy: a body that carries a head 50 units above it, and a head that can be
 * knocked loose. While the head is attached, the body takes no damage and chases player one within
 * 200 units, otherwise it wanders. The first accepted hit on the head detaches it. A detached head
 * chases the player and explodes after 10 seconds, stunning the player and pushing back active
 * enemies within 200. Meanwhile the headless body wanders faster, bleeds and damages itself. The
 * body owns the head: it initialises, updates, draws and kills it, and resets it after it dies.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    public class Zombie3 : Enemy
    {
        /// <summary>
        /// Created once in the constructor; Initialise and Reset re-arm this same instance.
        /// </summary>
        public Zombie3Head Head;

        private float speed;
        private Vector2 direction;

        private XNParticleSystem blood;
        private XNParticleSystem explosion;
        /// <summary>
        /// Time since the last self-inflicted hit while headless.
        /// </summary>
        private TimeSpan hitTime;

        public Zombie3()
            : base()
        {
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie3front"), new Vector2(24, 24), "f", 0.3f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie3right"), new Vector2(24, 24), "l", 0.3f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie3back"), new Vector2(24, 24), "b", 0.3f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie3right"), new Vector2(24, 24), "r", 0.3f, XNAnimationFrameDirection.RIGHT, true));
            // Left reuses the right-facing texture, so this line mirrors the Left animation.
            GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally; // Right is flipped

            SetView(SpriteView.Front);
            SetAnimation(0);

            Head = new Zombie3Head();

            blood = new ParticleBloodSquirt(Content.Load<Texture2D>("Particles/explosion"), 10);
            blood.SortLevel = 2;
            explosion = new ParticleDynamite(Content.Load<Texture2D>("Particles/explosion"), 5);
            explosion.SortLevel = 2;

            SortLevel = 5;
            DepthSort = true;

            SetShadowProperties(new Vector2(Width / 20f), new Vector2(0, 28));
        }

        public override void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);
            speed = 0.02f;
            Health = 30;
            SetView(SpriteView.Front);
            SetAnimation(0);
            Play(true);
            SetGibType(GibType.Red, 2f, 4f, true);
            ImmuneEffects = new StatusEffects(true, true, true);
            Scale = new Vector2(2.5f);
            hitTime = TimeSpan.Zero;
            // The head is initialised after the body is placed, so it can be set 50 units above
            // the body's final position.
            Position = section.Position;

            blood.Clear();
            explosion.Clear();
            Head.Initialise(area, section);
            Head.Position = new Vector2(Position.X, Position.Y - 50);
        }

        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);

            if (State == EnemyState.Active)
            {
                if (!Head.Detached)
                {
                    // Chase speed is 0.02 per millisecond, about 0.3 units in a 16 ms frame.
                    if (Vector2.Distance(Player.PlayerOne.Position, Position) < 200)
                    {
                        direction = Player.GetDirection(Position);
                        Move(direction * (speed * elapsed.Milliseconds));
                    }
                    else
                    {
                        Wander(elapsed);
                    }

                    // While attached, the head is pinned above the body and copies its facing
                    // every frame.
                    Head.Position = new Vector2(Position.X, Position.Y - 50);
                    Head.SetView(View);
                }
                else
                {
                    // Passing triple the elapsed ticks makes Wander act as if three times as much
                    // time had passed.
                    Wander(new TimeSpan(elapsed.Ticks*3));

                    // Blood sprays from 30 units above the body's position on every headless
                    // frame.
                    blood.Add(new Vector2(Position.X, Position.Y-30));

                    // Reset clears Detached, so after the head dies the body returns to the
                    // attached branch on its next Update, with a fresh head.
                    if (Head.State == EnemyState.Dead)
                    {
                        Head.Reset(Area, Section);
                        Head.Position = new Vector2(Position.X, Position.Y - 50);
                    }
                    // Every 0.5 s the body hits itself for 1 through its own Hit, which passes
                    // full damage while headless. At 2 health per second, 30 health lasts about 15
                    // s of headless time.
                    hitTime += elapsed;
                    if (hitTime.TotalSeconds >= .5)
                    {
                        Hit(1, Vector2.Zero, 0, new StatusEffects());
                        hitTime = TimeSpan.Zero;
                    }
                }
            }

            // The head and both emitters update outside the Active check, so the head's blast and
            // this body's particles carry on after death.
            Head.Update(elapsed);
            blood.Update(elapsed);
            explosion.Update(elapsed);
        }

        /// <summary>
        /// With the head attached, damage drops to 0 and knockback to 0.3 times, so the body can
        /// only be pushed. Once headless, it takes full damage with half knockback.
        /// </summary>
        public override HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
        {
            if (Head.Detached)
                return base.Hit(damage, direction, force * 0.5f, effects);
            else
                return base.Hit(0, direction, force * 0.3f, effects);
        }

        public override void Kill(Vector2 direction)
        {
            // Killing the body also kills the head, which sets off the head's stun, knockback and
            // blast wherever the head is.
            base.Kill(direction);
            explosion.Add(Position);
            Head.Kill(Vector2.Zero);
        }

        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            base.Draw(elapsed, batch);
            blood.Draw(batch);
            explosion.Draw(batch);
            // The head draws last, so it appears over the body and its particles.
            Head.Draw(elapsed, batch);
        }

        public class Zombie3Head : Enemy
        {
            /// <summary>
            /// While false, the head rides on the body, does not collide and draws no shadow. The
            /// first accepted hit sets it; Reset and Initialise clear it.
            /// </summary>
            public bool Detached;

            private Vector2 direction;
            private float speed;
            private TimeSpan changeDirectionTime;
            /// <summary>
            /// Time since detaching; at 10 seconds the head explodes.
            /// </summary>
            private TimeSpan explodeTime;

            private XNParticleSystem explosion;
            
            /// <summary>
            /// Kept between hits and handed back to PlayIfFinished on the next hit.
            /// </summary>
            private SoundEffectInstance hitSoundI;
            private SoundEffect explodeSound;

            public Zombie3Head()
                : base()
            {
                // Animation 0 plays once with one-second frames. Animation 1, added below, is the
                // looping pulse used after detaching.
                AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie3headfront"), new Vector2(33, 40), "f", 1f, XNAnimationFrameDirection.RIGHT, false));
                AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie3headright"), new Vector2(36, 36), "l", 1, XNAnimationFrameDirection.RIGHT, false));
                AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie3headback"), new Vector2(33, 36), "b", 1, XNAnimationFrameDirection.RIGHT, false));
                AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie3headright"), new Vector2(36, 36), "r", 1, XNAnimationFrameDirection.RIGHT, false));
                GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally; // Right is flipped

                AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie3headfrontpulse"), new Vector2(35, 40), "f", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie3headrightpulse"), new Vector2(36, 36), "l", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie3headbackpulse"), new Vector2(35, 36), "b", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie3headrightpulse"), new Vector2(36, 36), "r", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                GetAnimation(SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally; // Right is flipped

                SetView(SpriteView.Front);
                SetAnimation(0);

                explosion = new ParticleDynamite(Content.Load<Texture2D>("Particles/explosion"), 5);
                explosion.SortLevel = 2;

                SortLevel = 4;
                DepthSort = false;

                SetShadowProperties(new Vector2(Width / 20f), new Vector2(0, 45));

                explodeSound = Content.Load<SoundEffect>("Sounds/explosion");
            }

            /// <summary>
            /// Repeats Initialise except that the explosion emitter is not cleared, so a blast
            /// started by the previous Kill keeps playing while the head is re-armed.
            /// </summary>
            public void Reset(Area area, Section section)
            {
                base.Initialise(area, section);
                speed = 0.05f;
                Health = 4;
                SetView(SpriteView.Front);
                SetAnimation(0);
                Play(true);
                SetGibType(GibType.Red, 2f, 8f, true);
                ImmuneEffects = new StatusEffects(true, true, true);
                Scale = new Vector2(2.5f);
                Collidable = false;
                Detached = false;
                explodeTime = TimeSpan.Zero;
                drawShadow = false;  
            }

            public override void Initialise(Area area, Section section)
            {
                base.Initialise(area, section);
                speed = 0.05f;
                Health = 4;
                SetView(SpriteView.Front);
                SetAnimation(0);
                Play(true);
                SetGibType(GibType.Red, 2f, 8f, true);
                ImmuneEffects = new StatusEffects(true, true, true);
                Scale = new Vector2(2.5f);
                Collidable = false;
                Detached = false;
                explodeTime = TimeSpan.Zero;
                drawShadow = false;
                explosion.Clear();
            }

            /// <summary>
            /// Hits are blocked until the play-once animation 0 has finished, so a fresh head can't
            /// be knocked off at once. The first accepted hit only detaches it, with no damage and
            /// 1.5 times knockback. Later hits do full damage with half knockback, so 4 health
            /// lasts four 1-point hits.
            /// </summary>
            public override HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
            {
                if (AnimationController.IsFinished || Detached)
                {
                    hitSoundI = XNSound.PlayIfFinished(hitSoundI, "zombie3hit", 1f, XNMath.RandomBetween(-.1f, .1f), Position, Area.Camera.Position);

                    if (!Detached)
                    {
                        Detached = true;
                        SetAnimation(1);
                        drawShadow = true;
                        Collidable = true;
                        return base.Hit(0, direction, force*1.5f, effects);
                    }
                    else
                        return base.Hit(damage, direction, force*0.5f, effects);
                }
                else
                    return HitResult.Blocked;
            }

            /// <summary>
            /// Runs both when the 10 second timer expires and when the body is killed.
            /// </summary>
            public override void Kill(Vector2 direction)
            {
                base.Kill(direction);

                // Stun player if he's in range
                if (Vector2.Distance(Position, Player.PlayerOne.Position) <= 200)
                    Player.PlayerOne.SetStatusEffects(new StatusEffects(false, false, true), XNMath.GetDirection(Position, Player.PlayerOne.Position));

                // Knock back nearby enemies
                foreach (Enemy enemy in Enemy.AllEnemies)
                {
                    // The head skips itself. Only active enemies within 200 are hit, for 0 damage
                    // and force 15, away from the blast.
                    if (enemy != this)
                    {
                        if (enemy.State == EnemyState.Active)
                        {
                            if (Vector2.Distance(Position, enemy.Position) <= 200)
                            {
                                enemy.Hit(0, XNMath.GetDirection(Position, enemy.Position), 15, new StatusEffects());
                            }
                        }
                    }
                }

                GameplayScreen.Instance.Shake(Player.PlayerOne.PlayerIndex, 5, TimeSpan.FromMilliseconds(50));
                explosion.Add(Position, Color.White, Color.GreenYellow);
                XNSound.Play(explodeSound, 1f, 0f, Position, Area.Camera.Position);
                // The dead head stops colliding and casting a shadow while its explosion plays.
                drawShadow = false;
                Collidable = false;
            }

            public override void Update(TimeSpan elapsed)
            {
                base.Update(elapsed);

                if (State == EnemyState.Active)
                {
                    if (Detached)
                    {
                        // Uses the same 200 unit chase rule as the body, but at 0.05 per
                        // millisecond.
                        if (Vector2.Distance(Player.PlayerOne.Position, Position) < 200)
                        {
                            direction = Player.GetDirection(Position);
                            Move(direction * (speed * elapsed.Milliseconds));
                        }
                        else
                        {
                            Wander(elapsed);
                        }

                        explodeTime += elapsed;
                        if (explodeTime.TotalSeconds >= 10)
                        {
                            Kill(Vector2.Zero);
                            explodeTime = TimeSpan.Zero;
                        }
                    }
                }

                explosion.Update(elapsed);
            }

            public override void Draw(TimeSpan elapsed, SpriteBatch batch)
            {
                // The explosion draws before the sprite, so within this call it appears beneath
                // the head.
                explosion.Draw(batch);
                base.Draw(elapsed, batch);
            }
        }
    }
}
