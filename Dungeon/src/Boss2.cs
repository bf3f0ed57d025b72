/*
 * Runs a two-part boss fight: a body that cannot be hurt while its head sits on it, and a head
 * that chases the player once knocked loose, fires spreads of ghost balls and blows up after ten
 * seconds. The body owns the head and drives it, calling the head's Update, Draw and Kill from its
 * own. While the head is attached, the body pins it 80 units above itself. Boss2Head.Hit sets the
 * public Detached flag, which the body reads to switch from chasing to wandering, bleeding and
 * hurting itself. A dead head is reinitialised, which reattaches it, until the body's 150 health
 * runs out.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using XN;
namespace Dungeon
{
    // This class defines a magical boss type that has a detachable head
    public class Boss2 : Enemy
    {
        /// <summary>
        /// True from Initialise until half a second has passed, and the body stands still
        /// meanwhile; pauseTime counts that wait.
        /// </summary>
        bool pause;
        TimeSpan pauseTime;

        public Boss2Head Head;
        float speed;
        Vector2 direction;

        // Gib type
        XNParticleSystem blood;
        XNParticleSystem explosion;

        // Hit and kill delay
        TimeSpan hitTime;

        #region Constructors

        public Boss2()
        {
            Type = EnemyType.Boss;

            // Frames are 24 by 24 and each lasts 0.3 seconds, looping; the left view reuses the
            // right-facing texture and is mirrored a few lines below.
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss2front"), new Vector2(24, 24), "f", 0.3f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss2right"), new Vector2(24, 24), "l", 0.3f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss2back"), new Vector2(24, 24), "b", 0.3f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss2right"), new Vector2(24, 24), "r", 0.3f, XNAnimationFrameDirection.RIGHT, true));
            GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

            SetView(SpriteView.Front);
            SetAnimation(0);

            // Head
            Head = new Boss2Head();

            blood = new ParticleBloodSquirt(Content.Load<Texture2D>("Particles/explosion"), 10);
            blood.SortLevel = 2;

            // Explosion
            explosion = new ParticleDynamite(Content.Load<Texture2D>("Particles/explosion"), 5);
            explosion.SortLevel = 2;

            // Body sorts at 5, above the head's 4 and the particle systems' 2.
            SortLevel = 5;
            DepthSort = true;
        }
        #endregion

        #region Methods
        // Initialise
        public override void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);

            speed = 0.02f;
            Health = 150;
            SetView(SpriteView.Front);
            SetAnimation(0);
            Play(true);
            SetGibType(GibType.Red, 2, 8);
            ImmuneEffects = new StatusEffects(true, true, true);
            Scale = new Vector2(4);
            hitTime = TimeSpan.Zero;
            // Starting paused gives the half-second intro wait in Update before the boss screen
            // appears.
            pause = true;
            pauseTime = TimeSpan.Zero;

            // Position
            Position = section.Position;
            SetShadowProperties(new Vector2(Width / 20f), new Vector2(0, Height / 2 - 8));

            // Head
            Head.Initialise(area, section);
            // Same 80-unit offset that Update keeps while the head is attached.
            Head.Position = new Vector2(Position.X, Position.Y - 80);
        }

        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);

            // Only an active body acts, but the head and both particle systems below are updated
            // every frame, so shots and effects play out after death.
            if (State == EnemyState.Active)
            {
                if (pause)
                {
                    pauseTime += elapsed;
                    if (pauseTime.TotalSeconds >= 0.5)
                    {
                        // Runs once, because pause is cleared in the same step.
                        GameplayScreen.Instance.ShowBossScreen(1);
                        pause = false;
                    }
                }
                // Head not detached, move towards player
                else if (!Head.Detached)
                {
                    direction = Player.GetDirection(Position);
                    // Step length scales with frame time: at 16 ms and speed 0.02 the move is 0.32
                    // times the direction.
                    Move(direction * (speed * elapsed.Milliseconds));

                    // Keeps the attached head riding on the body and facing the same way.
                    Head.Position = new Vector2(Position.X, Position.Y - 80);
                    Head.SetView(View);
                }
                // Head detached, wander around...
                else
                {
                    // Passing three times the elapsed ticks makes the wander run at triple pace.
                    Wander(new TimeSpan(elapsed.Ticks * 3));

                    blood.Add(new Vector2(Position.X, Position.Y - 40));

                    // Read new head
                    if (Head.State == EnemyState.Dead)
                    {
                        // Initialise clears Detached, so the new head comes back attached and the
                        // body returns to chasing on the next frame.
                        Head.Initialise(Area, Section);
                        Head.Position = new Vector2(Position.X, Position.Y - 80);
                    }

                    // Bleed: every 0.5 s the body hits itself for 1, and the Hit override passes
                    // that damage through because the head is off; 150 health alone lasts about 75
                    // seconds of detachment.
                    hitTime += elapsed;
                    if (hitTime.TotalSeconds >= 0.5)
                    {
                        Hit(1, Vector2.Zero);
                        hitTime = TimeSpan.Zero;
                    }
                }
            }

            Head.Update(elapsed);
            blood.Update(elapsed);
            explosion.Update(elapsed);
        }

        /// <summary>
        /// Knockback is always cut to a tenth, and damage is zeroed while the head is attached, so
        /// the body only loses health while the head is off.
        /// </summary>
        public override HitResult Hit(int damage, Vector2 direction, float force = 10f, StatusEffects effects = default)
        {
            // Body vulnerable if head is detached
            if (Head.Detached)
                return base.Hit(damage, direction, force * 0.1f, effects);
            // Body immune if head is attached
            else
                return base.Hit(0, direction, force * 0.1f, effects);
        }

        public override void Kill(Vector2 direction)
        {
            base.Kill(direction);

            explosion.Add(Position);

            // Detach head
            Head.Kill(Vector2.Zero);

            // Explode lights in proximity
            Circle circle = new Circle(Position, 500);
            // Every active light that is not a spot light, not already destroyed and whose
            // bounding circle meets a 500-unit circle around the body is hit, pushed away from the
            // boss.
            foreach (XNPool<Light>.Node node in Area.Lights.ActiveNodes)
            {
                Light light = node.Item;
                if (light.Type == LightType.Spot)
                    continue;

                if (!light.Destroyed && XNMath.CirclesIntersect(light.BoundingCircle(), circle))
                    light.Hit(XNMath.GetDirection(Position, light.Position));
            }

            // Spawn treasure
            Treasure.Add(TreasureItem.ItemRarity.Rare, 4, Position, 0f, MathHelper.TwoPi, Area, Section);
            // One ultra-rare item after four rare ones, both spread over a full circle around the
            // body.
            Treasure.Add(TreasureItem.ItemRarity.Ultra, 1, Position, 0f, MathHelper.TwoPi, Area, Section);

            // Clear remaining ghost balls
            Head.Projectiles.Clear();
            // Clearing the head's pool here stops shots that would otherwise keep flying, since
            // the head updates its projectiles even when dead.
            XNMusic.Instance.Stop(true);
        }

        // Draw head
        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            // Body first, then blood and explosion, then the head, which draws its own trails,
            // itself and its projectiles.
            base.Draw(elapsed, batch);

            blood.Draw(batch);
            explosion.Draw(batch);
            Head.Draw(elapsed, batch);
        }
        #endregion


        // Head of Boss 2
        public class Boss2Head : Enemy
        {
            // Movement
            Vector2 direction;
            float speed;
            /// <summary>
            /// Time spent detached; reaching 10 seconds triggers the self-destruct.
            /// </summary>
            TimeSpan explodeTime;

            /// <summary>
            /// Read by the body each frame to choose between chasing and wandering, and by the
            /// body's Hit to decide whether damage counts.
            /// </summary>
            public bool Detached;

            // Projectile graphics
            XNParticleSystem projectileTrails;
            XNParticleSystem explosion;
            Texture2D projectileTexture;
            Texture2D impactTexture;

            // Ghost ball projectiles
            public XNPool<Projectile> Projectiles;
            /// <summary>
            /// Time since the last volley, compared against 2 seconds in Update.
            /// </summary>
            TimeSpan shotDelay;

            // Hit sound effects
            SoundEffectInstance hitSoundI;
            SoundEffect explodeSound;

            #region Constructors

            // Constructor
            public Boss2Head()
            {
                // Animation index 0 is a still pose per view with a single non-looping 1-second
                // frame; Hit ignores the head until it has finished.
                AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss2headfront"), new Vector2(33, 40), "f", 1, XNAnimationFrameDirection.RIGHT, false));
                AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss2headright"), new Vector2(36, 36), "l", 1, XNAnimationFrameDirection.RIGHT, false));
                AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss2headback"), new Vector2(33, 36), "b", 1, XNAnimationFrameDirection.RIGHT, false));
                AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss2headright"), new Vector2(36, 36), "r", 1, XNAnimationFrameDirection.RIGHT, false));
                GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

                // Animation index 1 is the looping pulse shown once the head is detached.
                AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss2headfrontpulse"), new Vector2(35, 40), "f", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss2headrightpulse"), new Vector2(36, 36), "l", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss2headbackpulse"), new Vector2(35, 36), "b", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss2headrightpulse"), new Vector2(36, 36), "r", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                GetAnimation(SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

                SetView(SpriteView.Front);
                SetAnimation(0);

                // Projectiles
                projectileTrails = new ParticleBoss1ProjectileTrail(Content.Load<Texture2D>("Particles/trail2"), 100);
                projectileTrails.SortLevel = 6;
                explosion = new ParticleDynamite(Content.Load<Texture2D>("Particles/explosion"), 5);
                explosion.SortLevel = 2;

                // Nine pooled shots, room for three volleys of three at once.
                Projectiles = new XNPool<Projectile>(9);
                foreach (XNPool<Projectile>.Node node in Projectiles.AllNodes)
                {
                    node.Item.SortLevel = 2;
                    node.Item.DepthSort = false;
                }

                // Projectile graphics
                projectileTexture = Content.Load<Texture2D>("Enemies/Textures/magecluster");
                impactTexture = Content.Load<Texture2D>("Enemies/Textures/projectileimpact");

                SortLevel = 4;
                DepthSort = false;

                explodeSound = Content.Load<SoundEffect>("Sounds/explosion");
            }
            #endregion

            #region Methods

            public override void Initialise(Area area, Section section)
            {
                base.Initialise(area, section);

                speed = 0.05f;
                // After the detaching hit, 9 damage kills the head.
                Health = 9;
                SetView(SpriteView.Front);
                SetAnimation(0);
                Play(true);
                SetGibType(GibType.Red, 2, 8, true);
                ImmuneEffects = new StatusEffects(true, true, true);
                Scale = new Vector2(4);
                // The attached head starts non-collidable and shadowless; Hit turns both on at
                // detachment and Kill turns them off.
                Collidable = false;
                Detached = false;
                explodeTime = TimeSpan.Zero;

                drawShadow = false;
                SetShadowProperties(new Vector2(Width / 20f), new Vector2(0, Height / 2 - 8));
            }

            public override HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
            {
                // Hits are blocked until the attached head's still animation has finished; after
                // that, or once detached, they register.
                if (AnimationController.IsFinished || Detached)
                {
                    hitSoundI = XNSound.PlayIfFinished(hitSoundI, "zombie3hit", 1, 0, Position);

                    if (!Detached)
                    {
                        // The first accepted hit only detaches: it switches to the pulse animation
                        // and applies triple knockback with zero damage. Later hits deal their
                        // damage.
                        Detached = true;
                        SetAnimation(1);
                        drawShadow = true;
                        Collidable = true;
                        return base.Hit(0, direction, force * 3, effects);

                    }
                    else
                        return base.Hit(damage, direction, force, effects);
                }
                else
                    return HitResult.Blocked;
            }

            public override void Kill(Vector2 direction)
            {
                base.Kill(direction);

                // Owch!
                if (Vector2.Distance(Position, Player.PlayerOne.Position) <= 200)
                    Player.PlayerOne.SetStatusEffects(new StatusEffects(false, false, true), XNMath.GetDirection(Position, Player.PlayerOne.Position));

                // Explosion graphics
                GameplayScreen.Instance.Shake(Player.PlayerOne.PlayerIndex, 5, TimeSpan.FromMilliseconds(50));
                explosion.Add(Position);
                explodeSound.Play();
                drawShadow = false;
                Collidable = false;
            }

            public override void Update(TimeSpan elapsed)
            {
                base.Update(elapsed);

                // Only a live, detached head moves, counts down and shoots.
                if (State == EnemyState.Active && Detached)
                {
                    // Move towards player
                    direction = Player.GetDirection(Position);
                    Move(direction * (speed * elapsed.Milliseconds));

                    // Explode after a while
                    explodeTime += elapsed;
                    // After 10 seconds detached, the head kills itself, setting off the blast in
                    // Kill.
                    if (explodeTime.TotalSeconds >= 10)
                    {
                        Kill(Vector2.Zero);
                        explodeTime = TimeSpan.Zero;
                    }

                    // Shoot at player
                    shotDelay += elapsed;
                    // Volleys need 2 seconds since the last one and at least three free pool
                    // slots. The three shots go at the aim angle minus 45 degrees, the angle
                    // itself, and plus 45 degrees, for i = 0, 1, 2.
                    if (shotDelay.TotalSeconds >= 2 &&
                        Projectiles.AvailableCount > 2)
                    {
                        float angle = XNMath.AngleFromDirection(XNMath.GetDirection(Position, Player.PlayerOne.Position));
                        for (int i = 0; i < 3; i++)
                            Projectiles.Get().Item.Initialise(Area, Section, projectileTexture, impactTexture, 1,
                                Position, XNMath.DirectionFromAngle(angle - MathHelper.PiOver4 + i * MathHelper.PiOver4), 0.1f, 10);

                        shotDelay = TimeSpan.Zero;
                    }
                }

                // Projectiles
                foreach (XNPool<Projectile>.Node node in Projectiles.ActiveNodes)
                {
                    node.Item.Update(elapsed);

                    // Flag for return if finished
                    if (node.Item.State == Projectile.ProjectileState.Finished)
                    {
                        Projectiles.FlagForReturn(node);
                        // A finished shot skips the player check and the trail.
                        continue;
                    }

                    // Hit player
                    if (Player.PlayerOne.State == Player.PlayerState.Active && !Player.PlayerOne.InChest &&
                        XNMath.CirclesIntersect(node.Item.BoundingCircle(), Player.PlayerOne.CollisionCircle))
                    {
                        // The player takes 5 damage and the shot is flagged, but it still leaves a
                        // trail this frame.
                        Player.PlayerOne.Hit(5, node.Item.Direction, true);
                        Projectiles.FlagForReturn(node);
                    }

                    // Trail particles go out behind the shot, at its rotation minus pi, with up to
                    // 0.1 radians of jitter.
                    projectileTrails.Add(node.Item.Position, Color.SkyBlue, Color.MediumPurple, node.Item.Rotation - MathHelper.Pi + XNMath.RandomBetween(-0.1f, 0.1f),
                        node.Item.Rotation - MathHelper.Pi + XNMath.RandomBetween(-0.1f, 0.1f), 1, 3);
                }
                // Nodes flagged inside the loop are returned here, after the loop over the active
                // nodes has finished.
                Projectiles.ReturnAllFlagged();
                projectileTrails.Update(elapsed);
                explosion.Update(elapsed);
            }


            public override void Draw(TimeSpan elapsed, SpriteBatch batch)
            {
                // Projectiles
                projectileTrails.Draw(batch);
                explosion.Draw(batch);

                base.Draw(elapsed, batch);

                foreach (XNPool<Projectile>.Node node in Projectiles.ActiveNodes)
                    node.Item.Draw(batch);
            }

            #endregion
        }
    }
}
