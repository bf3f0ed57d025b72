/*
 * A heavy enemy that wanders until the player comes within 500 units, then chases with rising
 * speed. After 1.5 s of chasing it locks its direction and charges in a straight line. Update
 * drives the moves and OnCollision ends them: the charge runs until a collision of a type other
 * than player, container or enemy. That collision knocks the sloth back and leaves it dazed for 2
 * s, after which it stomps and returns to walking. The charging and dazed flags, shared by Update,
 * OnCollision, SetView, Hit and Draw, decide which of the three animation sets shows and whether
 * the facing can change.
 */
using System;
using System.Linq;
using XN;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Dungeon
{
    public class Sloth : Enemy
    {
        /// <summary>
        /// Set on each chase update and left unchanged during a charge, so a charge follows the
        /// last chase direction.
        /// </summary>
        Vector2 direction;
        float speed;
        /// <summary>
        /// Charge speed in units per millisecond, more than the chase cap of 0.2.
        /// </summary>
        float chargeSpeed;
        XNParticleSystem stompParticles;

        bool charging;
        bool dazed;
        /// <summary>
        /// Shared timer: it counts chase time toward a charge and, while dazed, time toward
        /// recovery. Each use resets it when its threshold is reached.
        /// </summary>
        TimeSpan time;
        XNSprite dazedSprite;

        SoundEffect hitWallSound;
        SoundEffect chargeSound;
        SoundEffect stompSound;
        /// <summary>
        /// Keeps the current hit sound instance so that PlayIfFinished can avoid starting
        /// overlapping copies.
        /// </summary>
        SoundEffectInstance hitSoundI;

        public Sloth()
        {
            // Set 0 is walking, set 1 charging with a 0.05 s frame time, and set 2 dazed; the left
            // view mirrors the right texture in each set.
            AddAnimation(XN4DirectionSprite.SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/slothfront"), new Vector2(63f, 68f), "f", 0.2f));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/slothright"), new Vector2(63f, 68f), "l", 0.2f));
            AddAnimation(XN4DirectionSprite.SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/slothback"), new Vector2(63f, 68f), "b", 0.2f));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/slothright"), new Vector2(63f, 68f), "r", 0.2f));
            GetAnimation(XN4DirectionSprite.SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

            AddAnimation(XN4DirectionSprite.SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/slothchargefront"), new Vector2(63f, 68f), "fc", 0.05f));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/slothchargeright"), new Vector2(63f, 68f), "lc", 0.05f));
            AddAnimation(XN4DirectionSprite.SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/slothchargeback"), new Vector2(63f, 68f), "bc", 0.05f));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/slothchargeright"), new Vector2(63f, 68f), "rc", 0.05f));
            GetAnimation(XN4DirectionSprite.SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

            AddAnimation(XN4DirectionSprite.SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/slothdazedfront"), new Vector2(63f, 68f), "fd", 0.2f));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/slothdazedright"), new Vector2(63f, 68f), "ld", 0.2f));
            AddAnimation(XN4DirectionSprite.SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/slothdazedback"), new Vector2(63f, 68f), "bd", 0.2f));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/slothdazedright"), new Vector2(63f, 68f), "rd", 0.2f));
            GetAnimation(XN4DirectionSprite.SpriteView.Left, 2).SpriteEffect = SpriteEffects.FlipHorizontally;

            Scale = new Vector2(2f);

            SetView(XN4DirectionSprite.SpriteView.Front);
            SetAnimation(0);

            dazedSprite = new XNSprite(Content.Load<Texture2D>("Player/dazed"));
            dazedSprite.SortLevel = 2;

            // Holds a single shockwave.
            stompParticles = new ParticleShockwave(Content.Load<Texture2D>("Particles/explosion"), 1);
            stompParticles.SortLevel = 6;

            SetShadowProperties(new Vector2(4f), new Vector2(0f, Height / 2));

            hitWallSound = Content.Load<SoundEffect>("Enemies/Sounds/slothhitwall");
            chargeSound = Content.Load<SoundEffect>("Enemies/Sounds/slothcharge");
            stompSound = Content.Load<SoundEffect>("Sounds/slam");
        }

        public override void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);

            SetAnimation(0);
            // Speed and health are reset here rather than in the constructor, so a reused instance
            // starts fresh each time it is initialised.
            Health = 120;
            speed = 0.05f;
            chargeSpeed = 0.3f;
            Play(true);
            stompParticles.Clear();
            ImmuneEffects = new StatusEffects(true, true, true);
            charging = false;
            dazed = false;
            time = TimeSpan.Zero;
        }

        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);

            // All behaviour also waits on HasControl, so while control is lost the sloth neither
            // moves nor counts down its daze.
            if (State == EnemyState.Active && HasControl)
            {
                if (dazed)
                {
                    time += elapsed;
                    // After 2 s dazed it recovers with a stomp that reaches the player within 200
                    // units of a point a third of its height below its centre.
                    if (time.TotalSeconds >= 2)
                    {
                        SetAnimation(0);
                        
                        Vector2 stompLocation = new Vector2(Position.X, Position.Y + Height / 3);
                        if (Vector2.Distance(stompLocation, Player.PlayerOne.Position) <= 200f)
                        {
                            Player.PlayerOne.SetStatusEffects(new StatusEffects(false, false, true), XNMath.GetDirection(Position, Player.PlayerOne.Position));
                        }
                        stompParticles.Add(stompLocation, Color.White, Color.Black);
                        // This puts the frame origin back at the walking value, half the texture
                        // height plus 10.
                        CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, CurrentAnimation.Texture.Height / 2 + 10);

                        GameplayScreen.Instance.Shake(Player.PlayerOne.PlayerIndex, 10f, TimeSpan.FromMilliseconds(100));
                        XNSound.Play(stompSound, 1.0f, 0.0f, Position, Area.Camera.Position);
                        dazed = false;
                        time = TimeSpan.Zero;
                    }
                    // The stars follow 65 units above the sloth and spin at 10 radians per second.
                    dazedSprite.Position = new Vector2(Position.X, Position.Y - 65);
                    dazedSprite.Rotation += 10f * (float)elapsed.TotalSeconds;
                }
                else if(charging)
                {
                    // A charge is ended only in OnCollision; Update itself never stops it.
                    Move(direction * (chargeSpeed * elapsed.Milliseconds));
                    // Frames 0 and 3 sit 3 units lower on the origin, which gives a stepping bob.
                    // The walk below uses the same rule.
                    if (AnimationController.FrameIndex == 0 || AnimationController.FrameIndex == 3)
                        CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, CurrentAnimation.Texture.Height / 2 + 3);
                    else
                        CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, CurrentAnimation.Texture.Height / 2);
                }
                else
                {
                    float distance = Vector2.Distance(Player.PlayerOne.Position, Position);
                    if (distance < 500f)
                    {
                        CurrentAnimation.FrameTime = 0.1f;
                        direction = Player.GetDirection(Position);
                        Move(direction * (speed * elapsed.Milliseconds));
                        // Speed rises by 0.65 per second up to 0.2; from 0.05 it reaches the cap
                        // after about 0.15 / 0.65 ≈ 0.23 s.
                        speed = MathHelper.Min(speed + 0.65f * (float)elapsed.TotalSeconds, 0.2f);
                        // The timer is not reset when the player leaves range, so chase time from
                        // separate approaches adds up toward the charge.
                        time += elapsed;
                        if (time.TotalSeconds >= 1.5)
                        {
                            SetAnimation(1);
                            charging = true;
                            time = TimeSpan.Zero;
                            XNSound.Play(chargeSound, 1.0f, 0.0f, Position, Area.Camera.Position);
                        }
                    }
                    else
                    {
                        // Out of range, the walk slows down again and the speed ramp restarts from
                        // 0.05.
                        CurrentAnimation.FrameTime = 0.2f;
                        speed = 0.05f;
                        Wander(elapsed);
                    }

                    if (AnimationController.FrameIndex == 0 || AnimationController.FrameIndex == 3)
                        CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, CurrentAnimation.Texture.Height / 2 + 3);
                    else
                        CurrentAnimation.FrameOrigin = new Vector2(CurrentAnimation.FrameOrigin.X, CurrentAnimation.Texture.Height / 2);
                }
            }

            stompParticles.Update(elapsed);
        }

        protected override void OnCollision(CollisionType type)
        {
            base.OnCollision(type);

            // A dazed sloth deals no contact damage and cannot be stunned again.
            if (!dazed)
            {
                if (type == CollisionType.Player)
                {
                    if (Player.PlayerOne.State != Player.PlayerState.Dead)
                    {
                        // The collision type alone does not say which object was hit, so the base
                        // rectangles are checked before damage is dealt.
                        if (BaseRectangle().Intersects(Player.PlayerOne.BaseRectangle()))
                        {
                            Player.PlayerOne.Hit(15, XNMath.GetDirection(Position, Player.PlayerOne.Position), true);
                        }
                    }
                }
                else if (type == CollisionType.Container)
                {
                    // Every closed container that overlaps the sloth takes 10 damage, pushed away
                    // from it.
                    foreach (XNPool<Container>.Node c in Area.Containers.ActiveNodes)
                    {
                        if (c.Item.State == Container.ContainerState.Closed)
                        {
                            if (BaseRectangle().Intersects(c.Item.BaseRectangle()))
                            {
                                c.Item.Hit(10, XNMath.GetDirection(Position, c.Item.Position));
                            }
                        }
                    }
                }
                else if (type == CollisionType.Enemy)
                {
                    // Every other living enemy that overlaps the sloth takes 1 damage.
                    for (int i = 0; i < AllEnemies.Count; i++)
                    {
                        Enemy e = AllEnemies[i];
                        if (e != this)
                        {
                            if (e.State != EnemyState.Dead)
                            {
                                if (BaseRectangle().Intersects(e.BaseRectangle()))
                                {
                                    e.Hit(1, XNMath.GetDirection(Position, e.Position));
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Any other collision type ends a charge, but only a charge: walking into it
                    // has no effect.
                    if (charging)
                    {
                        GameplayScreen.Instance.Shake(Player.PlayerOne.PlayerIndex, 10f, TimeSpan.FromMilliseconds(100));
                        // Zero damage with force 13 knocks the sloth back against its charge
                        // direction.
                        base.Hit(0, -direction, 13f);
                        SetAnimation(2);
                        dazed = true;
                        charging = false;

                        XNSound.Play(hitWallSound, 1f, 0f, Position, Area.Camera.Position);
                        XNSound.Play(stompSound, 1f, 0f, Position, Area.Camera.Position);
                    }
                }
            }
        }

        /// <summary>
        /// The facing is fixed during a charge or daze, so the chosen sprite view cannot change
        /// mid-move.
        /// </summary>
        protected override void SetView(float angle)
        {
            if (!charging && !dazed)
                base.SetView(angle);
        }

        public override RectangleF BaseRectangle()
        {
            // The box covers the lower half of the sprite and is off centre, spanning X - 34 to X
            // + 26.
            return new RectangleF(Position.X - 34, Position.Y, 60f, Height / 2);
        }

        public override HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
        {
            // The hit sound plays only on hits that deal damage.
            if (damage > 0)
                hitSoundI = XNSound.PlayIfFinished(hitSoundI, "slothhit", 1f, 0f, Position, Area.Camera.Position);

            // Knockback is cut to 10% while dazed and to 50% otherwise; for example, a force of 10
            // becomes 1 or 5.
            if (dazed)
                return base.Hit(damage, direction, force * 0.1f, effects);
            else
                return base.Hit(damage, direction, force * 0.5f, effects);
        }

        public override void Kill(Vector2 direction)
        {
            base.Kill(direction);
            // Clearing the daze stops Draw from showing the stars over the dead sloth.
            dazed = false;
        }

        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            base.Draw(elapsed, batch);

            // The stars are drawn only while dazed; their position and rotation are updated in
            // Update.
            if (dazed)
                dazedSprite.Draw(batch);

            stompParticles.Draw(batch);
        }
    }
}
