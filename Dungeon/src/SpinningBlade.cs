/*
 * A hazard that drifts through an area's sections and damages the player, active enemies and
 * closed containers it overlaps. The static Initialise must run before any blade is constructed,
 * because the constructor gives the shared textures to its two particle systems. The instance
 * Initialise then places the blade in a section. Each Update either turns the heading a little at
 * random or, after Hit has knocked the blade away, keeps the heading at double speed for three
 * seconds. It then moves the blade through Area.Move, passing section, position and direction by
 * reference so the area can change them, and then checks collisions.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XN;
using Microsoft.Xna.Framework;

namespace Dungeon
{
    /// <summary>
    /// A spinning blade that wanders about, hurting the player, enemies and containers it touches
    /// </summary>
    public class SpinningBlade : XNSprite
    {
        /// <summary>
        /// Shared by every blade and null until the static Initialise has loaded them.
        /// </summary>
        private static Texture2D texture;
        private static Texture2D particleTexture;
        private static Texture2D impactTexture;
        private Area area;
        public Section Section;
        private XNParticleSystem trailParticles;
        private XNParticleSystem impactParticles;
        private Vector2 direction;
        /// <summary>
        /// A private copy that can be passed by ref to area.Move. It is copied back into Position
        /// after each move.
        /// </summary>
        private Vector2 position;
        private float velocity;
        /// <summary>
        /// While hit is true the blade is in its knocked-away state, and hitTime measures how long
        /// that state has lasted.
        /// </summary>
        private bool hit;
        private TimeSpan hitTime;
        private static SoundEffectInstance hitSoundI;

        public SpinningBlade() : base ()
        {
            trailParticles = new ParticleBladeTrail(particleTexture, 50);
            // The trail gets one level above the blade's own level 3, and the impact particles one
            // level below it.
            trailParticles.SortLevel = 3 + 1;
            impactParticles = new ParticleBlood(impactTexture, 50);
            impactParticles.SortLevel = 3 - 1;
            SortLevel = 3;
        }

        /// <summary>
        /// Loads the textures
        /// </summary>
        public static void Initialise(ContentManager content)
        {
            texture = content.Load<Texture2D>("Area/blade");
            particleTexture = content.Load<Texture2D>("Particles/trail");
            impactTexture = content.Load<Texture2D>("Particles/explosion");
        }

        /// <summary>
        /// Initialises the blade at a position in the specified section
        /// </summary>
        public void Initialise(Area area, Section section)
        {
            this.area = area;
            this.Section = section;
            // Gives the base sprite the shared texture, so the static Initialise must already have
            // run.
            Initialise(texture);
            position = section.Position;
            Position = section.Position;
            // The starting heading is random over the full circle.
            direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(0, MathHelper.TwoPi));
            velocity = 2.0f;
            hit = false;
            hitTime = TimeSpan.Zero;
        }

        /// <summary>
        /// Updates the blade
        /// </summary>
        public void Update(TimeSpan elapsed)
        {
            if (hit)
            {
                hitTime += elapsed;
                // After more than three seconds of knocked-away flight, the blade returns to
                // wandering at speed 2.
                if (hitTime.TotalSeconds > 3)
                {
                    hit = false;
                    hitTime = TimeSpan.Zero;
                    velocity = 2.0f;
                }

                // Spins twice as fast as when wandering (10 against 5 per second) and leaves a
                // yellow-to-orange trail.
                Rotation += 10 * (float)elapsed.TotalSeconds;
                trailParticles.Add(Position, Color.Yellow, Color.OrangeRed);
            }
            else
            {
                // Random walk: each call turns the heading by up to ±0.2 radians. The turn is not
                // scaled by elapsed, so the turn rate follows the update rate.
                direction = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(direction) + XNMath.RandomBetween(-.2f, .2f));
                Rotation += 5 * (float)elapsed.TotalSeconds;
                trailParticles.Add(Position);
            }

            // velocity is passed unscaled, so it is a distance per Update call rather than per
            // second.
            area.Move(ref Section, ref position, ref direction, velocity);
            Position = position;
            trailParticles.Update(elapsed);
            impactParticles.Update(elapsed);

            // Blade can hit the player, enemies and containers
            HandleCollisions();
        }

        /// <summary>
        /// Runs on every Update, so an overlap that lasts several frames calls the target's Hit on
        /// each of those frames.
        /// </summary>
        private void HandleCollisions()
        {
            // Collides with player
            if (!Player.PlayerOne.InChest && XNMath.CirclesIntersect(Player.PlayerOne.CollisionCircle, BoundingCircle()))
            {
                // The player is skipped while InChest. Knockback points from the blade to the
                // player.
                Player.PlayerOne.Hit(1, XNMath.GetDirection(Position, Player.PlayerOne.Position), true);
            }

            // Can hit any active enemy
            for (int j = 0; j < Enemy.AllEnemies.Count; j++)
            {
                Enemy enemy = Enemy.AllEnemies[j];
                if (enemy.State == Enemy.EnemyState.Active && 
                    XNMath.CirclesIntersect(enemy.BoundingCircle(), BoundingCircle()))
                {
                    // Only enemies in the Active state are hit, for 1 damage with force 10 and no
                    // status effects.
                    enemy.Hit(1, 
                        XNMath.GetDirection(Position, enemy.Position), 
                        10, 
                        new StatusEffects());

                }
            }

            // Can hit any destructible container
            foreach (XNPool<Container>.Node node in area.Containers.ActiveNodes)
            {
                Container container = node.Item;
                if (container.State == Container.ContainerState.Closed && 
                    XNMath.CirclesIntersect(container.BoundingCircle(), BoundingCircle()))
                {
                    // Containers receive the blade's travel direction, not a direction from the
                    // blade to the container.
                    container.Hit(1, direction, false);
                }
            }
        }

        /// <summary>
        /// Called by the player when the sword collides with this projectile
        /// </summary>
        public void Hit(Vector2 direction)
        {
            // The sword's direction becomes the new heading at speed 4. Resetting hitTime means a
            // repeated hit restarts the three-second window.
            this.direction = direction;
            velocity = 4.0f;
            hit = true;
            hitTime = TimeSpan.Zero;

            float minAngle, maxAngle;

            // The spray is a 60° cone facing opposite the push. For example, a push along +X
            // sprays around the −X angle ±π/6. A zero direction has no angle, so the spray covers
            // the full circle.
            if (direction != Vector2.Zero)
            {
                var directionAngle = XNMath.AngleFromDirection(-direction);
                minAngle = directionAngle - (float)Math.PI / 6;
                maxAngle = directionAngle + (float)Math.PI / 6;
            }
            else
            {
                minAngle = 0f;
                maxAngle = MathHelper.TwoPi;
            }
            impactParticles.Add(Position, Color.White, Color.White, minAngle, maxAngle);
            // The returned instance is stored in a static field shared by all blades and passed
            // back on the next hit.
            hitSoundI = XNSound.PlayIfFinished(hitSoundI, "swordclash", 1f, 0f, Position, area.Camera.Position);
        }

        public override void Draw(SpriteBatch batch)
        {
            trailParticles.Draw(batch);
            impactParticles.Draw(batch);
            base.Draw(batch);
        }
    }
}
