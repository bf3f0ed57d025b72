/*
 * Defines an enemy that can rise out of the ground and then chase the player or keep its distance,
 * depending on how close the player is. If infected, it also stops now and then to charge at the
 * player. Initialise must run after construction: it picks the animation set, the status effects
 * and whether the appear phase is played. Update then moves the blob from the appear phase to the
 * active one. In the active phase it checks, in order, a pause, a dash, a chase when the player is
 * poisoned, and otherwise the flee-or-approach logic.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XN;

namespace Dungeon
{
    public class Blob : Enemy
    {
        /// <summary>
        /// Movement rate per millisecond of frame time, multiplied by 2 when fleeing and by 4 when
        /// dashing.
        /// </summary>
        float speed;
        Vector2 direction;
        bool instant;
        bool appear;
        bool infected;
        bool dash;
        bool pause;
        bool flee;
        /// <summary>
        /// Shared timer, reused first for the infected attack countdown, then for the pause and
        /// then for the dash, and reset at each hand-over.
        /// </summary>
        TimeSpan time;

        public Blob()
            : base()
        {
            // Each group of four AddAnimation calls creates one animation index per view, which
            // SetAnimation later selects. Index 0 is the appear animation, 1 the moving one, 2 and
            // 3 their infected forms, and 4 the infected attack. The appear sheets use
            // 70-pixel-tall frames and do not loop.
            AddAnimation(SpriteView.Front,
                    new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blobappear"), new Vector2(51, 70), "fa", 0.1f, XNAnimationFrameDirection.RIGHT, false));
            AddAnimation(SpriteView.Left,
                new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blobappear"), new Vector2(51, 70), "la", 0.1f, XNAnimationFrameDirection.RIGHT, false));
            AddAnimation(SpriteView.Back,
                new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blobappear"), new Vector2(51, 70), "ba", 0.1f, XNAnimationFrameDirection.RIGHT, false));
            AddAnimation(SpriteView.Right,
                new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blobappear"), new Vector2(51, 70), "ra", 0.1f, XNAnimationFrameDirection.RIGHT, false));
            // The Right view of each group is mirrored horizontally.
            GetAnimation(SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

            AddAnimation(SpriteView.Front,
                    new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blob"), new Vector2(51, 55), "f", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Left,
                new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blob"), new Vector2(51, 55), "l", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Back,
                new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blob"), new Vector2(51, 55), "b", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Right,
                new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blob"), new Vector2(51, 55), "r", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            GetAnimation(SpriteView.Right, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

            AddAnimation(SpriteView.Front,
                    new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blobappeari"), new Vector2(51, 70), "fa", 0.1f, XNAnimationFrameDirection.RIGHT, false));
            AddAnimation(SpriteView.Left,
                new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blobappeari"), new Vector2(51, 70), "la", 0.1f, XNAnimationFrameDirection.RIGHT, false));
            AddAnimation(SpriteView.Back,
                new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blobappeari"), new Vector2(51, 70), "ba", 0.1f, XNAnimationFrameDirection.RIGHT, false));
            AddAnimation(SpriteView.Right,
                new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blobappeari"), new Vector2(51, 70), "ra", 0.1f, XNAnimationFrameDirection.RIGHT, false));
            GetAnimation(SpriteView.Right, 2).SpriteEffect = SpriteEffects.FlipHorizontally;

            AddAnimation(SpriteView.Front,
                    new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blobi"), new Vector2(51, 55), "f", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Left,
                new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blobi"), new Vector2(51, 55), "l", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Back,
                new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blobi"), new Vector2(51, 55), "b", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Right,
                new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blobi"), new Vector2(51, 55), "r", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            GetAnimation(SpriteView.Right, 3).SpriteEffect = SpriteEffects.FlipHorizontally;

            AddAnimation(SpriteView.Front,
                    new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blobattacki"), new Vector2(51, 55), "fa", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Left,
                new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blobattacki"), new Vector2(51, 55), "la", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Back,
                new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blobattacki"), new Vector2(51, 55), "ba", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Right,
                new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blobattacki"), new Vector2(51, 55), "ra", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            GetAnimation(SpriteView.Right, 4).SpriteEffect = SpriteEffects.FlipHorizontally;

            SetView(SpriteView.Front);
            SetAnimation(0);

            SetShadowProperties(new Vector2(Width / 20f), new Vector2(0, 27));
        }

        /// <summary>
        /// base.Initialise runs first, then every per-spawn flag and the timer are reset, so the
        /// same object can be initialised again.
        /// </summary>
        public void Initialise(Area area, Section section, bool instant, bool infected)
        {
            base.Initialise(area, section);

            // Random.Next excludes its upper bound, so a section 600 wide gives an x offset from
            // -200 to 199 around the section position.
            Vector2 offset = new Vector2(XNMath.Random.Next(-section.Width / 3, section.Width / 3), XNMath.Random.Next(-section.Height / 3, section.Height / 3));

            Position = section.Position + offset;

            speed = 0.15f;

            Health = 3;

            SetGibType(GibType.Red, 1, 3, true);

            dash = false;
            pause = false;
            flee = false;

            time = TimeSpan.Zero;

            this.infected = infected;

            // Infected blobs carry the second status flag and are not immune to it, while clean
            // blobs are immune to it. Only clean blobs hurt on contact; infected ones instead die
            // when they touch the player (see OnCollision).
            SetStatusEffects(new StatusEffects(false, infected, false), true);
            ImmuneEffects = new StatusEffects(false, !infected, false);
            DoesDamageOnContact = !infected;

            Score = 1;

            this.instant = instant;
            // An instant spawn skips the appear phase and is Active at once with its looping move
            // animation. Otherwise it stays Inactive until Update sees the appear animation end.
            if (instant)
            {
                appear = false;
                State = EnemyState.Active;
                if (infected)
                {
                    SetAnimation(3);
                }
                else
                {
                    SetAnimation(1);
                }
            }
            else
            {
                appear = true;
                State = EnemyState.Inactive;
                if (infected)
                {
                    SetAnimation(2);
                }
                else
                {
                    SetAnimation(0);
                }
                // The appear animation starts slowly at 0.3 s a frame, and Update speeds it up to
                // 0.1 s from frame 3 on.
                CurrentAnimation.FrameTime = 0.3f;
            }

            Play(true);
        }

        public override void Update(TimeSpan elapsed)
        {
            // base.Update runs first, so the frame index checked below is already advanced for
            // this frame.
            base.Update(elapsed);

            if (appear)
            {
                // This assignment repeats on every update while frame 3 is showing, which has no
                // further effect.
                if (AnimationController.FrameIndex == 3)
                {
                    CurrentAnimation.FrameTime = 0.1f;
                }

                // The appear animation does not loop, so reaching its last frame ends the phase:
                // the blob switches to its moving animation and becomes Active.
                if (AnimationController.FrameIndex == CurrentAnimation.FrameCount - 1)
                {
                    if (infected)
                    {
                        SetAnimation(3);
                    }
                    else
                    {
                        SetAnimation(1);
                    }
                    appear = false;
                    State = EnemyState.Active;
                }
            }
            else if (State == EnemyState.Active && HasControl)
            {
                // Only infected blobs reach this branch, because pause is set only by the infected
                // countdown below. After more than 0.5 s the blob fixes its dash direction once,
                // so the dash does not steer towards the player while it runs.
                if (pause)
                {
                    time += elapsed;

                    if (time.TotalSeconds > 0.5)
                    {
                        pause = false;
                        dash = true;

                        time = TimeSpan.Zero;

                        direction = Player.GetDirection(Position);
                    }
                }
                else if (dash)
                {
                    // Milliseconds is the millisecond part of elapsed, from 0 to 999. At 16 ms a
                    // frame the step is the direction times 0.15 × 4 × 16 = 9.6.
                    Move(direction * (speed * 4 * elapsed.Milliseconds));

                    time += elapsed;

                    if (time.TotalSeconds > 0.5)
                    {
                        dash = false;
                        time = TimeSpan.Zero;

                        // After more than 0.5 s of dashing the blob returns to its moving
                        // animation and to the normal logic below.
                        SetAnimation(3);
                    }
                }
                else
                {
                    // When the player is poisoned and can be hurt, the blob walks straight at them
                    // at base speed. Fleeing and the infected countdown are both skipped in this
                    // case.
                    if (Player.PlayerOne.Effects.Poison && !Player.PlayerOne.Invincible)
                    {
                        direction = Player.GetDirection(Position);
                        Move(direction * (speed * elapsed.Milliseconds));
                    }
                    else
                    {
                        // Distance uses a dead band: fleeing starts at 150 or less and ends at 300
                        // or more. From 150 to 200 the blob only turns towards the player, and
                        // above 200 it walks in. For example, at 180 it faces the player without
                        // moving, and at 250 it approaches.
                        float distance = Vector2.Distance(Player.PlayerOne.Position, Position);

                        if (flee)
                        {
                            direction = -Player.GetDirection(Position);
                            Move(direction * (speed * 2 * elapsed.Milliseconds));

                            if (distance >= 300)
                            {
                                flee = false;
                            }
                        }
                        else if (distance <= 150)
                        {
                            // Setting flee here does not move the blob; it starts running on the
                            // next update.
                            flee = true;
                        }
                        else
                        {
                            direction = Player.GetDirection(Position);
                            if (distance >= 200)
                            {
                                Move(direction * (speed * elapsed.Milliseconds));
                            }
                        }

                        // The countdown runs whether the blob is fleeing, waiting or approaching.
                        // Once more than 2 s have passed, the blob shows its attack animation and
                        // enters the pause.
                        if (infected)
                        {
                            time += elapsed;
                            if (time.TotalSeconds > 2)
                            {
                                pause = true;
                                time = TimeSpan.Zero;
                                SetAnimation(4);
                            }
                        }
                    }
                }
            }
        }

        protected override void OnCollision(CollisionType type)
        {
            base.OnCollision(type);

            // Infected blobs deal no contact damage; touching the player kills them, knocked away
            // from the player.
            if (infected && type == CollisionType.Player)
            {
                Kill(-Player.GetDirection(Position));
            }
        }

        public override void Kill(Vector2 direction)
        {
            // Adds nothing to Enemy.Kill.
            base.Kill(direction);
        }
    }
}
