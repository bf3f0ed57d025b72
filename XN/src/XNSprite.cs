using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XN
{
    /// <summary>
    /// A textured sprite: drawn centred on its Position by default, rotated about its Origin, scaled and tinted.
    /// Width and Height are its size on screen, so they follow its Scale.
    /// </summary>
    public class XNSprite : XNSpriteBase
    {
        protected static ContentManager content;

        protected internal Texture2D texture;

        public Vector2 Position;
        public Vector2 Origin;
        public Vector2 Scale = Vector2.One;
        public float Rotation;
        public Color Colour = Color.White;
        public SpriteEffects Effect = SpriteEffects.None;

        public XNSprite()
        {
        }

        public XNSprite(Texture2D texture)
        {
            Initialise(texture);
        }

        public XNSprite(Texture2D texture, Vector2 position)
            : this(texture)
        {
            Position = position;
        }

        public XNSprite(Texture2D texture, Vector2 position, float rotation, Vector2 scale, Color colour)
            : this(texture, position)
        {
            Rotation = rotation;
            Scale = scale;
            Colour = colour;
        }

        /// <summary>
        /// Keeps the content manager sprites may load from.
        /// </summary>
        public static void Initialise(ContentManager contentManager)
        {
            content = contentManager;
        }

        /// <summary>
        /// Sets the texture and starts the sprite afresh: origin at the texture's centre, at the world origin,
        /// unrotated and unscaled.
        /// </summary>
        public void Initialise(Texture2D texture)
        {
            this.texture = texture;
            Origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
            Position = Vector2.Zero;
            Rotation = 0f;
            Scale = Vector2.One;
        }

        /// <summary>The width on screen (the texture's, scaled).</summary>
        public virtual int Width
        {
            get { return (int)(texture.Width * Scale.X); }
        }

        /// <summary>The height on screen (the texture's, scaled).</summary>
        public virtual int Height
        {
            get { return (int)(texture.Height * Scale.Y); }
        }

        /// <summary>The sprite's centre (its position).</summary>
        public Vector2 Center
        {
            get { return Position; }
        }

        /// <summary>The left edge of the sprite's bounds.</summary>
        public float Left
        {
            get { return Position.X - Width / 2f; }
        }

        /// <summary>The right edge of the sprite's bounds.</summary>
        public float Right
        {
            get { return Position.X + Width / 2f; }
        }

        /// <summary>The top edge of the sprite's bounds.</summary>
        public float Top
        {
            get { return Position.Y - Height / 2f; }
        }

        /// <summary>The bottom edge of the sprite's bounds.</summary>
        public float Bottom
        {
            get { return Position.Y + Height / 2f; }
        }

        /// <summary>
        /// A circle round the sprite for collisions: centred on its position, of the mean of its half sizes.
        /// </summary>
        public Circle BoundingCircle()
        {
            return new Circle(Position, (Width + Height) / 4f);
        }

        /// <summary>
        /// The ground the sprite stands on: the lower half of its bounds.
        /// </summary>
        public virtual RectangleF BaseRectangle()
        {
            return new RectangleF(Left, Position.Y, Width, Height / 2f);
        }

        /// <summary>
        /// The bounds of the sprite on screen, centred on its position.
        /// </summary>
        public virtual RectangleF BoundingRectangle()
        {
            return new RectangleF(Left, Top, Width, Height);
        }

        public virtual void Update(TimeSpan elapsed)
        {
        }

        public virtual void Draw(SpriteBatch batch)
        {
            batch.Draw(texture, Position, null, Colour, Rotation, Origin, Scale, Effect, LayerDepth(Position.Y));
        }
    }
}
