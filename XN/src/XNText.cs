using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XN
{
    /// <summary>
    /// A line of text in a given font, drawn with its top left corner on Position.
    /// </summary>
    public class XNText
    {
        #region Fields

        public string Text;
        public Vector2 Position;
        public Vector2 Scale;
        public Color Colour;

        protected SpriteFont font;

        #endregion

        #region Initialisation

        public XNText(string text, Vector2 position, SpriteFont font)
        {
            Text = text;
            Position = position;
            // Unscaled and untinted until the fields are set.
            Scale = Vector2.One;
            Colour = Color.White;
            this.font = font;
        }

        #endregion

        #region Draw

        /// <summary>Draws inside a SpriteBatch that has begun.</summary>
        public virtual void Draw(SpriteBatch batch)
        {
            // A zero origin puts the top left on Position. Layer depth is always 0, so this text
            // never takes part in sorted drawing.
            batch.DrawString(font, Text, Position, Colour, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);
        }

        #endregion
    }
}
