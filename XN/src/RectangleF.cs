/*
 * A rectangle as a corner plus a size, with edges derived from them; only the overlap test does
 * any work.
 */
namespace XN
{
    /// <summary>
    /// An axis-aligned rectangle in floats.
    /// </summary>
    public struct RectangleF
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float Left { get { return X; } }
        public float Right { get { return X + Width; } }
        public float Top { get { return Y; } }
        public float Bottom { get { return Y + Height; } }

        public bool Intersects(RectangleF other)
        {
            // Strict comparisons mean rectangles that only touch do not intersect: (0,0,10,10) and
            // (10,0,5,5) fail at 10 < 10.
            return other.Left < Right && Left < other.Right && other.Top < Bottom && Top < other.Bottom;
        }
    }
}
