/*
 * An enemy that appears at a random spot near the middle of its section and, once active, crawls
 * toward the player each update at a fixed rate scaled by frame time. The constructor builds its
 * four-way animations and shadow from a single texture. Initialise must then run to place it and
 * set its stats before Update can move it.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using XN;
using static XN.XN4DirectionSprite;

namespace Dungeon
{
    /// <summary>
    /// Blob3.
    /// </summary>
    public class Blob3 : Enemy
    {
        #region Fields
        #region Private

        /// <summary>
        /// Speed.
        /// </summary>
        private float speed;

        /// <summary>
        /// Direction.
        /// </summary>
        private Vector2 direction;

        #endregion
        #endregion

        /// <summary>
        /// Initialises a new instance of the Blob3 class.
        /// </summary>
        public Blob3()
        {
            // All four views load the same texture with 51 by 55 frames at 0.1 seconds per frame;
            // only the string argument differs between them.
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/blob3"), new Vector2(51, 55), "f", 0.1f));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/blob3"), new Vector2(51, 55), "l", 0.1f));
            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/blob3"), new Vector2(51, 55), "b", 0.1f));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/blob3"), new Vector2(51, 55), "r", 0.1f));

            // The right view is drawn mirrored, so its frames come out flipped horizontally.
            GetAnimation(SpriteView.Right).SpriteEffect = SpriteEffects.FlipHorizontally;

            // The sprite starts facing front on animation index 0 until movement changes the view.
            SetView(SpriteView.Front);
            SetAnimation(0);

            // The shadow size follows the sprite width (a Width of 51 would give 2.55 on each
            // axis) and sits 41 units below the sprite's origin.
            SetShadowProperties(new Vector2(Width / 20.0f), new Vector2(0.0f, 41));
        }

        /// <summary>
        /// Initialise.
        /// </summary>
        /// <param name="area">Area.</param>
        /// <param name="section">Section.</param>
        public override void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);

            // The offset stays within a third of the section's width and height either side of its
            // position, so a 300-wide section gives an X offset of roughly -100 to 100.
            Vector2 offset = new Vector2(XNMath.Random.Next(-section.Width / 3, section.Width / 3), XNMath.Random.Next(-section.Height / 3, section.Height / 3));
            Position = section.Position + offset;

            speed = 0.05f;
            Health = 20;
            SetGibType(GibType.Purple, 3, 6, true);
            ImmuneEffects = new StatusEffects(false, true, false);

            // The animation starts playing before the enemy is marked active.
            Play();

            Scale = new Vector2(1.5f);

            State = EnemyState.Active;

            Score = 5;
        }

        /// <summary>
        /// Update.
        /// </summary>
        /// <param name="elapsed">Elapsed.</param>
        public override void Update(TimeSpan elapsed)
        {
            // The base update runs first, so State and HasControl are current before movement is
            // decided.
            base.Update(elapsed);

            if (State == EnemyState.Active && HasControl)
            {
                direction = Player.GetDirection(Position);
                // Milliseconds is only the millisecond component of elapsed, so the step is 0.05
                // per millisecond: a 16 ms frame moves 0.8 times the direction vector.
                Move(direction * (speed * elapsed.Milliseconds));
            }
        }
    }
}
