/*
 * A two-phase boss enemy, driven by Update once it has spawned. After a half-second intro pause it
 * shows the boss screen. While Health is above 30 it walks at the player and stomps on set
 * animation frames. At 30 or below it alternates between chasing, firing pooled projectile
 * clusters, fleeing after each hit and teleporting to a far free section. Hit shrinks the sprite
 * as health drops and flags the flee that phase two acts on. Kill breaks nearby lights, drops
 * treasure, clears the projectiles and stops the music.
 */
using System;
using XN;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Dungeon
{
    public class Boss1 : Enemy
    {
        /// <summary>
        /// True during the intro; while set, the boss does nothing but count pauseTime up to 0.5 s.
        /// </summary>
        bool pause;
        TimeSpan pauseTime;
        /// <summary>
        /// Movement speed in units per millisecond; Update multiplies it by elapsed.Milliseconds.
        /// </summary>
        float speed;
        Vector2 direction;
        /// <summary>
        /// Holds at most three projectile clusters, so no more than three shots can be in flight at
        /// once.
        /// </summary>
        XNPool<MageProjectileCluster> projectiles;
        /// <summary>
        /// Time since the last shot; it is reset only when a shot is fired.
        /// </summary>
        TimeSpan shotDelay;
        /// <summary>
        /// True for 0.3 s after a shot; it freezes the facing in SetView and suspends movement in
        /// phase two.
        /// </summary>
        bool attack;
        /// <summary>
        /// Set by every Hit in either phase, but it is acted on only in phase two, so hits taken
        /// earlier make the boss flee as soon as phase two begins.
        /// </summary>
        bool flee;
        /// <summary>
        /// Allows one stomp per visit to frames 2 and 5; it is re-armed by the first update that
        /// lands on any other frame.
        /// </summary>
        bool canStomp;
        TimeSpan attackTime;
        TimeSpan fleeTime;
        TimeSpan teleportTime;
        XNParticleSystem explosionParticles;
        XNParticleSystem stompParticles;
        /// <summary>
        /// Makes phase two switch to animation set 1 once, on its first update.
        /// </summary>
        bool changeAnimation;
        SoundEffect stompSound;

        public Boss1()
        {
            Type = EnemyType.Boss;
            // Animation set 0 uses a 0.2 s frame time, set 1 the same textures at 0.1 s, and set 2
            // the attack sheets; SetAnimation picks a set by this index.
            AddAnimation(XN4DirectionSprite.SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss1front"), new Vector2(39f, 50f), "fs", 0.2f));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss1right"), new Vector2(35f, 51f), "ls", 0.2f));
            AddAnimation(XN4DirectionSprite.SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss1back"), new Vector2(45f, 47f), "bs", 0.2f));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss1right"), new Vector2(35f, 51f), "rs", 0.2f));
            // The left view reuses the right-facing texture mirrored, and each set needs its own
            // flip.
            GetAnimation(XN4DirectionSprite.SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

            AddAnimation(XN4DirectionSprite.SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss1front"), new Vector2(39f, 50f), "f", 0.1f));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss1right"), new Vector2(35f, 51f), "l", 0.1f));
            AddAnimation(XN4DirectionSprite.SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss1back"), new Vector2(45f, 47f), "b", 0.1f));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss1right"), new Vector2(35f, 51f), "r", 0.1f));
            GetAnimation(XN4DirectionSprite.SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

            // The final false argument makes the attack animations play once rather than loop.
            AddAnimation(XN4DirectionSprite.SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss1frontattack"), new Vector2(39f, 48f), "fa", 0.1f, false));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss1rightattack"), new Vector2(35f, 49f), "la", 0.1f, false));
            AddAnimation(XN4DirectionSprite.SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss1backattack"), new Vector2(45f, 45f), "ba", 0.1f, false));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss1rightattack"), new Vector2(35f, 49f), "ra", 0.1f, false));
            GetAnimation(XN4DirectionSprite.SpriteView.Left, 2).SpriteEffect = SpriteEffects.FlipHorizontally;

            projectiles = new XNPool<MageProjectileCluster>(3);

            explosionParticles = new ParticleDynamite(Content.Load<Texture2D>("Particles/explosion"), 5);
            explosionParticles.SortLevel = 2;

            stompParticles = new ParticleShockwave(Content.Load<Texture2D>("Particles/explosion"), 5);
            stompParticles.SortLevel = 6;

            stompSound = Content.Load<SoundEffect>("Sounds/slam");
        }

        public override void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);

            speed = 0.1f;
            Health = 50;
            Play(true);
            ImmuneEffects = new StatusEffects(true, true, true);
            // A scale of 3 matches the Hit formula 1 + 0.04 * Health at full health: 1 + 0.04 * 50
            // = 3.
            Scale = new Vector2(3f);
            attack = false;
            attackTime = TimeSpan.Zero;
            flee = false;
            fleeTime = TimeSpan.Zero;
            teleportTime = TimeSpan.Zero;
            changeAnimation = true;
            SetView(XN4DirectionSprite.SpriteView.Left);

            pause = true;
            pauseTime = TimeSpan.Zero;
            // The boss spawns at the centre of its section; Teleport later moves it elsewhere.
            Position = section.Position;

            // The shadow size is derived from Width, so Hit recomputes it whenever Scale changes.
            SetShadowProperties(new Vector2(Width / 20f), new Vector2(0f, Height / 2));
        }

        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);

            // Movement and attacks run only while the enemy is Active, but the projectiles and
            // particles below keep updating in any state.
            if (State == EnemyState.Active)
            {
                if (pause)
                {
                    pauseTime += elapsed;
                    if (pauseTime.TotalSeconds >= 0.5)
                    {
                        GameplayScreen.Instance.ShowBossScreen(0);
                        pause = false;
                    }
                }
                else
                {
                    // Phase one lasts while Health is above 30.
                    if (Health > 30)
                    {
                        // Frames 2 and 5 are the footfalls; on every other frame the boss walks
                        // instead.
                        if (AnimationController.FrameIndex == 2 || AnimationController.FrameIndex == 5)
                        {
                            if (canStomp)
                            {
                                // The stomp is centred at the bottom edge of the sprite, so the
                                // 200-unit reach is measured from its feet.
                                Vector2 stompLocation = new Vector2(Position.X, Position.Y + Height / 2);
                                if (Vector2.Distance(stompLocation, Player.PlayerOne.Position) <= 200f)
                                {
                                    // The player gets a status effect pushed in the direction from
                                    // the boss to the player.
                                    Player.PlayerOne.SetStatusEffects(new StatusEffects(false, false, true), XNMath.GetDirection(Position, Player.PlayerOne.Position));
                                }
                                stompParticles.Add(stompLocation);
                                canStomp = false;
                                // The frame origin drops to 20 on impact and returns to 24.5 while
                                // walking, which makes the sprite jolt on each footfall.
                                CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, 20f);
                                GameplayScreen.Instance.Shake(Player.PlayerOne.PlayerIndex, 10f, TimeSpan.FromMilliseconds(100));
                                stompSound.Play();
                            }
                        }
                        else
                        {
                            // At speed 0.1 with a 16 ms frame, the boss moves 1.6 units toward the
                            // player.
                            Move(Player.GetDirection(Position) * (speed * elapsed.Milliseconds));
                            if (canStomp == false)
                            {
                                CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, 24.5f);
                                canStomp = true;
                            }
                        }
                    }
                    else
                    {
                        // Phase two. While an attack is in progress the boss stands still until
                        // 0.3 s have passed, then returns to the walking set.
                        if (attack)
                        {
                            attackTime += elapsed;
                            if (attackTime.TotalSeconds > 0.3f)
                            {
                                SetAnimation(1);
                                attack = false;
                                attackTime = TimeSpan.Zero;
                            }
                        }
                        else
                        {
                            if (changeAnimation)
                            {
                                SetAnimation(1);
                                changeAnimation = false;
                            }
                            if (flee)
                            {
                                // Fleeing runs straight away from the player at double speed for
                                // 0.5 s, then teleports and goes back to chasing.
                                direction = -Player.GetDirection(Position);
                                Move(direction * (speed * 2f * elapsed.Milliseconds));
                                fleeTime += elapsed;
                                if (fleeTime.TotalSeconds >= 0.5)
                                {
                                    Teleport();
                                    fleeTime = TimeSpan.Zero;
                                    flee = false;
                                }
                            }
                            else
                            {
                                direction = Player.GetDirection(Position);
                                Move(direction * (speed * elapsed.Milliseconds));
                                shotDelay += elapsed;
                                // A shot needs both 3 s since the last shot and a free pool slot;
                                // if the pool is full, shotDelay keeps growing and the boss fires
                                // as soon as a slot frees up.
                                if (shotDelay.TotalSeconds >= 3 && projectiles.AvailableCount > 0)
                                {
                                    // The cluster is launched along the current chase direction,
                                    // and the non-looping attack animation starts with it.
                                    projectiles.Get().Item.Initialise(Area, Section, Position, direction, 0.2f);
                                    shotDelay = TimeSpan.Zero;
                                    attack = true;
                                    SetAnimation(2);
                                }
                                // The boss teleports every 4 s during the chase, on top of the
                                // teleport that ends each flee.
                                teleportTime += elapsed;
                                if (teleportTime.TotalSeconds >= 4)
                                {
                                    Teleport();
                                    teleportTime = TimeSpan.Zero;
                                }
                            }
                        }
                    }
                }
            }

            // Finished clusters are only flagged inside the loop and returned afterwards, so
            // ActiveNodes is not changed while it is being iterated.
            foreach (XNPool<MageProjectileCluster>.Node c in projectiles.ActiveNodes)
            {
                c.Item.Update(elapsed);
                if (c.Item.Finished)
                {
                    projectiles.FlagForReturn(c);
                }
            }
            projectiles.ReturnAllFlagged();

            explosionParticles.Update(elapsed);
            stompParticles.Update(elapsed);
        }

        /// <summary>
        /// While an attack is in progress the facing stays fixed, so the attack animation does not
        /// turn mid-shot.
        /// </summary>
        protected override void SetView(float angle)
        {
            if (!attack)
                base.SetView(angle);
        }

        private void Teleport()
        {
            // If Area has no far free section, the boss stays where it is and no flash is shown.
            Section s = Area.GetFreeSectionFar();
            if (s != null)
            {
                Area.AddFlash(Position, new Vector2(Scale.X), Color.White);
                Section = s;
                // The random offset keeps the boss within a third of the section size from its
                // centre; for a section 300 wide, X falls in -100..99 because Random.Next excludes
                // its upper bound.
                Vector2 offset = new Vector2(XNMath.Random.Next(-s.Width / 3, s.Width / 3), XNMath.Random.Next(-s.Height / 3, s.Height / 3));
                Position = s.Position + offset;
                // A flash appears at both the old and the new position.
                Area.AddFlash(Position, new Vector2(Scale.X), Color.White);
            }
        }

        public override HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
        {
            HitResult result = base.Hit(damage, direction, force, effects);
            // Scale follows the health left after base.Hit: at 30 health it is 1 + 0.04 * 30 =
            // 2.2, and at 0 it is 1.
            Scale = new Vector2(1.0f + 0.04f * Health);
            SetShadowProperties(new Vector2(Width / 20f), new Vector2(0, Height / 2f));
            // Every hit, including hits that deal no damage, starts a flee.
            flee = true;
            return result;
        }

        public override void Kill(Vector2 direction)
        {
            base.Kill(direction);
            explosionParticles.Add(Position);
            // Only non-spot, undestroyed lights whose bounding circle overlaps a 500-unit circle
            // around the boss are hit, each pushed away from the boss.
            Circle circle = new Circle(Position, 500f);
            foreach (XNPool<Light>.Node node in Area.Lights.ActiveNodes)
            {
                Light light = node.Item;
                if (light.Type != LightType.Spot)
                {
                    if (!light.Destroyed)
                    {
                        if (XNMath.CirclesIntersect(light.BoundingCircle(), circle))
                        {
                           light.Hit(XNMath.GetDirection(Position, light.Position));
                        }
                    }
                }
            }
            // The treasure is spread over a full turn, 0 to 2π: four rare items and one ultra
            // item.
            Treasure.Add(TreasureItem.ItemRarity.Rare, 4, Position, 0f, MathHelper.TwoPi, Area, Section);
            Treasure.Add(TreasureItem.ItemRarity.Ultra, 1, Position, 0f, MathHelper.TwoPi, Area, Section);
            // In-flight projectiles are discarded so they stop updating and drawing after death.
            projectiles.Clear();
            XNMusic.Instance.Stop(true);
        }

        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            base.Draw(elapsed, batch);

            foreach (XNPool<MageProjectileCluster>.Node c in projectiles.ActiveNodes)
            {
                c.Item.Draw(batch);
            }

            explosionParticles.Draw(batch);
            stompParticles.Draw(batch);
        }
    }
}
