/*
 * A boss enemy that waits half a second, shows the boss screen, then loops through a five-second
 * roaming phase followed by one of four attacks. Update runs this as a small state machine over
 * the pause flag, nextAbility and ability. Each attack owns its own timer, which sets nextAbility
 * again when it runs out. Gotos jump to the shared trail and end sections, so pooled projectiles
 * and particle systems keep updating in every state. Hit softens knockback from weak blows, Kill
 * drops loot and knocks out nearby lights, and Draw holds the sprite on its first frame except
 * while fire is being laid.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using EasyStorage;

using XN;

namespace Dungeon
{
    public class Boss3 : Enemy
    {
        #region Fields and Properties

        /// <summary>
        /// Intro pause: true from Initialise until pauseTime reaches half a second, during which
        /// the boss neither moves nor attacks.
        /// </summary>
        private bool pause;
        private TimeSpan pauseTime;

        /// <summary>
        /// Current attack. While nextAbility is true the boss is roaming instead, and abilityTime
        /// counts toward the five seconds after which ability advances to the next enum member.
        /// </summary>
        private Ability ability;
        private TimeSpan abilityTime;
        private bool nextAbility;

        private float speed;
        /// <summary>
        /// Unit heading shared by every phase. The roaming phase rotates it a little each update
        /// rather than recomputing it.
        /// </summary>
        private Vector2 direction;

        XNParticleSystem trail;

        XNParticleSystem charge;

        XNParticleSystem explosion;

        /// <summary>
        /// Each attack has its own duration timer (shootTime, chargeTime, fireTime, stompTime),
        /// reset to zero when that attack ends.
        /// </summary>
        TimeSpan shootTime;

        TimeSpan chargeTime;

        TimeSpan fireTime; 
        TimeSpan addFiresTime;

        TimeSpan stompTime;

        TimeSpan changeDirectionTime;
        /// <summary>
        /// chargingTime times both the wind-up and the dash of the charge attack, and charging
        /// tells which of the two is in progress.
        /// </summary>
        TimeSpan chargingTime;
        bool charging;

        /// <summary>
        /// Radians added to the heading on each roaming update; its sign flips every second.
        /// </summary>
        float evadeAmount;

        Texture2D projectileTexture;
        Texture2D impactTexture;
        /// <summary>
        /// Fixed pool of nine projectiles, so at most three three-shot volleys can be in flight at
        /// once.
        /// </summary>
        XNPool<Projectile> projectiles;

        TimeSpan shotDelay;

        XNParticleSystem projectileTrails;

        /// <summary>
        /// Time since the last stomp; a stomp happens each time it reaches one second.
        /// </summary>
        TimeSpan stompDelay;
        XNParticleSystem stompParticles;

        SoundEffect stompSound;

        #endregion

        public Boss3()
        {
            Type = EnemyType.Boss;

            // Front and Back share one sheet and Left and Right share another; Left reuses the
            // same frames flipped horizontally.
            AddAnimation(SpriteView.Front, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/boss3side"), new Vector2(43, 48), "f", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Left, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/boss3front"), new Vector2(46, 40), "l", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Back, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/boss3side"), new Vector2(43, 48), "b", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Right, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/boss3front"), new Vector2(46, 40), "r", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;
            SetView(SpriteView.Front);
            SetAnimation(0);

            trail = new ParticleTrail(Enemy.Content.Load<Texture2D>("Particles/trail"), 50);
            trail.SortLevel = 6;

            charge = new ParticleBoost(Enemy.Content.Load<Texture2D>("Particles/brokentrail2"), 50);
            charge.SortLevel = 6;

            explosion = new ParticleDynamite(Enemy.Content.Load<Texture2D>("Particles/explosion"), 5);
            explosion.SortLevel = 2;

            projectileTrails = new ParticleBoss1ProjectileTrail(Enemy.Content.Load<Texture2D>("Particles/trail2"), 100);
            projectileTrails.SortLevel = 6;

            stompParticles = new ParticleShockwave(Enemy.Content.Load<Texture2D>("Particles/explosion"), 5);
            stompParticles.SortLevel = 6;

            // Every pooled projectile gets sort level 2 once here, since pooled items are reused
            // rather than recreated.
            projectiles = new XNPool<Projectile>(9);
            foreach (XNPool<Projectile>.Node node in projectiles.AllNodes) node.Item.SortLevel = 2;
            projectileTexture = Enemy.Content.Load<Texture2D>("Enemies/Textures/magecluster");
            impactTexture = Enemy.Content.Load<Texture2D>("Enemies/Textures/projectileimpact");

            SortLevel = 5;
            DepthSort = true;
            // Shadow size scales with the sprite width and is offset by (0, 32).
            SetShadowProperties(new Vector2(Width / 20f), new Vector2(0, 32));

            stompSound = Content.Load<SoundEffect>("Sounds/slam");
            hasDustTrail = false;
        }

        public override void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);

            // Roaming moves at three times this, shooting at one, fire at two, stomp at 1.5 and
            // the charge dash at eight times, each also multiplied by the frame's milliseconds.
            speed = 0.1f;
            Health = 200;

            SetView(SpriteView.Front);
            SetAnimation(0);
            Play(true);

            SetGibType(GibType.Purple, 2f, 8f, false);
            ImmuneEffects = new StatusEffects(true, true, true);

            Scale = new Vector2(2f);
            
            chargeTime = TimeSpan.Zero;
            fireTime = TimeSpan.Zero;
            addFiresTime = TimeSpan.Zero;

            // Starting on Fire with nextAbility set means the first five-second roam advances Fire
            // to Stomp, so the first attack is always the stomp.
            ability = Ability.Fire;
            nextAbility = true;

            evadeAmount = 0.03f;

            // Start in the intro pause; the boss is placed at the section's position.
            pause = true;
            pauseTime = TimeSpan.Zero;
         
            Position = section.Position;
        }

        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);

            // While the boss is not active it skips all behaviour but still falls through to end,
            // so projectiles already fired and particles play out.
            if (State != EnemyState.Active) goto end;

            if (pause)
            {
                pauseTime += elapsed;

                if (pauseTime.TotalSeconds >= 0.5)
                {
                    // Shown once, because pause is cleared right after.
                    GameplayScreen.Instance.ShowBossScreen(2);
                    pause = false;
                }

                goto end;
            }

            if (nextAbility)
            {
                abilityTime += elapsed;

                if (abilityTime.TotalSeconds >= 5)
                {
                    // Cycles Shoot, Charge, Fire, Stomp, and wraps back to Shoot after Stomp.
                    ability = ability == Ability.Stomp ? Ability.Shoot : ability + 1;
                    nextAbility = false;
                    abilityTime = TimeSpan.Zero;
                }

              //evade
                direction = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(direction) + evadeAmount);
                // Roaming: the heading turns by evadeAmount (0.03 radians) each update and the
                // boss moves at three times speed, so a 16 ms frame moves it 0.1 × 3 × 16 = 4.8
                // units. Every second the heading is re-aimed straight at player one and the turn
                // reverses, giving a weaving approach.
                Move(direction * speed * 3f * elapsed.Milliseconds);

                changeDirectionTime += elapsed;

                if (changeDirectionTime.TotalSeconds >= 1)
                {
                    direction = XNMath.GetDirection(Position, Player.PlayerOne.Position);
                    changeDirectionTime = TimeSpan.Zero;
                    evadeAmount = -evadeAmount;
                }

                // Roaming skips the attack switch but still emits the boss trail.
                goto trail;
            }

            switch (ability)
            {
                case Ability.Shoot:
                    {
                        shotDelay += elapsed;

                        // A volley needs three free pool slots and 0.3 s since the last one. Shots
                        // go 45° to one side of the player, straight at them, and 45° to the other
                        // side (angle − π/4 + i·π/4 for i = 0, 1, 2).
                        if (shotDelay.TotalSeconds >= 0.3f && projectiles.AvailableCount > 2)
                        {
                            float angle = XNMath.AngleFromDirection(XNMath.GetDirection(Position, Player.PlayerOne.Position));

                            for (int i = 0; i < 3; i++) projectiles.Get().Item.Initialise(Area, Section, projectileTexture, impactTexture, 1, Position, XNMath.DirectionFromAngle(angle - MathHelper.PiOver4 + i * MathHelper.PiOver4), 0.2f, 10f);
                            shotDelay = TimeSpan.Zero;
                        }

                        // Keeps walking toward the player at base speed while shooting.
                        direction = Player.GetDirection(Position);
              
                        Move(direction * (speed * elapsed.Milliseconds));

                        shootTime += elapsed;

                        // After ten seconds of shooting the boss goes back to roaming.
                        if (shootTime.TotalSeconds >= 10)
                        {
                            shootTime = TimeSpan.Zero;
                            nextAbility = true;
                        }

                        break;
                    }

                case Ability.Charge:
                    {
                        // Charge: stand still for a 1.5 s wind-up, lock the direction toward the
                        // player, dash at eight times speed for 0.5 s, then wind up again.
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
                            Move(direction * (speed * 8f * elapsed.Milliseconds));

                            chargingTime += elapsed;

                            if (chargingTime.TotalSeconds >= 0.5)
                            {
                                chargingTime = TimeSpan.Zero;
                                charging = false;
                            }
                        }

                        chargeTime += elapsed;

                        // The six-second limit is checked only between dashes, so a dash in
                        // progress always finishes and the phase can run slightly past six
                        // seconds.
                        if (chargeTime.TotalSeconds >= 6 && !charging)
                        {
                            chargeTime = TimeSpan.Zero;
                            nextAbility = true;
                        }

                        // Charge particles are emitted on every update of this phase, including
                        // the wind-up.
                        charge.Add(Position, Color.White, Color.Red);

                        break;
                    }

                case Ability.Fire:
                    {
                        direction = Player.GetDirection(Position);                        
                        Move(direction * (speed * 2f * elapsed.Milliseconds));

                        addFiresTime += elapsed;

                        // Every 0.1 s, Fires.Add is called at the boss position over the full 0 to
                        // 2π range, with a random first argument from 1 to 3.
                        if (addFiresTime.TotalSeconds >= 0.1f)
                        {
                            Fires.Add(XNMath.Random.Next(3) + 1, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(4), Position, 0, MathHelper.TwoPi, 1.0f, 20, Area, Section);
                            addFiresTime = TimeSpan.Zero;
                        }

                        fireTime += elapsed;

                        if (fireTime.TotalSeconds >= 10)
                        {
                            fireTime = TimeSpan.Zero;
                            nextAbility = true;
                        }

                        break;
                    }

                case Ability.Stomp:
                    {
                        stompDelay += elapsed;

                        if (stompDelay.TotalSeconds >= 1)
                        {
                            // The push only reaches a player within 200 units and points away from
                            // the boss. The shockwave, screen shake and sound play on every stomp
                            // regardless of distance.
                            if (Vector2.Distance(Position, Player.PlayerOne.Position) <= 200f)
                            {
                                Player.PlayerOne.SetStatusEffects(new StatusEffects(false, false, true), XNMath.GetDirection(Position, Player.PlayerOne.Position));
                            }

                            stompParticles.Add(Position);

                            stompDelay = TimeSpan.Zero;
                            GameplayScreen.Instance.Shake(Player.PlayerOne.PlayerIndex, 10f, TimeSpan.FromMilliseconds(100));

                            stompSound.Play();
                        }

                        direction = Player.GetDirection(Position);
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

        // Shared tail of roaming and every attack; the paused and inactive paths jump past it to
        // end.
        trail:

            trail.Add(Position, Color.Red, Color.White);

        end:

            foreach (XNPool<Projectile>.Node node in projectiles.ActiveNodes)
            {
                node.Item.Update(elapsed);

                // Finished projectiles go back to the pool. Otherwise, a projectile touching an
                // active player who is not in a chest deals 5 damage along its own direction and
                // is also returned. Returns are only flagged here and carried out by
                // ReturnAllFlagged after the loop, not while the active nodes are being
                // enumerated.
                if (node.Item.State == Projectile.ProjectileState.Finished) projectiles.FlagForReturn(node);
                else if (Player.PlayerOne.State == Player.PlayerState.Active && !Player.PlayerOne.InChest && XNMath.CirclesIntersect(node.Item.BoundingCircle(), Player.PlayerOne.CollisionCircle))
                {
                    Player.PlayerOne.Hit(5, node.Item.Direction, true);
                    projectiles.FlagForReturn(node);
                }

                // Trail particles are emitted backwards, at the projectile's rotation minus π,
                // with up to 0.1 radian of jitter.
                projectileTrails.Add(node.Item.Position, Color.Red, Color.White, node.Item.Rotation-MathHelper.Pi+XNMath.RandomBetween(-0.1f, 0.1f), node.Item.Rotation-MathHelper.Pi+XNMath.RandomBetween(-0.1f, 0.1f));
            }

            projectiles.ReturnAllFlagged();

            // Particle systems update on every path, so effects finish even during the pause or
            // after death.
            trail.Update(elapsed);
            charge.Update(elapsed);
            explosion.Update(elapsed);
            projectileTrails.Update(elapsed);
            stompParticles.Update(elapsed);
        }

        public override HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
        {
            // Hits of more than 2 damage keep full knockback; weaker ones get a tenth, so damage 2
            // with force 10 pushes with force 1.
            if (damage > 2) return base.Hit(damage, direction, force, effects);
            else return base.Hit(damage, direction, force * 0.1f, effects);
        }

        public override void Kill(Vector2 direction)
        {
            base.Kill(direction);

            explosion.Add(Position);

            // Each non-spot light that is not already destroyed and whose bounding circle overlaps
            // a 500-unit circle around the boss is hit, pushed away from the boss.
            Circle circle = new Circle(Position, 500f);

            foreach (XNPool<Light>.Node node in Area.Lights.ActiveNodes)
            {
                Light light = node.Item;
                if (light.Type == LightType.Spot || light.Destroyed) continue;
                if (XNMath.CirclesIntersect(light.BoundingCircle(), circle)) light.Hit(XNMath.GetDirection(Position, light.Position));
            }

            // Drops four rare items and one ultra item spread over the full circle.
            Treasure.Add(TreasureItem.ItemRarity.Rare, 4, Position, 0, MathHelper.TwoPi, Area, Section);
            Treasure.Add(TreasureItem.ItemRarity.Ultra, 1, Position, 0, MathHelper.TwoPi, Area, Section);

            // Empties the projectile pool so no boss shots remain after death, then stops the
            // music.
            projectiles.Clear();

            XNMusic.Instance.Stop(true);
        }

        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            // Outside the Fire attack, including while roaming, the animation is held on frame 0
            // by zeroing the elapsed time passed to the base draw.
            if (ability != Ability.Fire || nextAbility)
            {
                AnimationController.FrameIndex = 0;
                elapsed = TimeSpan.Zero;
            }

            // Particle systems are submitted before the boss, and projectiles after it.
            charge.Draw(batch);
            trail.Draw(batch);
            explosion.Draw(batch);
            projectileTrails.Draw(batch);
            stompParticles.Draw(batch);

            base.Draw(elapsed, batch);

            foreach (XNPool<Projectile>.Node node in projectiles.ActiveNodes) node.Item.Draw(batch);
        }

        /// <summary>
        /// Declaration order defines the attack cycle used in Update.
        /// </summary>
        enum Ability { Shoot, Charge, Fire, Stomp }
    }
}
