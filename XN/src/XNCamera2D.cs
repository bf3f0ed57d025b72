using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XN
{
    /// <summary>
    /// A 2D camera: Position is the world point shown at the centre of the viewport, Zoom how much it is magnified.
    /// </summary>
    public class XNCamera2D
    {
        public Vector2 Position;
        public float Zoom = 1f;

        /// <summary>
        /// The world-to-screen transform to begin a SpriteBatch with.
        /// </summary>
        public Matrix GetTransformation(GraphicsDevice graphicsDevice)
        {
            Viewport viewport = graphicsDevice.Viewport;
            // Applied left to right: move Position to the origin, zoom about it, then move it to
            // the viewport centre.
            return Matrix.CreateTranslation(-Position.X, -Position.Y, 0f) *
                   Matrix.CreateScale(Zoom, Zoom, 1f) *
                   Matrix.CreateTranslation(viewport.Width / 2f, viewport.Height / 2f, 0f);
        }
    }
}
