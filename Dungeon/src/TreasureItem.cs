/*
 * A single treasure piece that is flung out at a random angle, slows to a halt and then reports
 * itself as stopped. Initialise resets every per-drop value so that a pooled object can be reused,
 * and it sets the frame size, scale and value by rarity. Update moves the piece through its Area
 * each frame until its speed reaches zero, then waits a quarter second before setting Stopped.
 * Move lets other code push the piece afterwards.
 */
using System;

#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XN;

#endregion

namespace Dungeon
{
    public class TreasureItem : XNAnimatedSprite
    {
        #region Public Enumerations

        public enum ItemRarity
        {
            Normal,
            Rare,
            Ultra,
            Any
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Set by Initialise to the rarity it receives; Treasure.Add always passes a resolved
        /// rarity, never Any.
        /// </summary>
        public ItemRarity Rarity;
        public int Value;

        #endregion

        #region Private Fields

        private Vector2 direction;
        /// <summary>
        /// Working copy of the location, passed by ref to Area.Move and copied into the sprite's
        /// Position after each move.
        /// </summary>
        private Vector2 position;
        private float velocity;
        /// <summary>
        /// Time spent at zero speed; Stopped becomes true once this reaches 0.25 seconds.
        /// </summary>
        private TimeSpan pickupDelay;

        #endregion

        #region Public Fields
        public bool Stopped;

        #endregion

        #region Private Fields

        private Area area;
        public Section Section;
        #endregion

        #region Public Constructor

        public TreasureItem()
        {
            SortLevel = 7;
        }

        #endregion

        #region Public Method

        public void Initialise(Texture2D texture, Vector2 position, float minAngle, float maxAngle, ItemRarity rarity, Area area, Section section)
        {
            switch (rarity)
            {
                case ItemRarity.Normal:
                    // Each rarity's sheet has its own frame size: 8x10 for Normal, 50x47 for Rare
                    // and 75x89 for Ultra.
                    CurrentAnimation.Initialise(texture, new Vector2(8f, 10f), "idle", XNMath.RandomBetween(0.5f, 0.8f), XNAnimationFrameDirection.RIGHT, true);
                    break;
                case ItemRarity.Rare:
                    CurrentAnimation.Initialise(texture, new Vector2(50f, 47f), "idle", XNMath.RandomBetween(0.5f, 0.8f), XNAnimationFrameDirection.RIGHT, true);
                    break;
                case ItemRarity.Ultra:
                    CurrentAnimation.Initialise(texture, new Vector2(75f, 89f), "idle", XNMath.RandomBetween(0.5f, 0.8f), XNAnimationFrameDirection.RIGHT, true);
                    break;
            }

            this.area = area;
            this.Section = section;
            this.Rarity = rarity;
            this.position = position;
            this.Position = position;
            // Normal pieces are drawn at double size and all other rarities at 0.6.
            this.Scale = rarity == ItemRarity.Normal ? new Vector2(2f) : new Vector2(0.6f);
            // A random starting frame keeps pieces spawned together from animating in step.
            AnimationController.FrameIndex = XNMath.Random.Next(CurrentAnimation.FrameCount);
            this.direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(minAngle, maxAngle));
            // The launch speed is random between 1 and 15, so pieces from one drop spread out to
            // different distances.
            this.velocity = XNMath.RandomBetween(1f, 15f);
            this.pickupDelay = TimeSpan.Zero;
            this.Stopped = false;

            switch (rarity)
            {
                case ItemRarity.Normal:
                    Value = 1;
                    break;
                case ItemRarity.Rare:
                    Value = 25;
                    break;
                case ItemRarity.Ultra:
                    Value = 100;
                    break;
            }
        }

        #endregion

        #region Public Methods
        public void Update(TimeSpan elapsed)
        {
            if (!this.Stopped)
            {
                if (velocity > 0f)
                {
                    // Area.Move takes the section, position and direction by ref, so it can change
                    // all three.
                    area.Move(ref this.Section, ref position, ref this.direction, velocity);
                    this.Rotation += velocity * 0.1f;
                    this.Position = position;
                    // Each frame takes 0.15 per millisecond off the speed, clamped at zero. With
                    // 16 ms frames that is 2.4 per frame, so even the top speed of 15 reaches zero
                    // within 7 frames.
                    velocity = MathHelper.Max(velocity - 0.15f * elapsed.Milliseconds, 0f);
                }
                else
                {
                    pickupDelay += elapsed;
                    if (pickupDelay.TotalSeconds >= 0.25)
                    {
                        this.Stopped = true;
                    }
                }
            }
        }

        /// <summary>
        /// Only the caller's copy of direction is passed to Area.Move, so the piece's own direction
        /// stays unchanged. This works whether or not the piece has stopped.
        /// </summary>
        public void Move(Vector2 direction, float velocity)
        {
            area.Move(ref this.Section, ref position, ref direction, velocity);
            this.Position = position;
        }



        #endregion
    }
}
