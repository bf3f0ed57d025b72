/*
 * An enemy with 1 health. Within 300 units of the player it runs toward them along a heading
 * jittered afresh each frame; otherwise it wanders. Its death plays a sound before the base kill.
 * The constructor loads one looping animation per view and mirrors the right-facing sheet for
 * Left.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using XN;

namespace Dungeon
{
    /// <summary>
    /// An enemy.
    /// </summary>
    public class Imp : Enemy
    {
        #region Declarations

        Vector2 direction;
        /// <summary>
        /// Units per millisecond; a 16 ms frame moves it 2.4 units.
        /// </summary>
        float speed;
        Microsoft.Xna.Framework.Audio.SoundEffect hitSound;

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public Imp()
        {
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/imp2F"), new Vector2(22, 26), "f", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/imp2R"), new Vector2(20, 26), "l", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/imp2B"), new Vector2(22, 26), "b", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/imp2R"), new Vector2(20, 26), "r", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

            SetView(SpriteView.Front);
            SetAnimation(0);

            hitSound = Content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("Enemies/Sounds/imp");

            SetShadowProperties(new Vector2(Width / 20.0f), new Vector2(0.0f, Height / 2.0f));
        }


        /// <summary>
        /// Initialise.
        /// </summary>
        public override void Initialise(Area area, Section section)
        {
            // The base runs first, so the speed, health, gibs and immunities below override
            // whatever it sets.
            base.Initialise(area, section);

            speed = 0.15f;

            Health = 1;
            SetGibType(GibType.Red, 1, 3, true);

            ImmuneEffects = new StatusEffects(false, true, false);
        }


        /// <summary>
        /// Kill.
        /// </summary>
        public override void Kill(Vector2 direction)
        {
            // The sound plays at the spot where it dies, before base.Kill runs.
            XNSound.Play(hitSound, 1f, 0f, Position, Area.Camera.Position);
            base.Kill(direction);
        }


        /// <summary>
        /// Update.
        /// </summary>
        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);

            //Active behaviour.
            if (State == EnemyState.Active && HasControl)
            {
                // Scurry at the player when close, else wander.
                if (Vector2.Distance(Player.PlayerOne.Position, Position) < 300)
                {
                    // The angle toward the player is offset each frame by a random value in ±0.5
                    // radians, about ±29°, so the path zigzags instead of running straight.
                    direction = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(Player.GetDirection(Position)) +
                                     XNMath.RandomBetween(-0.5f, 0.5f));
                    Move(direction * speed * elapsed.Milliseconds);
                }
                else
                {
                    Wander(elapsed);
                }
            }
        }

        #endregion
    }
}
