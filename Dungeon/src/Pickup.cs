using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using XN;

namespace Dungeon
{
    /// <summary>
    /// Pickup.
    /// </summary>
    public class Pickup : XNSprite
    {
        #region Fields
        #region Public

        /// <summary>
        /// All Pickups.
        /// </summary>
        public static XNPool<Pickup> AllPickups;

        /// <summary>
        /// Type.
        /// </summary>
        public PickupType Type;

        /// <summary>
        /// Section.
        /// </summary>
        public Section Section;

        /// <summary>
        /// Stopped.
        /// </summary>
        public bool Stopped;

        #endregion
        #region Private

        /// <summary>
        /// Area.
        /// </summary>
        private Area area;

        /// <summary>
        /// Pickup Textures.
        /// </summary>
        private static List<Texture2D> pickupTextures;

        /// <summary>
        /// Direction.
        /// </summary>
        private Vector2 direction;

        /// <summary>
        /// Position.
        /// </summary>
        private Vector2 position;

        /// <summary>
        /// Velocity.
        /// </summary>
        private float velocity;

        /// <summary>
        /// Pulsate Direction.
        /// </summary>
        private float pulsateDirection;

        /// <summary>
        /// Pulsate Amount.
        /// </summary>
        private float pulsateAmount;

        /// <summary>
        /// Pickup Delay.
        /// </summary>
        private TimeSpan pickupDelay;

        #endregion
        #endregion

        #region Initialisation

        /// <summary>
        /// Initialises a new instance of the Pickup class.
        /// </summary>
        public Pickup()
        {
            // SortLevel is set once at construction. Pooled pickups keep it across reuse, and
            // neither Initialise touches it.
            SortLevel = 7;
        }

        /// <summary>
        /// Initialise.
        /// </summary>
        /// <param name="content">Content.</param>
        public static void Initialise(ContentManager content)
        {
            // A fixed pool of 50. Both Add overloads silently do nothing once every node is in
            // use.
            AllPickups = new XNPool<Pickup>(50);
            pickupTextures = new List<Texture2D>();
            // This order must match the numeric values of PickupType, because Initialise indexes
            // this list with (int)type. Only type values 0-4 have a texture; a higher value throws
            // ArgumentOutOfRangeException.
            pickupTextures.Add(content.Load<Texture2D>("Area/Pickups/silverkey"));
            pickupTextures.Add(content.Load<Texture2D>("Area/Pickups/heart"));
            pickupTextures.Add(content.Load<Texture2D>("Area/Pickups/goldkey"));
            pickupTextures.Add(content.Load<Texture2D>("HUD/ability0"));
            pickupTextures.Add(content.Load<Texture2D>("HUD/ability1"));
        }

        /// <summary>
        /// Initialise.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="section">Section.</param>
        private void Initialise(PickupType type, Section section)
        {
            Type = type;
            this.Section = section;

            // Sprite.
            Initialise(pickupTextures[(int)type]);
            Position = this.Section.Position;

            // The sprite's Position is what gets drawn. The private position is the copy that
            // area.Move updates by ref, and the two start equal.
            position = this.Section.Position;

            pulsateDirection = 1;
            pulsateAmount = 0;

            pickupDelay = TimeSpan.Zero;

            // Placed pickups are stopped from the start and can be collected at once. They set no
            // area, direction or velocity, and Update only uses those while not Stopped.
            Stopped = true;
        }

        /// <summary>
        /// Initialise.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="position">Position.</param>
        /// <param name="minAngle">Min Angle.</param>
        /// <param name="maxAngle">Max Angle.</param>
        /// <param name="area">Area.</param>
        /// <param name="section">Section.</param>
        private void Initialise(PickupType type, Vector2 position, float minAngle, float maxAngle, Area area, Section section)
        {
            Type = type;
            this.area = area;
            this.Section = section;

            // Sprite.
            Initialise(pickupTextures[(int)type]);
            Position = position;

            this.position = position;

            // The heading is random between the two angles. Passing equal angles gives a fixed
            // direction, as the player does when dropping a key with LookAngle twice.
            direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(minAngle, maxAngle));
            velocity = XNMath.RandomBetween(5.0f, 8.0f);

            pulsateDirection = 1;
            pulsateAmount = 0;

            pickupDelay = TimeSpan.Zero;

            // A thrown pickup cannot be collected until it comes to rest and then waits a further
            // 0.1 s.
            Stopped = false;
        }

        /// <summary>
        /// Add.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="section">Section.</param>
        public static void Add(PickupType type, Section section)
        {
            // Constraints.
            if (AllPickups.AvailableCount > 0)
            {
                // Create pickup.
                AllPickups.Get().Item.Initialise(type, section);
            }
        }

        /// <summary>
        /// Add.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="position">Position.</param>
        /// <param name="minAngle">Min Angle.</param>
        /// <param name="maxAngle">Max Angle.</param>
        /// <param name="area">Area.</param>
        /// <param name="section">Section.</param>
        public static void Add(PickupType type, Vector2 position, float minAngle, float maxAngle, Area area, Section section)
        {
            // Constraints.
            if (AllPickups.AvailableCount > 0)
            {
                // Create pickup.
                AllPickups.Get().Item.Initialise(type, position, minAngle, maxAngle, area, section);
            }
        }
        #endregion

        /// <summary>
        /// Update.
        /// </summary>
        /// <param name="elapsed">Elapsed.</param>
        public void Update(TimeSpan elapsed)
        {
            // Update pulsate.
            pulsateAmount = pulsateAmount + (pulsateDirection * 1.0f * (float)elapsed.TotalSeconds);

            // Pulsate min, max.
            if (pulsateAmount <= 0)
            {
                // pulsateAmount bounces between 0 and 1 at 1 unit per second, a 2-second cycle.
                // The clamps keep a long frame from overshooting the 0.8-1.2 SmoothStep range.
                pulsateAmount = 0;
                pulsateDirection = 1;
            }
            else if (pulsateAmount >= 1.0f)
            {
                pulsateAmount = 1.0f;
                pulsateDirection = -1;
            }

            // Scale.
            Scale = new Vector2(MathHelper.SmoothStep(0.8f, 1.2f, pulsateAmount));

            // Ending movement.
            if (!Stopped)
            {
                // Speed drops by 0.01 per millisecond, which is 10 per second. A starting speed of
                // 5-8 therefore comes to rest after 0.5-0.8 s.
                if (velocity > 0)
                {
                    // Move.
                    area.Move(ref Section, ref position, ref direction, velocity);

                    // Rotation according to speed.
                    Rotation += velocity * 0.05f;

                    // Set position.
                    Position = position;

                    // Decellerate.
                    float slowDown = 0.01f;
                    // Max clamps speed at zero, so the else branch is reached and the settle delay
                    // can start.
                    velocity = MathHelper.Max(velocity - slowDown * (float)(elapsed.TotalMilliseconds), 0);
                }
                else
                {
                    // pickupDelay is zeroed in both Initialise overloads, so a reused node always
                    // waits the full 0.1 s.
                    pickupDelay += elapsed;

                    if (pickupDelay.TotalSeconds >= 0.1f)
                    {
                        Stopped = true;
                    }
                }
            }
        }

        /// <summary>
        /// Update All.
        /// </summary>
        /// <param name="elapsed">Elapsed.</param>
        public static void UpdateAll(TimeSpan elapsed)
        {
            // Update all.
            foreach (XNPool<Pickup>.Node n in Pickup.AllPickups.ActiveNodes)
            {
                // UpdateAll never returns nodes to the pool. Player.HandleCollisions flags and
                // returns collected pickups.
                n.Item.Update(elapsed);
            }
        }
    }
}
