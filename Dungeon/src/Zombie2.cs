/*
 * A zombie that cycles through appearing, walking and hiding. Animation index 0 is the rise, 1 is
 * the hide and 2 is the walk, chosen per view by the order of the AddAnimation calls. While
 * appearing or hidden it is Inactive. Once the rise animation reaches its last frame it becomes
 * Active and walks. When walking it follows the player within 200 units and otherwise wanders and
 * groans, and it sprays blood every 0.1 seconds. After HideAtTime it plays the hide animation and
 * stays hidden for 5 seconds, wandering once that animation has ended. It then rises again. The
 * hideTime field times both the walking and hidden stretches and is reset at each switch.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using XN;

namespace Dungeon
{
    /// <summary>
    /// A zombie.
    /// </summary>
    public class Zombie2 : Enemy
    {
        #region Declarations

        /// <summary>
        /// Units moved per elapsed millisecond while following the player.
        /// </summary>
        float speed;

        Vector2 direction;

        /// <summary>
        /// At most one of appear and hidden is true; when both are false the walking logic runs.
        /// </summary>
        bool appear;
        bool hidden;

        /// <summary>
        /// Counts up during the walking phase toward HideAtTime and during the hidden phase toward
        /// 5 seconds.
        /// </summary>
        TimeSpan hideTime;
        /// <summary>
        /// Walking time before the next hide: 3–6 seconds after Initialise, then 5–15 seconds after
        /// each hide.
        /// </summary>
        TimeSpan HideAtTime;

        /// <summary>
        /// We use this to add blood spurts.
        /// </summary>
        TimeSpan addParticlesTime;

        XNParticleSystem spurt;

        /// <summary>
        /// Sound instances are kept so the PlayIfFinished calls do not start a sound over one still
        /// playing.
        /// </summary>
        SoundEffectInstance hitSoundI;
        SoundEffectInstance groanSoundI;
        SoundEffectInstance attackSoundI;
        /// <summary>
        /// Countdown to the next groan; it only runs while the zombie is wandering.
        /// </summary>
        TimeSpan groanTime;
        /// <summary>
        /// Makes the attack sound play once each time the player comes within 200 units; it is
        /// cleared when the player leaves that range.
        /// </summary>
        bool playedAttackSound;

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public Zombie2()
        {
            // The rise animations become index 0 in each view and do not loop.
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie2appear"), new Vector2(33, 38), "fa", 0.2f, XNAnimationFrameDirection.RIGHT, false));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie2appear"), new Vector2(33, 38), "la", 0.2f, XNAnimationFrameDirection.RIGHT, false));
            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie2appear"), new Vector2(33, 38), "ba", 0.2f, XNAnimationFrameDirection.RIGHT, false));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie2appear"), new Vector2(33, 38), "ra", 0.2f, XNAnimationFrameDirection.RIGHT, false));
            // The rise and hide sets mirror Right, while the walk sets mirror Left.
            GetAnimation(SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

            // The hide animations become index 1 and do not loop.
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie2hide"), new Vector2(33, 38), "fh", 0.2f, XNAnimationFrameDirection.RIGHT, false));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie2hide"), new Vector2(33, 38), "lh", 0.2f, XNAnimationFrameDirection.RIGHT, false));
            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie2hide"), new Vector2(33, 38), "bh", 0.2f, XNAnimationFrameDirection.RIGHT, false));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie2hide"), new Vector2(33, 38), "rh", 0.2f, XNAnimationFrameDirection.RIGHT, false));
            GetAnimation(SpriteView.Right, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

            // Next(2) returns 0 or 1, so each zombie picks one of two walk sheets with even
            // chances. The choice is made only here, so it lasts for the life of the object.
            if (XNMath.Random.Next(2) == 1)
            {
                AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie2front"), new Vector2(33, 50), "f", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie2right"), new Vector2(38, 52), "l", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie2back"), new Vector2(34, 45), "b", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie2right"), new Vector2(38, 52), "r", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                // Both walk sets use a right-facing sheet for Left and Right, so Left is mirrored.
                GetAnimation(SpriteView.Left, 2).SpriteEffect = SpriteEffects.FlipHorizontally;
            }
            else
            {
                AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie2front2"), new Vector2(34, 45), "f", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie2right2"), new Vector2(42, 52), "l", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie2back2"), new Vector2(31, 46), "b", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/zombie2right2"), new Vector2(42, 52), "r", 0.1f, XNAnimationFrameDirection.RIGHT, true));
                GetAnimation(SpriteView.Left, 2).SpriteEffect = SpriteEffects.FlipHorizontally;
            }

            SetView(SpriteView.Front);
            SetAnimation(0);
            
            // Room for 50 effects; the system is created once and cleared in each Initialise.
            spurt = new ParticleZombieBlood(Content.Load<Texture2D>("Particles/explosion"), 50);
            spurt.SortLevel = 2;
        }


        /// <summary>
        /// Initialise.
        /// </summary>
        public override void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);

            // Random offset within about a third of the section size, in integer steps with an
            // exclusive upper bound. A section 90 wide gives an X offset from -30 to 29.
            Position = section.Position + new Vector2(XNMath.Random.Next(-section.Width / 3, section.Width / 3), XNMath.Random.Next(-section.Height / 3, section.Height / 3));
            Scale = new Vector2(1.2f);
            speed = 0.03f;
            Health = 10;
            appear = true;
            hidden = false;
            hideTime = TimeSpan.Zero;
            HideAtTime = TimeSpan.FromSeconds(XNMath.RandomBetween(3.0f, 6.0f));
            addParticlesTime = TimeSpan.Zero;
            // Stays Inactive until the rise animation ends in Update.
            State = EnemyState.Inactive;
            Score = 1;
            SetStatusEffects(new StatusEffects(false, true, false), true);
            ImmuneEffects = new StatusEffects(false, false, false);
            
            SetAnimation(0);
            // The rise starts at 0.3 seconds per frame; Update changes this to 0.2 at frame 2, so
            // the first frames play more slowly.
            Play(true);
            CurrentAnimation.FrameTime = 0.3f;

            // The first groan comes after 0.5–3 seconds.
            groanTime = TimeSpan.FromSeconds(XNMath.RandomBetween(0.5f, 3.0f));
            playedAttackSound = false;

            spurt.Clear();

            SetShadowProperties(new Vector2(Width / 20.0f), new Vector2(0.0f, Height / 2.0f));
        }
               

        /// <summary>
        /// Update.
        /// </summary>
        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);

            if (appear)
            {
                //Reset frame time.
                if (AnimationController.FrameIndex == 2)
                    CurrentAnimation.FrameTime = 0.2f;

                // On reaching the last rise frame it switches to the looping walk animation and
                // becomes Active.
                if (AnimationController.FrameIndex == CurrentAnimation.FrameCount - 1)
                {
                    SetAnimation(2);
                    Play(true);
                    appear = false;
                    State = EnemyState.Active;
                }
            }

            else if (hidden)
            {
                // Hide for five seconds.
                hideTime += elapsed;
                // After 5 hidden seconds it goes back to the rise animation at 0.3 seconds per
                // frame, so the whole appear sequence repeats.
                if (hideTime.TotalSeconds >= 5.0f)
                {
                    hideTime = TimeSpan.Zero;
                    SetAnimation(0);
                    Play(true);
                    CurrentAnimation.FrameTime = 0.3f;
                    hidden = false;
                    appear = true;
                }
                else if (AnimationController.FrameIndex == CurrentAnimation.FrameCount - 1)
                {
                    // Move around.
                    Wander(TimeSpan.FromMilliseconds(elapsed.Milliseconds * 3));
                }
            }

            else if (State == EnemyState.Active && HasControl)
            {
                // This branch runs only when neither appear nor hidden is set.
                float distance = Vector2.Distance(Player.PlayerOne.Position, Position);
                direction = Player.GetDirection(Position);

                // Track player.
                if (distance < 200)
                {
                    // At 0.03 per millisecond, a 16 ms frame moves 0.48 units toward the player.
                    Move(direction * (speed * elapsed.Milliseconds));

                    // Play attack sound.
                    if (!playedAttackSound)
                    {
                        attackSoundI = XNSound.PlayVariantIfFinished(attackSoundI, "zombie2attack", 0.5f,
                            XNMath.RandomBetween(0.5f, 0.6f), Position, Area.Camera.Position);
                        playedAttackSound = true;
                    }
                }
                else
                {
                    Wander(elapsed);

                    // Play groan sound.
                    groanTime -= elapsed;
                    // The groan timer counts down only in this wander branch, so it pauses while
                    // the zombie follows the player.
                    if (groanTime.TotalSeconds <= 0.0f)
                    {
                        groanSoundI = XNSound.PlayVariantIfFinished(groanSoundI, "zombie2groan", 0.5f,
                            XNMath.RandomBetween(0.5f, 0.6f), Position, Area.Camera.Position);
                        // Later groans come every 2–5 seconds.
                        groanTime = TimeSpan.FromSeconds(XNMath.RandomBetween(2.0f, 5.0f));
                    }

                    playedAttackSound = false;
                }

                // hideTime grows whether the zombie is following or wandering, so a zombie chasing
                // the player will still hide.
                hideTime += elapsed;

                // Hide (but keep animating)
                if (hideTime.TotalSeconds >= HideAtTime.TotalSeconds)
                {
                    hideTime = TimeSpan.Zero;
                    HideAtTime = TimeSpan.FromSeconds(XNMath.RandomBetween(5.0f, 15.0f));
                    SetAnimation(1);
                    Play(true);
                    hidden = true;
                    // Inactive while hidden; Update takes the hidden branch on following frames.
                    State = EnemyState.Inactive;
                }

                // Add blood every now and then.
                addParticlesTime += elapsed;
                // Checked each frame against 0.1 seconds, so blood is added at most once per frame
                // and about ten times a second.
                if (addParticlesTime.TotalSeconds > 0.1)
                {
                    Vector2 position = new Vector2();
                    float minAngle = 0.0f;
                    float maxAngle = 0.0f;

                    // Front and Back views spray from 15 units left or right of centre, picked at
                    // random. The left side spans 3π/2 ±0.5 radians (about 4.21 to 5.21), and the
                    // right side spans π/2 ±0.5 radians. Side views spray from near the centre
                    // across π ±1 radian.
                    switch (View)
                    {
                        case SpriteView.Front:
                        case SpriteView.Back:
                            if (XNMath.Random.Next(2) == 1)
                            {
                                position = new Vector2(Position.X - 15.0f, Position.Y + 10.0f);
                                minAngle = MathHelper.Pi + MathHelper.PiOver2 - 0.5f;
                                maxAngle = MathHelper.Pi + MathHelper.PiOver2 + 0.5f;
                            }
                            else
                            {
                                position = new Vector2(Position.X + 15.0f, Position.Y + 10.0f);
                                minAngle = MathHelper.PiOver2 - 0.5f;
                                maxAngle = MathHelper.PiOver2 + 0.5f;
                            }
                            break;
                        case SpriteView.Left:
                        case SpriteView.Right:
                            position = new Vector2(Position.X, Position.Y + 5.0f);
                            minAngle = MathHelper.Pi - 1.0f;
                            maxAngle = MathHelper.Pi + 1.0f;
                            break;
                    }

                    spurt.Add(position, minAngle, maxAngle);
                    addParticlesTime = TimeSpan.Zero;
                }
            }

            // Particles update in every phase, so spurts already emitted finish even while the
            // zombie rises or hides.
            spurt.Update(elapsed);
        }


        /// <summary>
        /// Hit.
        /// </summary>
        public override HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
        {
            // No hit sound plays while hidden, but the hit is still passed to the base class.
            if (!hidden)
            {
                hitSoundI = XNSound.PlayIfFinished(hitSoundI, "zombie2hit", 0.3f, XNMath.RandomBetween(0.5f, 0.6f), Position, Area.Camera.Position);
            }
            return base.Hit(damage, direction, force, effects);
        }

        
        /// <summary>
        /// Draw.
        /// </summary>
        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            // Blood is drawn before the body in the same batch.
            spurt.Draw(batch);
            base.Draw(elapsed, batch);
        }

        #endregion
    }
}
