/*
 * Moves a spinning teleporter sprite on a random wander through an area and reacts when the player
 * touches it. The static Initialise(ContentManager) loads the shared texture and must run before
 * any instance Initialise. Each Update turns the direction slightly and lets Area.Move advance the
 * private position and possibly the Section. It then copies the result to the sprite and checks
 * for player contact. A touch makes the teleporter faster, larger and faster-spinning for five
 * seconds.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using XN;

namespace Dungeon
{
    public class Teleporter : XNSprite
    {
        #region Properties

        /// <summary>
        /// Shared by all teleporters; the instance Initialise hands it to the sprite base.
        /// </summary>
        static Texture2D texture;

        Area area;
        public Section Section;
        Vector2 direction;
        /// <summary>
        /// Kept separate from Position so it can be passed by ref to Area.Move, which a property
        /// cannot be.
        /// </summary>
        Vector2 position;
        float velocity;

        bool hit;
        TimeSpan hitTime;

        #endregion


        #region Constructor

        public Teleporter()
        {
            SortLevel = 9;
        }



        #endregion
        

        #region Initialization

       public static void Initialise(ContentManager content)
        {
            texture = content.Load<Texture2D>(@"Area/teleporter");
        }

        public void Initialise(Area area, Section section)
        {
            this.area = area;
            this.Section = section;

            base.Initialise(texture);

            position = section.Position;
            Position = section.Position;
            Scale = Vector2.One;

            // start random walk
            direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(0, MathHelper.TwoPi));

            // not hit
            velocity = 1;
            hit = false;
            hitTime = TimeSpan.Zero;
        }


        #endregion
        

        #region Update and Draw
        
        public void Update(TimeSpan elapsed)
        {
            if (hit)
            {
                hitTime += elapsed;
                // After 5 s in the hit state, speed, scale and spin all return to normal.
                if (hitTime.TotalSeconds > 5)
                {
                    hit = false;
                    hitTime = TimeSpan.Zero;
                    velocity = 1;
                    Scale = Vector2.One;
                }
                Rotation += 6 * (float)elapsed.TotalSeconds;
            }
            else
            {
                // pick random direction
                direction = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(direction) + XNMath.RandomBetween(-0.2f, 0.2f));
                Rotation += 3 * (float)elapsed.TotalSeconds;
            }
            // Section is passed by ref as well, so the move may update which section the
            // teleporter is in.
            area.Move(ref Section, ref position, ref direction, velocity);
            Position = position;
            HandleCollisions();
        }

        private void HandleCollisions()
        {
            // player hit teleporter
            if (!hit && XNMath.CircleRectangleIntersect(BoundingCircle(), Player.PlayerOne.BaseRectangle()))
            {
                // The !hit check means a touch during the five-second hit window does not restart
                // it.
                hit = true;
                velocity = 3;
                Scale = new Vector2(1.5f);
            }
        }

        public override void Draw(SpriteBatch batch)
        {
            base.Draw(batch);
        }


        #endregion
    }
}
