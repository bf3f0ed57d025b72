using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    /// <summary>
    /// An enemy which like the blob but acts like a virus infecting the dungeon
    /// </summary>
    public class Blob2 : Enemy
    {
        #region FIELDS

        //movement speed of blob
        private float speed;

        //direction the blob is moving
        private Vector2 direction;

        //whether the blob is appearing or not
        private bool appear;

        //whether the blob is pausing (after being hit)
        private bool pause;

        //the amount of time the blob has been paused
        private TimeSpan pauseTime;

        //blob hit sound effect
        private SoundEffectInstance hitSoundI;

        #endregion

        #region INITIALISATION METHODS

        /// <summary>
        /// Creates an instance of Blob2
        /// </summary>
        public Blob2()
        {

            // Animation sets are numbered in the order they are added: 0 appear, 1 normal. The
            // SetAnimation calls below depend on that order.
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/blob2appear"), new Vector2(57, 78),
                "fa", 0.1f, XNAnimationFrameDirection.RIGHT, false));

            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/blob2appear"), new Vector2(57, 78),
                "la", 0.1f, XNAnimationFrameDirection.RIGHT, false));

            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/blob2appear"), new Vector2(57, 78),
                "ba", 0.1f, XNAnimationFrameDirection.RIGHT, false));

            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/blob2appear"), new Vector2(57, 78),
                "ra", 0.1f, XNAnimationFrameDirection.RIGHT, false));

            GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/blob2"), new Vector2(59, 63),
                "f", 0.1f, XNAnimationFrameDirection.RIGHT, true));

            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/blob2"), new Vector2(59, 63),
                "l", 0.1f, XNAnimationFrameDirection.RIGHT, true));

            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/blob2"), new Vector2(59, 63),
                "b", 0.1f, XNAnimationFrameDirection.RIGHT, true));

            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/blob2"), new Vector2(59, 63),
                "r", 0.1f, XNAnimationFrameDirection.RIGHT, true));

            GetAnimation(SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

            //set inital view and animation
            SetView(SpriteView.Front);
            SetAnimation(0);

            //set shadow properties
            SetShadowProperties(new Vector2(this.Width / 20f), new Vector2(0, 34));
        }

        /// <summary>
        /// Initalises the enemy to start
        /// </summary>
        /// <param name="area">the area the enemy is in</param>
        /// <param name="section">the section the enemy is in</param>
        public override void Initialise(Area area, Section section)
        {
            //call base initialise
            base.Initialise(area, section);


            //set inital position
            Vector2 offset = new Vector2(XNMath.Random.Next(-section.Width / 3, section.Width / 3), XNMath.Random.Next(-section.Height / 3, section.Height / 3));
            Position = section.Position + offset;

            //set attributes
            speed = 0.15f;
            // This blob is bigger than the basic one, has three times its health, and is worth
            // twice its score.
            Health = 9;

            SetGibType(GibType.Red, 2.0f, 4.0f, true);

            // Immune to the second status effect, so that effect never applies to this blob.
            ImmuneEffects = new StatusEffects(false, true, false);

            Scale = new Vector2(1.25f);
            appear = true;
            pause = false;
            pauseTime = TimeSpan.Zero;
            // The blob stays inactive until Update sees the last frame of the appear animation.
            State = EnemyState.Inactive;

            Score = 2;

            SetAnimation(0);
            Play(true);
            // FrameTime applies to the current animation, so it is set after SetAnimation(0). The
            // appear animation starts at 0.3 s per frame and speeds up to 0.1 s from frame 3.
            CurrentAnimation.FrameTime = 0.3f;
        }

        #endregion

        #region UPDATE METHODS

        /// <summary>
        /// Updates the Blob2 Enemy
        /// </summary>
        /// <param name="elapsed"></param>
        public override void Update(TimeSpan elapsed)
        {
            //call base update
            base.Update(elapsed);

            if (appear)
            {
                //if blob is appearing from the ground
                if (AnimationController.FrameIndex == 3)
                {                    
                    CurrentAnimation.FrameTime = 0.1f;
                }

                if (AnimationController.FrameIndex == CurrentAnimation.FrameCount - 1)
                {
                    //once appeared, set animation to standard state and change boolean
                    SetAnimation(1);
                    appear = false;

                    State = EnemyState.Active;
                }
            }
            else if (State == EnemyState.Active&& HasControl)
            {
                if (pause)
                {
                    //if pausing, pass the pause time and continue
                    pauseTime += elapsed;
                    // Any hit after appearing stops movement for 0.3 s. A hit during a pause sets
                    // pause again but does not reset pauseTime, so the pause is not extended.
                    if (pauseTime.TotalSeconds > 0.3f)
                    {
                        pause = false;
                        pauseTime = TimeSpan.Zero;
                    }
                }
                else
                {
                    //move towards player if not paused
                    direction = Player.GetDirection(Position);
                    // elapsed.Milliseconds is only the millisecond part of the frame time. A 16 ms
                    // frame moves the blob 2.4 units.
                    Move(direction * (speed * elapsed.Milliseconds));
                }
            }                 
        }

        /// <summary>
        /// A method that is called if the enemy is hit
        /// </summary>
        /// <param name="damage">the damage amount to inflict on the enemy</param>
        /// <param name="direction">the direction of the hit</param>
        /// <param name="force">the amount of force to affect the enemy with the hit</param>
        /// <returns>the result of the hit</returns>
        public override HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
        {
            //play sound
            if (damage > 0)
            {
                // Only hits that deal damage make a sound.
                hitSoundI = XNSound.PlayIfFinished(hitSoundI, "blob2hit", 0.5f, XNMath.RandomBetween(-0.1f, 0.1f), Position, Area.Camera.Position);
            }

            //if blob is appearing
            if (appear)
            {
                //no knockback while appearing
                return base.Hit(damage, direction, 0, effects);
            }
            else
            {
                //pause if normal blob
                pause = true;
                // While the blob is appearing, hits neither knock it back nor pause it, so it
                // moves as soon as it becomes active.
                return base.Hit(damage, direction, force, effects);
            }
        }

        /// <summary>
        /// A method that is called when the enemy has died
        /// </summary>
        public override void Kill(Vector2 direction)
        {
            //call base kill
            base.Kill(direction);
        }


        #endregion
    }
}
