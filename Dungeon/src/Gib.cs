/*
 * A debris sprite that flies off in a random direction inside a dungeon Area at a random speed,
 * slowing until it stops. Section is public and can change as it moves.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    public class Gib : XNSprite
    {
        Vector2 direction;
        Vector2 position;
        float velocity;
        public bool Stopped;

        Area area;
        public Section Section;

        public Gib()
        {
            SortLevel = 7;
        }

        public void Initialise(Texture2D texture, Color colour, Vector2 position, float minAngle, float maxAngle, float minScale, float maxScale, Area area, Section section)
        {
            base.Initialise(texture);

            this.area = area;
            this.Section = section;
            Position = position;
            this.position = position;
            Scale = new Vector2(XNMath.RandomBetween(minScale, maxScale));
            Colour = XNHelper.RandomColour(Color.Black, colour);
            // Picks a random angle between minAngle and maxAngle and turns it into a unit
            // direction.
            direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(minAngle, maxAngle)); direction.Normalize();
            velocity = XNMath.RandomBetween(2, 10);
            Stopped = false;
        }

        public void Update(TimeSpan elapsed)
        {
            if (!Stopped)
            {
                // Position, direction and section are passed by reference, so Area.Move can change
                // all three, for example when the gib crosses into another section.
                area.Move(ref Section, ref position, ref direction, velocity);
                Rotation += velocity * 0.1f;
                Position = position;
                // Speed falls by 0.01 per millisecond, so a gib launched at 10 stops after about
                // one second.
                velocity -= 0.01f * elapsed.Milliseconds;

                if (velocity <= 0)
                {
                    Stopped = true;
                }
            }
        }
    }
}
