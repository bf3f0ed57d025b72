/*
 * An enemy that walks toward the player when within 200 units, wanders otherwise, and becomes a
 * timed bomb the first time it is hit. Hit switches it to the faster pulsing animation set. While
 * the zombie is active and has control, Update then adds elapsed time and calls Kill once two
 * seconds have passed; a pulsing zombie no longer moves. Kill plays the explosion and hits the
 * player within 100 units, plus every non-dead enemy, closed container and non-spot light within
 * 150 units. Initialise resets the countdown, pulse flag and particles so an instance can be set
 * up again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    /// <summary>
    /// A zombie that chases the player when he gets close, and explodes two seconds after being hit
    /// </summary>
    public class Zombie : Enemy
    {
        private float speed;
        private Vector2 direction;
        private XNParticleSystem trail;
        private XNParticleSystem explosion;
        private TimeSpan explodeTime;
        private bool pulse;
        private SoundEffect explodeSound;

        public Zombie() : base()
        {
            // Add sprites
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombiefront"), 
                new Vector2(35, 55), "f", 0.3f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombieright"), 
                new Vector2(34, 52), "l", 0.3f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombieback"),
                new Vector2(33, 52), "b", 0.3f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombieright"), 
                new Vector2(34, 52), "r", 0.3f, XNAnimationFrameDirection.RIGHT, true));
            // The left view reuses the right-facing texture, so its first animation is mirrored.
            GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

            // Each view's second animation (index 1) is the pulsing set, at 0.05 s per frame, six
            // times faster than the 0.3 s walk frames.
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombiepulsefront"),
                new Vector2(35, 55), "fp", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombiepulseright"),
                new Vector2(34, 52), "lp", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombiepulseback"),
                new Vector2(33, 52), "bp", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombiepulseright"),
                new Vector2(34, 52), "rp", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            // Mirrors the left pulsing animation for the same reason as the walking one.
            GetAnimation(SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;
            
            // Set initial view/animation
            SetView(SpriteView.Front);
            // Index 0 selects the walking set. Hit later switches to index 1.
            SetAnimation(0);

            // Set particles
            trail = new ParticleZombieTrail(Content.Load<Texture2D>("Particles/trail"), 50);
            trail.SortLevel = 6;
            explosion = new ParticleDynamite(Content.Load<Texture2D>("Particles/explosion"), 5);
            // The explosion sits one level below level 3, while the trail is at level 6.
            explosion.SortLevel = 3 - 1;

            // Set shadow size and offset
            SetShadowProperties(new Vector2(Width / 20, Width / 20), new Vector2(0, 52));

            explodeSound = Content.Load<SoundEffect>("Sounds/explosion");
        }

        /// <summary>
        /// Initialises a zombie in a section.
        /// </summary>
        /// <param name="area">The area to live in</param>
        public override void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);
            speed = 0.1f;
            Health = 9;
            Play(true);
            SetGibType(GibType.Green, 2f, 8f, true);
            explodeTime = TimeSpan.Zero;
            Scale = new Vector2(2);
            Score  = 5;
            pulse = false;
            ImmuneEffects = new StatusEffects(false, true, false);
            // Clears particles left from any earlier use so they do not reappear at the new spawn.
            trail.Clear();
            explosion.Clear();
        }

        /// <summary>
        /// Zombie chases the player if he gets close. Explodes two seconds after being hit.
        /// </summary>
        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);

            // Movement and new trail particles happen only while Active, but both particle systems
            // keep updating, so an explosion started by Kill still plays out.
            if (State == EnemyState.Active)
            {
                if (HasControl)
                {
                    // Once pulsing, the zombie stops chasing and wandering and only counts down.
                    // explodeTime is reset only in Initialise.
                    if (pulse)
                    {
                        explodeTime += elapsed;

                        // Elapsed time accumulates across updates. For example, at 60 updates per
                        // second Kill runs after about 120 of them.
                        if (explodeTime.TotalSeconds >= 2)
                        {
                            Kill(Vector2.Zero);
                        }
                    }
                    else if (Vector2.Distance(Player.PlayerOne.Position, Position) <= 200f)
                    {
                        direction = Player.GetDirection(Position);
                        // speed is per millisecond, so a 16 ms frame moves 0.1 × 16 = 1.6 units,
                        // about 100 units per second.
                        Move(direction * (speed * (float)elapsed.TotalMilliseconds));
                    }
                    else
                    {
                        Wander(elapsed);
                    }
                }

                if (pulse)
                {
                    // Trail particles appear about 50 units below the centre, jittered sideways.
                    // They are red-to-orange while the zombie is counting down.
                    trail.Add(new Vector2(Position.X + XNMath.Random.Next(-15, 15), Position.Y + 50), 
                        Color.Red, Color.OrangeRed);
                }
                else
                {
                    trail.Add(new Vector2(Position.X + XNMath.Random.Next(-15, 15), Position.Y + 50));
                }
            }

            trail.Update(elapsed);
            explosion.Update(elapsed);
        }

        override public HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
        {
            // Only the first hit starts the pulse. Later hits still deal damage through the base
            // class but do not restart the countdown.
            if (!pulse)
            {
                SetAnimation(1);
                pulse = true;
            }

            return base.Hit(damage, direction, force, effects);
        }

        public override void Kill(Vector2 direction)
        {
            // The base Kill runs first, then the blast effects and damage follow.
            base.Kill(direction);
            explosion.Add(Position);
            XNSound.Play(explodeSound, 1f, 0f, Position, Area.Camera.Position);

            // Zombie deals damage to all nearby
            var circle = new Circle(Position, 150);

            // Collides with player
            if (XNMath.CirclesIntersect(Player.PlayerOne.BoundingCircle(), new Circle(Position, 100)))
            {
                // The player takes 10 damage, knocked away from the blast centre.
                Player.PlayerOne.Hit(10, XNMath.GetDirection(Position, Player.PlayerOne.Position), true);
            }

            for (int j = 0; j < Enemy.AllEnemies.Count; j++)
            {
                Enemy enemy = Enemy.AllEnemies[j];
                // Every enemy not Dead is hit, not only Active ones, for 10 damage with force 15.
                if (enemy.State != Enemy.EnemyState.Dead && XNMath.CirclesIntersect(enemy.BoundingCircle(), circle))
                {
                    enemy.Hit(10, XNMath.GetDirection(Position, enemy.Position), 15, new StatusEffects());
                }
            }

            foreach (XNPool<Container>.Node node in Area.Containers.ActiveNodes)
            {
                Container container = node.Item;
                if (container.State == Container.ContainerState.Closed && XNMath.CirclesIntersect(container.BoundingCircle(), circle))
                {
                    container.Hit(10, XNMath.GetDirection(Position, container.Position), false);
                }
            }

            // Spot lights and already destroyed lights are ignored. The others are hit when their
            // bounding circle overlaps the blast.
            foreach (XNPool<Light>.Node node in Area.Lights.ActiveNodes)
            {
                Light light = node.Item;
                if (light.Type != LightType.Spot && !light.Destroyed && XNMath.CirclesIntersect(
                    light.BoundingCircle(), circle))
                    light.Hit(XNMath.GetDirection(light.BoundingCircle().Center, circle.Center));
            }
        }

        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            // Particles are drawn before the zombie sprite.
            trail.Draw(batch);
            explosion.Draw(batch);
            base.Draw(elapsed, batch);
        }
    }
}
