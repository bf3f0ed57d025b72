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

            this.Stopped = true;

            this.showArrow = false;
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
