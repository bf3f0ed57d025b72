/*
 * Drives a large blob enemy through a fixed behaviour cycle: a one-shot appear animation, then
 * repeating rounds of walking toward the following companion chest or the player, fleeing when the
 * player comes within 150 units, pausing, and dashing. Initialise places the blob, resets its
 * state and starts the appear animation. Update then advances the cycle each frame using a few
 * flags and one shared timer. Animation indices follow the order of AddAnimation calls in the
 * constructor: 0 is appear, 1 is idle, 2 is attack. OnCollision kills the blob on contact with the
 * player, or on any other collision while it is dashing.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using XN;

namespace Dungeon
{
    public class Blob4 : Enemy
    {
        #region Fields

        /// <summary>
        /// Movement per millisecond, since Move receives speed times elapsed milliseconds: at 0.15
        /// a 16 ms frame walks 2.4 units, and a dash at four times speed covers 9.6.
        /// </summary>
        float speed;

        /// <summary>
        /// Unit movement direction; during a dash it stays fixed at the value picked when the pause
        /// ends, so the dash does not home in.
        /// </summary>
        Vector2 direction;
        /// <summary>
        /// appear holds the blob inactive until its appear animation finishes; pause, dash and flee
        /// select the branch taken in Update, with pause and dash checked before flee.
        /// </summary>
        bool appear;
        bool dash;
        bool pause;
        bool flee;

        TimeSpan pauseTime;
        /// <summary>
        /// One timer shared by the walk, pause and dash phases; every phase change resets it to
        /// zero, so it only measures time spent in the current phase.
        /// </summary>
        TimeSpan dashTime;

        #endregion


        #region Constructors ………………………………………………………………………………………………………………………………………………………

        /// <summary>
        /// Initializes a new instance of the Blob4 class
        /// Blob4 is a big blob that follows the player, flees when too close and dashes
        /// </summary>
        public Blob4()
            : base()
        {
            // Load Content -------------------------------------------------------------------------------------
            
            // appearing animation
            AddAnimation
            (
                    SpriteView.Front,
                    new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blob4appear"), new Vector2(51, 70), "fa", 0.1f, XNAnimationFrameDirection.DOWN, false)
            );
            AddAnimation
            (
                SpriteView.Left,
                new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blob4appear"), new Vector2(51, 70), "la", 0.1f, XNAnimationFrameDirection.DOWN, false)
            );
            AddAnimation
            (
                SpriteView.Back,
                new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blob4appear"), new Vector2(51, 70), "ba", 0.1f, XNAnimationFrameDirection.DOWN, false)
            );
            AddAnimation
            (
                    SpriteView.Right,
                    new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blob4appear"), new Vector2(51, 70), "ra", 0.1f, XNAnimationFrameDirection.DOWN, false)
            );
            // Right-facing frames are mirrored when drawn; index 0 within this view is the appear
            // animation.
            GetAnimation(SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

            // idle
            AddAnimation
            (
                 SpriteView.Front,
                 new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blob4"), new Vector2(51, 55), "f", 0.1f, XNAnimationFrameDirection.DOWN, true)
            );
            AddAnimation
            (
                 SpriteView.Left,
                 new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blob4"), new Vector2(51, 55), "l", 0.1f, XNAnimationFrameDirection.DOWN, true)
            );
            AddAnimation
            (
                SpriteView.Back,
                new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blob4"), new Vector2(51, 55), "b", 0.1f, XNAnimationFrameDirection.DOWN, true)
            );
            AddAnimation
            (
                    SpriteView.Right,
                    new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blob4"), new Vector2(51, 55), "r", 0.1f, XNAnimationFrameDirection.DOWN, true)
            );
            GetAnimation(SpriteView.Right, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

            // attack
            AddAnimation
            (
                 SpriteView.Front,
                 new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blob4attack"), new Vector2(51, 55), "fa", 0.1f, XNAnimationFrameDirection.DOWN, true)
            );
            AddAnimation
            (
                 SpriteView.Left,
                 new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blob4attack"), new Vector2(51, 55), "la", 0.1f, XNAnimationFrameDirection.DOWN, true)
            );
            AddAnimation
            (
                SpriteView.Back,
                new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blob4attack"), new Vector2(51, 55), "ba", 0.1f, XNAnimationFrameDirection.DOWN, true)
            );
            AddAnimation
            (
                    SpriteView.Right,
                    new XNAnimation(Content.Load<Texture2D>(@"Enemies/Textures/blob4attack"), new Vector2(51, 55), "ra", 0.1f, XNAnimationFrameDirection.DOWN, true)
            );
            GetAnimation(SpriteView.Right, 2).SpriteEffect = SpriteEffects.FlipHorizontally;

            // init --------------------------------------------------------------------------------------------
            SetView(SpriteView.Front);
            // Starts on the appear animation, which is the only one added without looping, so it
            // stops on its last frame.
            SetAnimation(0);

            // Shadow size scales with the sprite width (Width / 20), and the shadow sits 27 units
            // below the sprite.
            SetShadowProperties(new Vector2(Width / 20f), new Vector2(0, 27));
        }
        #endregion


        #region Initialize ………………………………………………………………………………………………………………………………………………………

        /// <summary>
        /// Resets every phase flag and timer, so calling it again restarts the blob from the appear
        /// animation.
        /// </summary>
        public void Initialise(Area area, Section section)
        {

            base.Initialise(area, section);

            // random position in section
            Vector2 offset = new Vector2(XNMath.Random.Next(-section.Width / 3, section.Width / 3), XNMath.Random.Next(-section.Height / 3, section.Height / 3));
            // Random.Next excludes its upper bound, so for a section 300 wide the X offset falls
            // between -100 and 99 around section.Position.
            Position = section.Position + offset;
            
            speed = 0.15f;
            Health = 3;
            SetGibType(GibType.Red, 1, 3, true);
            dash = false;
            pause = false;
            flee = false;
            pauseTime = TimeSpan.Zero;
            dashTime = TimeSpan.Zero;

            // status
            SetStatusEffects(new StatusEffects(false, false, false), true);
            ImmuneEffects = new StatusEffects(false, true, false);

            // The blob deals no contact damage; touching the player kills the blob instead,
            // through OnCollision.
            DoesDamageOnContact = false;

            // start appar animation
            appear = true;
            // Kept Inactive while appearing; Update sets it to Active only once the last appear
            // frame is reached, and the walk, pause and dash logic runs only while Active.
            State = EnemyState.Inactive;

            SetAnimation(0);
            Play(true);
        }
        #endregion


        #region Update ………………………………………………………………………………………………………………………………………………………

        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);

            // appear
            if (appear)
            {
                // Waits for the final frame of the non-looping appear animation, whose index is
                // FrameCount - 1.
                if (AnimationController.FrameIndex == CurrentAnimation.FrameCount - 1)
                {
                    SetAnimation(1);
                    appear = false;
                    State = EnemyState.Active;
                }
            }

            // normal
            else if (State == EnemyState.Active && HasControl)
            {
                if (pause)
                {
                    // Pause phase: the blob stands still on the attack animation. After 0.5 s the
                    // dash direction is locked toward the chest if it is following the player,
                    // otherwise toward the player.
                    dashTime += elapsed;
                    if (dashTime.TotalSeconds > 0.5)
                    {
                        pause = false;
                        dash = true;
                        dashTime = TimeSpan.Zero;
                        if (Player.PlayerOne.ChestIsFollowing)
                            direction = XNMath.GetDirection(Position, Player.PlayerOne.Chest.Position);
                        else
                            direction = Player.GetDirection(Position);
                    }
                }
                else if (dash)
                {
                    // Dash phase: the blob moves at four times walking speed along the locked
                    // direction for 0.5 s, then returns to idle.
                    Move(direction * (speed * 4 * elapsed.Milliseconds));
                    dashTime += elapsed;
                    if (dashTime.TotalSeconds > 0.5)
                    {
                        dash = false;
                        dashTime = TimeSpan.Zero;
                        SetAnimation(1);
                    }
                    // Striking the following chest during a dash detaches it and has the area
                    // respawn it in the blob's own section. The blob is then killed with the
                    // reverse of its dash direction.
                    if (Player.PlayerOne.ChestIsFollowing && XNMath.CirclesIntersect(BoundingCircle(), Player.PlayerOne.Chest.BoundingCircle()))
                    {
                        Player.PlayerOne.ChestIsFollowing = false;
                        Area.SpawnCompanionChest(Section, Section);
                        Kill(-direction);
                    }
                }
                else
                {
                    // Walk phase: fleeing starts at 150 units or closer and stops only at 300 or
                    // more, so the blob does not flip state every frame around one threshold. For
                    // example, at 200 units a fleeing blob keeps fleeing, while a walking blob
                    // keeps approaching.
                    float distanceFromPlayer = Vector2.Distance(Player.PlayerOne.Position, Position);

                    // flee
                    if (flee)
                    {
                        // Flees directly away from the player, even when the chest is following.
                        direction = -Player.GetDirection(Position);
                        Move(direction * speed * elapsed.Milliseconds);
                        if (distanceFromPlayer >= 300)
                            flee = false;
                    }

                    else
                    {
                        if (distanceFromPlayer <= 150)
                            flee = true;

                        else
                        {
                            // normal walk
                            if (Player.PlayerOne.ChestIsFollowing)
                                direction = XNMath.GetDirection(Position, Player.PlayerOne.Chest.Position);
                            else
                                direction = Player.GetDirection(Position);
                            Move(direction * (speed * elapsed.Milliseconds));
                        }
                    }

                    // time it does idle
                    dashTime += elapsed;
                    // The 2 s count runs while walking or fleeing, so a fleeing blob can still
                    // stop and dash. flee stays set through the pause and dash, so the blob
                    // resumes fleeing afterwards until it is 300 units away.
                    if (dashTime.TotalSeconds > 2)
                    {
                        pause = true;
                        dashTime = TimeSpan.Zero;
                        SetAnimation(2);
                    }
                }
            }
        }


        #endregion


        #region Methods (Collision)

        protected override void OnCollision(CollisionType type)
        {
            base.OnCollision(type);

            // hit player
            if (type == CollisionType.Player)
            {
                // Contact with the player kills the blob, passing the direction that points from
                // the player toward the blob.
                Kill(-Player.GetDirection(Position));
            }
                // hit object
            else if (dash)
            {
                    // Any other collision kills the blob only while it is dashing; bumping into
                    // things while walking has no effect.
                    Kill(-direction);
            }
        }
        #endregion
    }
}
