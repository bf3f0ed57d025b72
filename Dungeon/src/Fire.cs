/*
 * Models one burning particle that slides away from its start, slows to a halt and burns out.
 * Update drains its millisecond life, five times faster on water, moves it through Area.Move until
 * its speed runs out, and clears Active once life reaches zero.
 */
using System;
using XN;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Dungeon
{
    public class Fire : XNAnimatedSprite
    {
        Area area;
        public Section Section;

        int life;
        Vector2 direction;
        /// <summary>
        /// Copy of Position kept as a field because Area.Move takes it by ref, which a property
        /// cannot be.
        /// </summary>
        Vector2 position;
        float velocity;
        bool stopped;
        public bool Active;

        public Fire()
        {
            SortLevel = 7;
        }

        public void Initialise(int life, Texture2D texture, Vector2 position, Vector2 direction, float velocity, Area area, Section section)
        {
            CurrentAnimation.Initialise(texture, new Vector2(9, 14), "idle", XNMath.RandomBetween(0.1f, 0.2f), XNAnimationFrameDirection.RIGHT, true);
            Position = position;
            this.position = position;
            this.direction = direction;
            this.velocity = velocity;
            this.area = area;
            this.Section = section;
            this.life = life;
            Scale = new Vector2(XNMath.RandomBetween(2, 4));
            
            stopped = false;
            Active = true;
        }

        public void Update(TimeSpan elapsed)
        {
            if (Section.Surface != SurfaceType.Water)
                life -= (int)elapsed.TotalMilliseconds;
            else
                life -= (int)elapsed.TotalMilliseconds*5;

            if (life <= 0)
                Active = false;

            if (!stopped)
            {
                area.Move(ref Section, ref position, ref direction, velocity);
                Position = position;

                // Loses 0.15 speed per elapsed millisecond; e.g. velocity 5 with 16 ms frames goes
                // 2.6, then 0.2, then below zero, so the fire stops while it still burns.
                velocity -= 0.15f * elapsed.Milliseconds;
                if (velocity <= 0)
                    stopped = true;
            }
        }
    }
}
