using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;
using XNMath = XN.XNMath;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Dungeon
{
    /// <summary>
    /// A special item that can be dropped picked up by the player and used to goto levels.
    /// </summary>
    public class PlayerDrop : XNSprite
    {
        // Variables
        private Texture2D texture;

        private Vector2 direction;
        /// <summary>
        /// Working copy of Position, passed by ref to Area.Move, which a property cannot be.
        /// </summary>
        private Vector2 position;

        private float velocity;
        private float pulsateDirection;
        private float pulsateAmount;
        public bool Stopped;

        private Area area;
        public Section Section;

        private XNSprite arrow;
        private bool showArrow;
        private int arrowDirection;
       
        // Constructor
        /// <summary>
        /// Constructs a PlayerDrop.
        /// </summary>
        /// <param name="content">The content manager which to load the texture.</param>
        /// <param name="texture">The texture representing the drop e.g. a cake.</param>
        public PlayerDrop(ContentManager content, Texture2D texture)
        {
            this.texture = texture;

            this.arrow = new XNSprite(content.Load<Texture2D>("Player/arrow"));
            this.arrow.Origin = new Vector2(arrow.Origin.X, arrow.Height);
            this.arrow.SortLevel = 0;
            this.arrowDirection = 2;
        }
  
        // Methods
        /// <summary>
        /// Initialises with movement data to start travelling.
        /// </summary>
        /// <param name="position">Position of the drop.</param>
        /// <param name="minAngle">Minimum direction to move in.</param>
        /// <param name="maxAngle">Maximum direction to move in.</param>
        public void Initialise(Vector2 position, float minAngle, float maxAngle, Area area, Section section)
        {
            base.Initialise(texture);

            this.area = area;
            this.Section = section;
            this.Position = position;
            this.position = position;

            this.direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(minAngle, maxAngle));
            // Speed is in pixels per update. It loses 0.01 per millisecond, 10 a second, so a
            // throw travels for 0.5 to 1 s.
            this.velocity = XNMath.RandomBetween(5, 10);
            this.pulsateDirection = 1;
            this.pulsateAmount = 0;
            this.Stopped = false;

            this.showArrow = true;
        }
        /// <summary>
        /// Initialises with no movement data, meaning it is stationary.
        /// </summary>
        /// <param name="position">Position to be at.</param>
        public void Initialise(Vector2 position, Area area, Section section)
        {
            base.Initialise(texture);

            this.area = area;
            this.Section = section;
            this.Position = position;
            this.position = position;

            // A placed drop never pulsates or shows the arrow.
            this.Stopped = true;

            this.showArrow = false;
        }
        /// <summary>
        /// Moves a thrown drop on until it slows to a stop, where it can be picked up again; a stopped drop
        /// that was thrown pulsates, with its arrow bobbing over it.
        /// </summary>
        /// <param name="elapsed">Time since the last frame.</param>
        public override void Update(TimeSpan elapsed)
        {
            if (!this.Stopped && this.velocity > 0)
            {
                // By ref, so Move can carry the drop into another section and change its heading.
                area.Move(ref this.Section, ref this.position, ref this.direction, this.velocity);
                this.Rotation += this.velocity * 0.05f;
                this.Position = this.position;
                // Clamped at 0, so Stopped is set on the frame the speed runs out.
                this.velocity = MathHelper.Max(this.velocity - 0.01f * elapsed.Milliseconds, 0);
                this.Stopped = this.velocity <= 0;
            }
            else if (this.Stopped && this.showArrow)
            {
                // At 1 per second, the scale goes from 0.8 to 1.2 and back every 2 s.
                this.pulsateAmount += this.pulsateDirection * (float)elapsed.TotalSeconds;
                if (this.pulsateAmount <= 0)
                {
                    this.pulsateAmount = 0;
                    this.pulsateDirection = 1;
                }
                else if (this.pulsateAmount >= 1)
                {
                    this.pulsateAmount = 1;
                    this.pulsateDirection = -1;
                }
                this.Scale = new Vector2(MathHelper.SmoothStep(0.8f, 1.2f, this.pulsateAmount));

                // The arrow bobs between 10 and 30 pixels over the drop
                float top = this.Position.Y - this.Height / 2f;
                // 2 × 0.05 is 0.1 px per ms, so each 20 px sweep takes 0.2 s. The clamp also pulls
                // the arrow into range on its first frame.
                this.arrow.Position = new Vector2(this.Position.X, MathHelper.Clamp(this.arrow.Position.Y + this.arrowDirection * 0.05f * elapsed.Milliseconds, top - 30, top - 10));
                if (this.arrow.Position.Y <= top - 30 || this.arrow.Position.Y >= top - 10)
                {
                    this.arrowDirection = -this.arrowDirection;
                }
            }
        }
        public override void Draw(SpriteBatch batch)
        {
            base.Draw(batch);

            if (this.Stopped && this.showArrow)
            {
                this.arrow.Draw(batch);
            }
        }
    }
}
