/*
 * An enemy that begins as a still pot, wakes on its first hit or wall collision, and breaks open
 * on its second hit to show an imp that then takes normal damage. The hits counter drives the
 * whole life cycle: Hit and OnCollision raise it and choose the animation, Update wanders only
 * once it is non-zero, and the smashed flag controls updating and drawing of the flying shards. On
 * the smash, Hit throws the three PotPart shards around the hit direction, may drop treasure and
 * switches to the faster imp sprite. Initialise must run before Update or Hit, because it resets
 * the counter, speed and immunities and the base call receives the Area and Section.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using XN;

namespace Dungeon
{
    /// <summary>
    /// Each instance picks one of two pot texture sets by coin flip, while the imp animations are
    /// shared by both variants.
    /// </summary>
    public class ImpPot : Enemy
    {
        #region Member Variables

        /// <summary>
        /// Heading used while wandering. It is nudged every frame and replaced at random every two
        /// seconds. Inside Hit, the parameter of the same name hides this field.
        /// </summary>
        private Vector2 direction;

        // Our speed
        private float speed;

        // Our time since last direction change
        private TimeSpan changeDirectionTime;

        // Our hit count
        private int hits;

        // Whether we've been smashed yet or not
        private bool smashed;
        /// <summary>
        /// Three shards, one texture each, loaded in the constructor. They are only updated and
        /// drawn once smashed is true.
        /// </summary>
        private PotPart[] parts;

        // Our smash and hit sounds
        private SoundEffect smashSound, hitSound;
        #endregion
        #region Initialisation
        /*
         * Name       : Constructor
         * Description: Initialises the ImpPot to default settings.
         * Preconditions: None
         * Postconditions: The ImpPot has been initialised.
         */
        public ImpPot()
            : base()
        {
            // Intialise our animations
            if (XNMath.Random.Next(2) == 1)
            {
                // Create animations for each view
                AddAnimation(SpriteView.Front, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppot"), new Vector2(48, 46), "f", 0.25f, XNAnimationFrameDirection.RIGHT, true));
                // Within each view, animations take indices in the order they are added: 0 the
                // pot, 1 upright, 2 tipped and 3 the imp. Hit and OnCollision pass these indices
                // to SetAnimation.
                AddAnimation(SpriteView.Left, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppot"), new Vector2(48, 46), "l", 0.25f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Back, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppot"), new Vector2(48, 46), "b", 0.25f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Right, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppot"), new Vector2(48, 46), "r", 0.25f, XNAnimationFrameDirection.RIGHT, true));

                AddAnimation(SpriteView.Front, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppotupright"), new Vector2(48, 46), "fu", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Left, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppotupright"), new Vector2(48, 46), "lu", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Back, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppotupright"), new Vector2(48, 46), "bu", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Right, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppotupright"), new Vector2(48, 46), "ru", 0.1f, XNAnimationFrameDirection.RIGHT, true));

                AddAnimation(SpriteView.Front, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppotfronttipped"), new Vector2(48, 50), "ft", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Left, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppotrighttipped"), new Vector2(48, 51), "lt", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Back, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppotbacktipped"), new Vector2(48, 48), "bt", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Right, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppotrighttipped"), new Vector2(48, 51), "rt", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                // The left tipped frames reuse the right-tipped texture, so the left animation at
                // index 2 is mirrored.
                GetAnimation(SpriteView.Left, 2).SpriteEffect = SpriteEffects.FlipHorizontally;

                // Shard textures are suffixed 0 to 2 to match the three array slots.
                parts = new PotPart[3];
                for (int i = 0; i < 3; ++i)
                    parts[i] = new PotPart(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppotpart" + i));
            }
            else
            {
                // Create animations for each view
                AddAnimation(SpriteView.Front, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppot2"), new Vector2(48, 46), "f", 0.25f, XNAnimationFrameDirection.RIGHT, true));
                // Same layout as the first set, with each texture name ending in 2, so the
                // animation indices are identical for both variants.
                AddAnimation(SpriteView.Left, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppot2"), new Vector2(48, 46), "l", 0.25f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Back, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppot2"), new Vector2(48, 46), "b", 0.25f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Right, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppot2"), new Vector2(48, 46), "r", 0.25f, XNAnimationFrameDirection.RIGHT, true));

                AddAnimation(SpriteView.Front, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppotupright2"), new Vector2(48, 46), "fu", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Left, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppotupright2"), new Vector2(48, 46), "lu", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Back, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppotupright2"), new Vector2(48, 46), "bu", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Right, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppotupright2"), new Vector2(48, 46), "ru", 0.1f, XNAnimationFrameDirection.RIGHT, true));

                AddAnimation(SpriteView.Front, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppotfronttipped2"), new Vector2(48, 50), "ft", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Left, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppotrighttipped2"), new Vector2(48, 51), "lt", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Back, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppotbacktipped2"), new Vector2(48, 48), "bt", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Right, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppotrighttipped2"), new Vector2(48, 51), "rt", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                GetAnimation(SpriteView.Left, 2).SpriteEffect = SpriteEffects.FlipHorizontally;

                parts = new PotPart[3];
                for (int i = 0; i < 3; ++i)
                    parts[i] = new PotPart(Enemy.Content.Load<Texture2D>("Enemies/Textures/imppot2part" + i)); 
            }
            // The imp animations are added after either pot set, so they sit at index 3 in every
            // view.
            AddAnimation(SpriteView.Front, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imp2F"), new Vector2(22, 26), "fi", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Left, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imp2R"), new Vector2(20, 26), "li", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Back, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imp2B"), new Vector2(22, 26), "bi", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Right, new XNAnimation(Enemy.Content.Load<Texture2D>("Enemies/Textures/imp2R"), new Vector2(20, 26), "ri", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            // The left imp animation reuses the right-facing texture, mirrored.
            GetAnimation(SpriteView.Left, 3).SpriteEffect = SpriteEffects.FlipHorizontally;
            SetView(SpriteView.Front);
            // Start as the still pot. Initialise selects index 0 again when the enemy is placed.
            SetAnimation(0);

            // Load our sounds
            hitSound = Enemy.Content.Load<SoundEffect>("Enemies/Sounds/imp");
            // hitSound plays when the imp is killed, and smashSound when the pot breaks.
            smashSound = Enemy.Content.Load<SoundEffect>("Sounds/smash");
        }

        /*
         * Name       : Initialise
         * Description: Initialises the ImpPot in the game world.
         * Preconditions: The ImpPot has been created; The Section the ImpPot is being initialised in has been created.
         * Postconditions: The ImpPot has been initialised.
         */
        public override void Initialise(Area area, Section section)
        {
            // Call our base
            base.Initialise(area, section);

            // Set our position
            Vector2 sectionOff = new Vector2(XNMath.Random.Next(-section.Width / 3, section.Width / 3), XNMath.Random.Next(-section.Height / 3, section.Height / 3));
            // The offset spans a third of the section each way. For example, a width of 300 gives
            // an x offset of roughly -100 to 100, which keeps the pot near the middle of its
            // section.
            Position = section.Position + sectionOff;

            // Set the default animation
            SetAnimation(0);

            // Set our state
            speed = 0.1f;
            // A count of 0 means dormant: Update will not move the pot until a hit or collision
            // raises this.
            hits = 0;
            smashed = false;

            // Set our health
            Health = 1;
            SetGibType(GibType.Red, 1, 3, true);

            // We're immune to all status effects initially
            ImmuneEffects = new StatusEffects(true, true, true);

            DoesDamageOnContact = false;

            // Initialise our shadow sprite
            SetShadowProperties(new Vector2(Width / 20), new Vector2(0, Height / 2));
        }
        #endregion
        #region Logic
        /*
         * Name       : Update
         * Description: Updates the ImpPot.
         * Preconditions: None
         * Postconditions: The ImpPot has been updated.
         */
        public override void Update(TimeSpan elapsed)
        {
            // Update the base
            base.Update(elapsed);

            // Wander around if active
            if (State == EnemyState.Active && HasControl && hits != 0)
            {
                // Randomly change direction
                direction = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(direction) + XNMath.RandomBetween(-0.3f, 0.3f));

                // Distance scales with frame time. At speed 0.1, a 16 ms frame steps direction
                // times 1.6, and after the smash the speed is 0.2, so the same frame moves twice
                // as far. elapsed.Milliseconds is only the millisecond component of the TimeSpan,
                // so it matches the frame length only for frames under a second.
                Move(direction * speed * elapsed.Milliseconds);

                // Update our change direction time
                changeDirectionTime += elapsed;

                // Sometimes choose a new direction
                if (changeDirectionTime.TotalSeconds > 2)
                {
                    // After more than two seconds of wandering, a fresh heading anywhere on the
                    // full circle replaces the nudged one, and the timer restarts.
                    direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(0, (float)(Math.PI * 2)));
                    changeDirectionTime = TimeSpan.Zero;
                }
            }

            if (smashed)
            {
                foreach (PotPart p in parts)
                {
                    p.Update(elapsed);
                }
            }
        }
        /// <summary>
        /// The first hit only changes the look and starts wandering, and the second smashes the
        /// pot. Both pass zero damage to the base, so the pot cannot lose health before the imp is
        /// out. From the third hit on, the real damage goes through.
        /// </summary>
        public override HitResult Hit(int damage, Microsoft.Xna.Framework.Vector2 direction, float force, StatusEffects effects)
        {
            // Counted before the checks, so the value seen below is the number of hits including
            // this one.
            ++hits;
            // If this is our first hit, uptip ourselves
            if (hits == 1)
            {
                // Coin flip between the upright (1) and tipped (2) animations.
                if (XNMath.Random.Next(2) == 1)
                    SetAnimation(1);
                else
                    SetAnimation(2);
            }
            else if (hits == 2) // Otherwise, fall over
            {
                // Uptip/fall
                SetAnimation(3);
                // The imp moves twice as fast as the woken pot.
                speed = 0.2f;
                // Called again after the switch to the imp animation, so the shadow is sized from
                // the current Width and Height.
                SetShadowProperties(new Vector2(Width / 20), new Vector2(0, Height / 2));
                // Mark us as able to receive status effects
                ImmuneEffects = new StatusEffects(false, true, false);

                // Mark us as smashed
                smashed = true;

                // Initialise our parts
                foreach (PotPart p in parts)
                {
                    // Here direction is the Hit parameter, so shards fly within about one radian
                    // either side of the blow.
                    float angle = XNMath.AngleFromDirection(direction);
                    p.Initialise(Position, XNMath.DirectionFromAngle(angle + XNMath.RandomBetween(-1, 1)), this.Area, this.Section);
                }

                // Sometimes treasure drops
                if (!GameplayScreen.Instance.Mayhem && XNMath.Random.Next(2) == 1)
                {
                    // Treasure spreads within half a radian either side of the hit direction. It
                    // never drops in Mayhem mode and otherwise drops on a coin flip.
                    float angle = XNMath.AngleFromDirection(direction);
                    Treasure.Add(TreasureItem.ItemRarity.Rare, 1, Position, angle - 0.5f, angle + 0.5f, this.Area, this.Section);
                }

                // Play our smash sound
                XNSound.Play(smashSound, 1.0f, 0, Position, this.Area.Camera.Position);
            }
            else // Every other hit behaves normally so player can dispatch it
                return base.Hit(damage, direction, force, effects);
            // Zero damage is passed for the first two hits, while the base still receives the
            // direction, force and effects.
            return base.Hit(0, direction, force, effects);
        }

        /*
         * Name       : OnCollision
         * Description: Called when the ImpPot collides with a wall or obstacle.
         * Preconditions: None
         * Postconditions: The ImpPot has taken the collision into account.
         */
        protected override void OnCollision(CollisionType type)
        {
            // Call our base
            base.OnCollision(type);

            // Upright ourselves
            if (hits == 0)
            {
                // A wall collision counts as the first hit, so the next Hit goes straight to the
                // smash branch.
                ++hits;
                if (XNMath.Random.Next(2) == 1)
                    SetAnimation(1);
                else
                    SetAnimation(2);
            }
        }
        /// <summary>
        /// Plays the imp's sound at its position relative to the camera before the base handles the
        /// death.
        /// </summary>
        public override void Kill(Microsoft.Xna.Framework.Vector2 direction)
        {
            // Play our hit sound
            XNSound.Play(hitSound, 1.0f, 0f, Position, this.Area.Camera.Position);
            base.Kill(direction);
        }
        #endregion
        #region Display

        /*
         * Name       : Draw
         * Description: Draws the ImpPot.
         * Preconditions: None
         * Postconditions: The ImpPot has been drawn.
         */
        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            // Call our base
            base.Draw(elapsed, batch);

            // Draw our parts if we're smashed
            if (smashed)
            {
                // Shards are drawn even after they stop, so they stay visible where they came to
                // rest.
                foreach (PotPart p in parts)
                {
                    p.Draw(batch);
                }
            }
        }
        #endregion
        /// <summary>
        /// One pot fragment, thrown out on the smash. It slides and spins until its velocity runs
        /// out, then lies still.
        /// </summary>
        private class PotPart : XNSprite
        {
            /// <summary>
            /// Distance handed to Area.Move on each update. It falls with elapsed time until it
            /// reaches zero.
            /// </summary>
            private float velocity;
            private Vector2 direction;
            private bool stopped;
            private Area area;
            private Section section;
            public PotPart(Texture2D texture) : base(texture)
            {
                SortLevel = 7;
            }
            /// <summary>
            /// Must run before Update, since it supplies the area and section used there. Calling
            /// it again restarts the throw.
            /// </summary>
            public void Initialise(Vector2 position, Vector2 direction, Area area, Section section)
            {
                this.area = area;
                this.section = section;

                Position = position;
                this.direction = direction;
                // The starting velocity is random, so shards fly different distances from the same
                // smash.
                velocity = XNMath.RandomBetween(10.0f, 25.0f);
                stopped = false;
                // Shards are drawn at double size.
                Scale = new Vector2(2.0f);
            }
            public void Update(TimeSpan elapsed)
            {
                // Once stopped, a shard stays stopped until Initialise runs again.
                if (!stopped)
                {
                    // Move the part and update our velocity
                    area.Move(ref section, ref Position, ref direction, velocity);
                    // Spin per update is proportional to the remaining velocity, so shards turn
                    // more slowly as they slow down.
                    Rotation = Rotation + (velocity * 0.1f);
                    // With a 16 ms frame, velocity drops by 0.8 per update. A shard starting at 25
                    // stops after about 32 updates, and one starting at 10 after about 13.
                    velocity -= 0.05f * elapsed.Milliseconds;
                    // Mark ourselves as stopped if we've run out of velocity
                    if (velocity <= 0)
                        stopped = true;
                }
            }
        }
    }
}
