/*
 * An enemy that heads for the item of the wild chest's first active node and flees when the player
 * comes close. Each Update moves it toward that item with a random wobble in heading, until the
 * player is within 75 units. It then runs straight away from the player and keeps running until
 * the distance is 150 or more. The constructor loads the four directional animations and the death
 * sound. Initialise resets the per-spawn stats, and Kill plays the sound before the base kill
 * runs.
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
    public class Imp2 : Enemy
    {
        #region Declarations

        /// <summary>
        /// Recomputed each frame before it is used in Move, so it carries nothing from one frame to
        /// the next.
        /// </summary>
        Vector2 direction;
        float speed;
        /// <summary>
        /// Gives two thresholds: fleeing starts at 75 units or less and stops only at 150 or more,
        /// so the imp does not flicker between modes near one distance.
        /// </summary>
        bool flee;
        Microsoft.Xna.Framework.Audio.SoundEffect hitSound;

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public Imp2()
        {
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/imp2F"), new Vector2(22, 26), "f", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/imp2R"), new Vector2(20, 26), "l", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/imp2B"), new Vector2(22, 26), "b", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/imp2R"), new Vector2(20, 26), "r", 0.05f, XNAnimationFrameDirection.RIGHT, true));
            // Left and Right share the imp2R sheet, so only Left is mirrored.
            GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

            SetView(SpriteView.Front);
            SetAnimation(0);

            hitSound = Content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("Enemies/Sounds/imp");

            // The shadow width scales with the sprite width, and the offset puts the shadow half a
            // sprite height below the position.
            SetShadowProperties(new Vector2(Width / 20.0f), new Vector2(0.0f, Height / 2.0f));            
        }


        /// <summary>
        /// Initialise.
        /// </summary>
        public override void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);

            // We want it a bit faster.
            speed = 0.2f;

            // Die quickly.
            Health = 1;
            SetGibType(GibType.Red, 1, 3, true);

            ImmuneEffects = new StatusEffects(false, true, false);

            // The imp does no damage().
            DoesDamageOnContact = false;

            // Fleeing the player.
            flee = false;
        }


        /// <summary>
        /// Kill.
        /// </summary>
        public override void Kill(Vector2 direction)
        {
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
                float distance = Vector2.Distance(Player.PlayerOne.Position, Position);

                // Move away from player is close.
                if (flee)
                {
                    // Negated player direction, so the imp moves straight away from the player
                    // with no random wobble.
                    direction = -Player.GetDirection(Position);
                    // The step is direction times 0.2 per elapsed millisecond, so a 16 ms frame
                    // moves about 3.2 units. elapsed.Milliseconds is only the millisecond part of
                    // the TimeSpan.
                    Move(direction * speed * elapsed.Milliseconds);
                    if (distance >= 150)
                        flee = false;
                }
                else
                {
                    // Move towards the chest.
                    if (distance <= 75.0f)
                    {
                        // Only the flag changes here, so fleeing movement starts on the next
                        // Update.
                        flee = true;
                    }
                    else
                    {
                        // Takes the angle toward the chest item, adds a random offset of up to
                        // ±0.5 radians each frame, and turns it back into a direction. ActiveNodes
                        // must hold at least one entry.
                        direction = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(
                                         XNMath.GetDirection(Position, Area.WildChest.ActiveNodes[0].Item.Position)) +
                                         XNMath.RandomBetween(-0.5f, 0.5f));
                        Move(direction * speed * elapsed.Milliseconds);
                    }
                }
            }
        }

        #endregion
    }
}
