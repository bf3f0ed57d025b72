/*
 * Runs a boss enemy that, after a half-second opening pause, switches between a roaming phase and
 * three attacks taken in a fixed rotation. Update is a timer-driven state machine. While
 * nextAbility is true the boss weaves toward the player for 5 seconds and then picks the next
 * ability. That ability runs until its own timer sets nextAbility again. Shots come from a pool of
 * nine projectiles, which is updated, tested against the player and refilled every frame. Particle
 * systems are fed during Update and drawn in Draw, and Kill clears the pool, drops treasure and
 * hits nearby lights.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using XN;
using Microsoft.Xna.Framework.Audio;

namespace Dungeon
{
    /// <summary>
    /// Final boss
    /// </summary>
    public class Boss5 : Enemy
    {
        /// <summary>
        /// Declaration order matters: the rotation in Update advances with ability + 1 and wraps
        /// Stomp back to Shoot.
        /// </summary>
        enum Ability 
        {
            Shoot,
            Charge,
            Stomp
        }

        /// <summary>
        /// While true, only the pause timer runs, so the boss stays still until the boss screen is
        /// shown.
        /// </summary>
        private bool pause;
        private TimeSpan pauseTime;

        private Ability ability;
        private TimeSpan abilityTime;

        /// <summary>
        /// True during the roaming phase between attacks, when abilityTime counts toward the next
        /// switch; false while the chosen ability runs.
        /// </summary>
        private bool nextAbility;
        private float speed;
        private Vector2 direction;

        private XNParticleSystem trail;
        private XNParticleSystem charge;
        private XNParticleSystem explosion;

        private TimeSpan shootTime;

        private TimeSpan chargeTime;
        private TimeSpan stompTime;

        private TimeSpan changeDirectionTime;
        private TimeSpan chargingTime;

        private TimeSpan spawnZombieTime;

        private bool charging;

        /// <summary>
        /// Radians added to the heading each roaming frame; its sign flips every second, so the
        /// path bends one way and then the other.
        /// </summary>
        private float evadeAmount;

        private Texture2D projectileTexture;
        private Texture2D impactTexture;
        /// <summary>
        /// Nine slots with three shots per volley, so at most three volleys are in flight at once.
        /// </summary>
        private XNPool<Projectile> projectiles;
        private TimeSpan shotDelay;
        private XNParticleSystem projectileTrails;

        private TimeSpan stompDelay;
        private XNParticleSystem stompParticles;

        private SoundEffect stompSound;

        /// <summary>
        /// Loads animations, particle systems and projectile textures once; per-fight state is
        /// reset in Initialise.
        /// </summary>
        public Boss5()
        {
            Type = Enemy.EnemyType.Boss;

            // Load animations
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss5side"), new Vector2(43, 48), "f", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss5front"), new Vector2(46, 40), "l", 0.1f, XNAnimationFrameDirection.RIGHT, true));

            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss5side"), new Vector2(43, 48), "b", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss5front"), new Vector2(46, 40), "r", 0.1f, XNAnimationFrameDirection.RIGHT, true));

            // Only the Back animation is mirrored.
            GetAnimation(SpriteView.Back, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

            SetView(SpriteView.Left);
            SetAnimation(0);

            trail = new ParticleTrail(Content.Load<Texture2D>("Particles/trail"), 50);
            trail.SortLevel = 6;

            charge = new ParticleBoost(Content.Load<Texture2D>("Particles/brokentrail2"), 50);
            charge.SortLevel = 6;

            explosion = new ParticleDynamite(Content.Load<Texture2D>("Particles/explosion"), 5);
            explosion.SortLevel = 2;

            projectileTrails = new ParticleBoss1ProjectileTrail(Content.Load<Texture2D>("Particles/trail2"), 100);
            projectileTrails.SortLevel = 6;

            stompParticles = new ParticleShockwave(Content.Load<Texture2D>("Particles/explosion"), 5);
            stompParticles.SortLevel = 6;

            projectiles = new XNPool<Projectile>(9);

            // Sort level is set on every pooled projectile up front, so reused projectiles keep
            // it.
            foreach (XNPool<Projectile>.Node projectile in projectiles.AllNodes)
                projectile.Item.SortLevel = 2;

            projectileTexture = Content.Load<Texture2D>("Enemies/Textures/magecluster");
            impactTexture = Content.Load<Texture2D>("Enemies/Textures/projectileimpact");

            SortLevel = 5;
            DepthSort = true;
            SetShadowProperties(new Vector2(Width / 20f), new Vector2(0, Height / 2f));

            stompSound = Content.Load<SoundEffect>("Sounds/slam");

            hasDustTrail = false;
        }

        /// <summary>
        /// Resets the fight state each time the boss is placed; the boss starts at the section's
        /// position.
        /// </summary>
        public override void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);

            speed = 0.1f;
            Health = 200;

            SetView(SpriteView.Left);
            SetAnimation(0);
            Play(true);

            SetGibType(GibType.Purple, 2, 8);

            ImmuneEffects = new StatusEffects(true, true, true);

            Scale = new Vector2(2);

            chargeTime = TimeSpan.Zero;
            // Starting on Charge with nextAbility true means the first roaming phase ends by
            // advancing to Stomp, then Shoot, then Charge.
            ability = Ability.Charge;
            nextAbility = true;

            evadeAmount = 0.03f;

            pause = true;
            pauseTime = TimeSpan.Zero;

            Position = section.Position;
        }

        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);

            if (State == EnemyState.Active)
            {
                if (pause)
                {
                    pauseTime += elapsed;

                    if (pauseTime.TotalSeconds >= 0.5)
                    {
                        // Runs only once, because pause is cleared right after.
                        GameplayScreen.Instance.ShowBossScreen(4);
                        pause = false;
                    }
                }
                else
                {
                    if (nextAbility)
                    {
                        abilityTime += elapsed;
                        
                        if (abilityTime.TotalSeconds >= 5)
                        {
                            // Example: ability is Charge when 5 s of roaming have passed, so
                            // Charge + 1 gives Stomp; from Stomp it wraps to Shoot.
                            ability = (ability == Ability.Stomp) ? Ability.Shoot : ability + 1;
                            nextAbility = false;
                            abilityTime = TimeSpan.Zero;
                        }

                        direction = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(direction) + evadeAmount);

                        // TimeSpan.Milliseconds is the millisecond part of elapsed, which equals
                        // the total for frames under a second; at speed 0.1 a 16 ms frame moves
                        // 0.1 × 3 × 16 = 4.8 units.
                        Move(direction * speed * 3 * elapsed.Milliseconds);

                        changeDirectionTime += elapsed;

                        if (changeDirectionTime.TotalSeconds >= 1)
                        {
                            // Once a second the heading snaps back toward the player and the weave
                            // direction reverses.
                            direction = XNMath.GetDirection(Position, Player.PlayerOne.Position);
                            changeDirectionTime = TimeSpan.Zero;
                            evadeAmount = -evadeAmount;
                        }
                    }
                    else
                    {
                        switch (ability)
                        {
                            case Ability.Shoot:

                                shotDelay += elapsed;

                                // Needs more than two free slots so all three shots of the spread
                                // can be taken from the pool.
                                if (shotDelay.TotalSeconds >= 0.3f && projectiles.AvailableCount > 2)
                                {
                                    float angle = XNMath.AngleFromDirection(XNMath.GetDirection(Position, Player.PlayerOne.Position));

                                    // Spread angles are angle − π/4, angle and angle + π/4, a 90°
                                    // fan centred on the player.
                                    for (int i = 0; i < 3; i++)
                                        projectiles.Get().Item.Initialise(Area, Section, projectileTexture, impactTexture, 1, Position, XNMath.DirectionFromAngle(angle - MathHelper.PiOver4 + i * MathHelper.PiOver4), 0.2f, 10);

                                    shotDelay = TimeSpan.Zero;
                                }

                                direction = Player.GetDirection(Position);

                                Move(direction * (speed * elapsed.Milliseconds));

                                shootTime += elapsed;

                                // Shoot lasts 10 seconds, with a volley every 0.3 s when the pool
                                // allows it.
                                if (shootTime.TotalSeconds >= 10)
                                {
                                    shootTime = TimeSpan.Zero;
                                    nextAbility = true;
                                }

                                break;

                            case Ability.Charge:

                                // A 1.5 s wind-up in place, then a 0.5 s dash; chargingTime times
                                // both parts and is reset at each switch.
                                if (!charging)
                                {
                                    chargingTime += elapsed;

                                    if (chargingTime.TotalSeconds >= 1.5)
                                    {
                                        chargingTime = TimeSpan.Zero;
                                        charging = true;

                                        direction = Player.GetDirection(Position);
                                    }
                                }
                                else
                                {
                                    // Eight times the base speed, so 0.1 × 8 × 16 = 12.8 units per
                                    // 16 ms frame.
                                    Move(direction * (speed * 8 * elapsed.Milliseconds));

                                    chargingTime += elapsed;

                                    if (chargingTime.TotalSeconds >= 0.5)
                                    {
                                        chargingTime = TimeSpan.Zero;
                                        charging = false;
                                    }
                                }

                                chargeTime += elapsed;

                                // The phase can end only between dashes, so a dash in progress is
                                // never cut short.
                                if (chargeTime.TotalSeconds >= 6 && !charging)
                                {
                                    chargeTime = TimeSpan.Zero;
                                    nextAbility = true;
                                }

                                // Charge particles are emitted every frame of this phase,
                                // including the wind-up.
                                charge.Add(Position, Color.White, Color.Red);

                                break;

                            case Ability.Stomp:

                                stompDelay += elapsed;

                                // One stomp per second; a player within 200 units is dazed and
                                // pushed along the boss-to-player direction.
                                if (stompDelay.TotalSeconds >= 1)
                                {
                                    if (Vector2.Distance(Position, Player.PlayerOne.Position) <= 200)
                                        Player.PlayerOne.SetStatusEffects(new StatusEffects(false, false, true), XNMath.GetDirection(Position, Player.PlayerOne.Position));
                                    
                                    stompParticles.Add(Position, Color.White, Color.Red);
                                    stompDelay = TimeSpan.Zero;

                                    GameplayScreen.Instance.Shake(Player.PlayerOne.PlayerIndex, 10, TimeSpan.FromMilliseconds(100));

                                    stompSound.Play();
                                }

                                direction = Player.GetDirection(Position);

                                // While stomping, the boss creeps toward the player at 1.5 times
                                // base speed.
                                Move(direction * (speed * 1.5f * elapsed.Milliseconds));

                                stompTime += elapsed;

                                if (stompTime.TotalSeconds >= 10)
                                {
                                    stompTime = TimeSpan.Zero;
                                    nextAbility = true;
                                }

                                break;
                        }
                    }

                    trail.Add(Position, Color.YellowGreen, Color.Red);

                    spawnZombieTime += elapsed;

                    // One zombie roughly every 5 seconds; if no free section exists the timer is
                    // not reset, so spawning retries every frame until one frees up.
                    if (spawnZombieTime.TotalSeconds > 5)
                    {
                        Section section = Area.GetFreeSection();

                        if (section != null)
                        {
                            Area.SpawnZombie2s(section, 1);
                            spawnZombieTime = TimeSpan.Zero;
                        }
                    }
                }
            }

            // Projectiles keep updating whatever the boss's state.
            foreach (XNPool<Projectile>.Node projectile in projectiles.ActiveNodes)
            {
                projectile.Item.Update(elapsed);

                // Finished or player-hitting projectiles are only flagged here and are returned
                // together after the loop, not during iteration.
                if (projectile.Item.State == Projectile.ProjectileState.Finished)
                    projectiles.FlagForReturn(projectile);
                else if (Player.PlayerOne.State == Player.PlayerState.Active && !Player.PlayerOne.InChest && XNMath.CirclesIntersect(projectile.Item.BoundingCircle(), Player.PlayerOne.CollisionCircle))
                {
                    Player.PlayerOne.Hit(5, projectile.Item.Direction, true);
                    projectiles.FlagForReturn(projectile);
                }

                // Trail particles are emitted opposite the projectile's rotation, with ±0.1 radian
                // jitter.
                projectileTrails.Add(projectile.Item.Position, Color.Red, Color.White, projectile.Item.Rotation - MathHelper.Pi + XNMath.RandomBetween(-0.1f, 0.1f), projectile.Item.Rotation - MathHelper.Pi + XNMath.RandomBetween(-0.1f, 0.1f));
            }

            projectiles.ReturnAllFlagged();

            // The particle systems update every frame, even outside the active state, so running
            // effects play out.
            trail.Update(elapsed);
            charge.Update(elapsed);
            explosion.Update(elapsed);
            projectileTrails.Update(elapsed);
            stompParticles.Update(elapsed);
        }

        /// <summary>
        /// Hits of 2 damage or less keep their damage but pass only a tenth of the force; for
        /// example damage 1 with force 10 pushes with force 1.
        /// </summary>
        public override HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
        {
            if (damage > 2)
                return base.Hit(damage, direction, force, effects);
            
            return base.Hit(damage, direction, force * 0.1f, effects);
        }

        public override void Kill(Vector2 direction)
        {
            base.Kill(direction);

            explosion.Add(Position);

            // Every light that is neither a spot light nor already destroyed and that touches this
            // 500-unit circle is hit away from the boss.
            Circle explosionRadius = new Circle(Position, 500);

            foreach (XNPool<Light>.Node light in Area.Lights.ActiveNodes)
                if (light.Item.Type != LightType.Spot && !light.Item.Destroyed)
                    if (XNMath.CirclesIntersect(light.Item.BoundingCircle(), explosionRadius))
                        light.Item.Hit(XNMath.GetDirection(Position, light.Item.Position));

            // Drop loot
            Treasure.Add(TreasureItem.ItemRarity.Rare, 4, Position, 0, MathHelper.TwoPi, Area, Section);
            // Loot is scattered over the full circle from 0 to 2π: four rare items and one ultra
            // item.
            Treasure.Add(TreasureItem.ItemRarity.Ultra, 1, Position, 0, MathHelper.TwoPi, Area, Section);

            // Clear projectiles
            projectiles.Clear();

            // Music is stopped when the boss dies.
            XNMusic.Instance.Stop(true);
        }

        /// <summary>
        /// On an enemy collision, every other active enemy whose base rectangle overlaps the boss
        /// takes 1 damage with force 10 and is pushed away from it.
        /// </summary>
        protected override void OnCollision(CollisionType type)
        {
            base.OnCollision(type);

            if (type == CollisionType.Enemy)
            {
                for (int i = 0; i < Enemy.AllEnemies.Count; i++)
                {
                    Enemy e = Enemy.AllEnemies[i];

                    if (e != this)
                    {
                        if (e.State == EnemyState.Active)
                        {
                            if (BaseRectangle().Intersects(e.BaseRectangle()))
                                e.Hit(1, XNMath.GetDirection(this.Position, e.Position), 10, new StatusEffects(false, false, false));
                        }
                    }
                }
            }
        }

        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            // Outside the Shoot ability, the animation is held on frame 0 and elapsed is zeroed so
            // base.Draw does not advance it.
            if (ability != Ability.Shoot || nextAbility)
            {
                AnimationController.FrameIndex = 0;
                elapsed = TimeSpan.Zero;
            }

            charge.Draw(batch);
            trail.Draw(batch);
            explosion.Draw(batch);
            projectileTrails.Draw(batch);
            stompParticles.Draw(batch);

            base.Draw(elapsed, batch);

            foreach (XNPool<Projectile>.Node projectile in projectiles.ActiveNodes)
                projectile.Item.Draw(batch);
        }
    }
}
