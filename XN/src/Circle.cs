using Microsoft.Xna.Framework;

namespace XN
{
    /// <summary>
    /// A circle, for collisions.
    /// </summary>
    public struct Circle
    {
        public Vector2 Center;
        public float Radius;

        public Circle(Vector2 center, float radius)
        {
            Center = center;
            Radius = radius;
        }

        /// <summary>True when the other circle lies wholly inside this one.</summary>
        public bool Contains(Circle other)
        {
            // Touching the edge from inside still counts: a circle of radius 3 centred 2 away fits
            // in one of radius 5.
            return Vector2.Distance(Center, other.Center) + other.Radius <= Radius;
        }
    }
}
