using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XN
{
    /// <summary>
    /// Text drawn aligned on its Position: Left puts the start of the text on it, Centered its middle,
    /// Right its end. Vertically the text is always centred on Position (half the measured height, i.e.
    /// half the line height for one line). Rotation and Scale turn and size it about that point.
    /// Without a font given it uses the default font, loaded once by the static Initialise.
    /// Alignment is Centered unless given.
    /// </summary>
    public class XNTextE : XNText
    {
        #region Fields

        static SpriteFont defaultFont;

        public float Rotation;
        public XNTextAlignment Alignment;

        #endregion

        #region Initialisation

        /// <summary>Loads the default font ("Fonts/menufont").</summary>
        public static void Initialise(ContentManager content)
        {
            // This must run before any constructor without a font, or the text keeps a null font
            // and Draw throws on MeasureString.
            defaultFont = content.Load<SpriteFont>("Fonts/menufont");
        }

        public XNTextE()
            : this("")
        {
        }

        public XNTextE(string text)
            : this(text, Vector2.Zero, Vector2.One, Color.White, XNTextAlignment.Centered)
        {
        }

        public XNTextE(string text, Vector2 position, Color colour)
            : this(text, position, Vector2.One, colour, XNTextAlignment.Centered)
        {
        }

        public XNTextE(string text, Vector2 position, XNTextAlignment alignment)
            : this(text, position, Vector2.One, Color.White, alignment)
        {
        }

        public XNTextE(string text, Vector2 position, Vector2 scale, Color colour)
            : this(text, position, scale, colour, XNTextAlignment.Centered)
        {
        }

        /// <summary>
        /// The default font is read when the text is made, so a later Initialise does not reach
        /// texts made before it.
        /// </summary>
        public XNTextE(string text, Vector2 position, Vector2 scale, Color colour, XNTextAlignment alignment)
            : this(defaultFont, text, position, 0, scale, colour, alignment)
        {
        }

        public XNTextE(SpriteFont font, string text)
            : this(font, text, Vector2.Zero, 0, Vector2.One, Color.White, XNTextAlignment.Centered)
        {
        }

        public XNTextE(SpriteFont font, string text, Vector2 position, float rotation, Vector2 scale, Color colour, XNTextAlignment alignment)
            : base(text, position, font)
        {
            // This overwrites the Scale and Colour that the base constructor set.
            Initialise(text, position, rotation, scale, colour, alignment);
        }

        /// <summary>Sets everything but the font (pooled texts are set up again this way).</summary>
        public void Initialise(string text, Vector2 position, float rotation, Vector2 scale, Color colour, XNTextAlignment alignment)
        {
            // The font is left as it is, and Rotation is reset, so a reused text keeps no old
            // turn.
            Text = text;
            Position = position;
            Rotation = rotation;
            Scale = scale;
            Colour = colour;
            Alignment = alignment;
        }

        #endregion

        #region Draw

        /// <summary>Draws inside a SpriteBatch that has begun.</summary>
        public override void Draw(SpriteBatch batch)
        {
            Vector2 size = font.MeasureString(Text);
            // The origin is in unscaled text units, and DrawString scales and rotates about it.
            // For text measuring 80 by 20 with Right alignment the origin is (80, 10).
            Vector2 origin = new Vector2(0, size.Y / 2);

            // Left, and any other value, leaves origin.X at 0.
            if (Alignment == XNTextAlignment.Centered)
                origin.X = size.X / 2;
            else if (Alignment == XNTextAlignment.Right)
                origin.X = size.X;

            batch.DrawString(font, Text, Position, Colour, Rotation, origin, Scale, SpriteEffects.None, 0);
        }

        #endregion
    }
}
