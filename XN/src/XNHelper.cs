using Microsoft.Xna.Framework;

namespace XN
{
    public static class XNHelper
    {
        /// <summary>
        /// A random colour between two others: each channel, alpha too, is picked between theirs.
        /// </summary>
        public static Color RandomColour(Color a, Color b)
        {
            return new Color(RandomBetween(a.R, b.R), RandomBetween(a.G, b.G), RandomBetween(a.B, b.B), RandomBetween(a.A, b.A));
        }

        static int RandomBetween(byte a, byte b)
        {
            // Next's upper bound is exclusive, hence the + 1. Min and Max let a and b come in
            // either order.
            return XNMath.Random.Next(System.Math.Min(a, b), System.Math.Max(a, b) + 1);
        }
    }
}
