using System;
using Microsoft.Xna.Framework;

namespace XN
{
    /// <summary>
    /// Maths helpers. Angles follow the sprites' rotation: 0 points up and they grow clockwise on screen,
    /// so DirectionFromAngle(a) = (sin a, -cos a) and AngleFromDirection is its inverse, in [0, 2pi).
    /// </summary>
    public static class XNMath
    {
        /// <summary>
        /// One shared generator, because Random instances made close together can share a seed and
        /// repeat values.
        /// </summary>
        public static Random Random = new Random();

        public static readonly float PiTimes2 = MathHelper.TwoPi;

        public static float RandomBetween(float min, float max)
        {
            // Uniform in [min, max), as NextDouble never returns 1. With min above max it gives
            // (max, min].
            return min + (float)Random.NextDouble() * (max - min);
        }

        /// <summary>The unit vector from one point towards another (zero if they are the same).</summary>
        public static Vector2 GetDirection(Vector2 from, Vector2 to)
        {
            Vector2 direction = to - from;
            // A zero vector has no length to normalise by, so it is returned as it is.
            if (direction != Vector2.Zero)
                direction.Normalize();
            return direction;
        }

        public static Vector2 DirectionFromAngle(float angle)
        {
            return new Vector2((float)Math.Sin(angle), -(float)Math.Cos(angle));
        }

        public static float AngleFromDirection(Vector2 direction)
        {
            // Atan2(x, -y) measures from up, clockwise: right (1, 0) gives pi/2.
            float angle = (float)Math.Atan2(direction.X, -direction.Y);
            // Atan2 gives (-pi, pi]. Adding 2 pi brings negatives into [0, 2 pi), so left (-1, 0)
            // gives 3 pi/2.
            if (angle < 0)
                angle += MathHelper.TwoPi;
            return angle;
        }

        public static bool CirclesIntersect(Circle a, Circle b)
        {
            float radii = a.Radius + b.Radius;
            // Squared distances avoid a square root. The comparison is strict, so circles that
            // only touch don't intersect.
            return Vector2.DistanceSquared(a.Center, b.Center) < radii * radii;
        }

        public static bool CircleRectangleIntersect(Circle circle, RectangleF rectangle)
        {
            // Clamping gives the rectangle's point nearest the centre. A centre inside the
            // rectangle is its own nearest point, at distance 0.
            float x = MathHelper.Clamp(circle.Center.X, rectangle.Left, rectangle.Right);
            float y = MathHelper.Clamp(circle.Center.Y, rectangle.Top, rectangle.Bottom);
            return Vector2.DistanceSquared(circle.Center, new Vector2(x, y)) < circle.Radius * circle.Radius;
        }

        /// <summary>
        /// How far a must move to stop overlapping b, along the one axis that needs the shorter move;
        /// zero when they don't overlap.
        /// </summary>
        public static Vector2 GetIntersectionDepthSingleAxis(RectangleF a, RectangleF b)
        {
            float halfWidths = (a.Width + b.Width) / 2f;
            float halfHeights = (a.Height + b.Height) / 2f;
            float distanceX = (a.Left + a.Width / 2f) - (b.Left + b.Width / 2f);
            float distanceY = (a.Top + a.Height / 2f) - (b.Top + b.Height / 2f);

            if (Math.Abs(distanceX) >= halfWidths || Math.Abs(distanceY) >= halfHeights)
                return Vector2.Zero;

            // The depth is signed to push a away from b. With a 10 wide centred at 0 and b 10 wide
            // centred at 4, distanceX is -4 and depthX is -6.
            float depthX = distanceX > 0 ? halfWidths - distanceX : -halfWidths - distanceX;
            float depthY = distanceY > 0 ? halfHeights - distanceY : -halfHeights - distanceY;

            // Ties go to the Y axis.
            if (Math.Abs(depthX) < Math.Abs(depthY))
                return new Vector2(depthX, 0);
            return new Vector2(0, depthY);
        }
    }
}
