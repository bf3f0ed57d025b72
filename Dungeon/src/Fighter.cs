/*
 * Enemy that chases the player when within 300 units, wanders otherwise, and swings a sword at
 * close range or after bumping into a container or another enemy. Its behaviour is held in the
 * flags block, attack, attacked and lunge plus three timers. Update advances whichever action is
 * active, with block checked before attack. Hit decides whether damage lands, is blocked, or
 * triggers a counter-lunge. SwordAttack applies the swing's damage once the attack animation
 * finishes. Each view carries three animations in a fixed order: index 0 is walking, 1 is
 * attacking and 2 is blocking.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    public class Fighter : Enemy
    {
        /// <summary>
        /// Both speeds are multiplied by elapsed.Milliseconds in Update. In a 16 ms update, chasing
        /// moves 0.1 × 16 = 1.6 units and an attack step moves 1 × 16 = 16 units.
        /// </summary>
        private float moveSpeed;
        private float attackMoveSpeed;

        /// <summary>
        /// Holds the movement direction for the chase and for the step after a swing. Update sets
        /// it while chasing. Hit sets it to the negated incoming direction when a counter-lunge
        /// starts.
        /// </summary>
        private Vector2 direction;

        /// <summary>
        /// block and attack are never handled in the same update, because Update checks block
        /// first.
        /// </summary>
        private bool block;
        private bool attack;
        /// <summary>
        /// attacked marks that SwordAttack has already fired during the current swing. This keeps
        /// the strike from repeating while the finished animation stays on screen.
        /// </summary>
        private bool attacked;
        /// <summary>
        /// lunge marks a counterattack started from Hit. It gives the swing a longer recovery (1 s)
        /// and a longer forward step (0.1 s).
        /// </summary>
        private bool lunge;

        /// <summary>
        /// idleTime counts time since the last Hit; OnCollision waits for it to pass 0.5 s.
        /// blockTime counts how long the current block has lasted. attackTime is reused: during a
        /// swing it counts time since the strike; otherwise it grows while the fighter is chasing
        /// or wandering, and Hit reads it as time since the last swing.
        /// </summary>
        private System.TimeSpan idleTime;
        private System.TimeSpan blockTime;
        private System.TimeSpan attackTime;

        SoundEffect swordSound;
        SoundEffect attackBigSound;
        
        /// <summary>
        /// Each instance is passed back to XNSound.PlayIfFinished and replaced by that call's
        /// return value, so the previous playback is available to the next call.
        /// </summary>
        SoundEffectInstance hitSoundI;
        SoundEffectInstance swordClashI;

        public Fighter()
        {
            // Random.Next(2) returns 0 or 1, so each fighter picks one of two texture sets with
            // equal odds. Both sets use the same frame sizes, names and timings. Walking
            // animations loop at 0.1 s per frame; the attack and block animations do not loop.
            // Left reuses the right-facing texture, flipped horizontally. The GetAnimation(view,
            // 0/1/2) indexes depend on this order of AddAnimation calls.
            if (XNMath.Random.Next(2) == 1)
            {
                this.AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterfront"), new Vector2(37, 52), "f", .1f, XNAnimationFrameDirection.RIGHT, true));
                this.AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterright"), new Vector2(40, 51), "l", .1f, XNAnimationFrameDirection.RIGHT, true));
                this.AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterback"), new Vector2(35, 49), "b", .1f, XNAnimationFrameDirection.RIGHT, true));
                this.AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterright"), new Vector2(40, 51), "r", .1f, XNAnimationFrameDirection.RIGHT, true));
                this.GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

                this.AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterfrontattack"), new Vector2(44, 80), "fa", .5f, XNAnimationFrameDirection.RIGHT, false));
                this.AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterrightattack"), new Vector2(74, 49), "la", .5f, XNAnimationFrameDirection.RIGHT, false));
                this.AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterbackattack"), new Vector2(40, 74), "ba", .5f, XNAnimationFrameDirection.RIGHT, false));
                this.AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterrightattack"), new Vector2(74, 49), "ra", .5f, XNAnimationFrameDirection.RIGHT, false));
                this.GetAnimation(SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

                this.AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterfrontblock"), new Vector2(37, 50), "fb", .5f, XNAnimationFrameDirection.RIGHT, false));
                this.AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterrightblock"), new Vector2(40, 49), "lb", .5f, XNAnimationFrameDirection.RIGHT, false));
                this.AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterbackblock"), new Vector2(35, 47), "bb", .5f, XNAnimationFrameDirection.RIGHT, false));
                this.AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterrightblock"), new Vector2(40, 49), "rb", .5f, XNAnimationFrameDirection.RIGHT, false));
                this.GetAnimation(SpriteView.Left, 2).SpriteEffect = SpriteEffects.FlipHorizontally;
            }
            else
            {
                this.AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterfront2"), new Vector2(37, 52), "f", .1f, XNAnimationFrameDirection.RIGHT, true));
                this.AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterright2"), new Vector2(40, 51), "l", .1f, XNAnimationFrameDirection.RIGHT, true));
                this.AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterback2"), new Vector2(35, 49), "b", .1f, XNAnimationFrameDirection.RIGHT, true));
                this.AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterright2"), new Vector2(40, 51), "r", .1f, XNAnimationFrameDirection.RIGHT, true));
                this.GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

                this.AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterfrontattack2"), new Vector2(44, 80), "fa", .5f, XNAnimationFrameDirection.RIGHT, false));
                this.AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterrightattack2"), new Vector2(74, 49), "la", .5f, XNAnimationFrameDirection.RIGHT, false));
                this.AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterbackattack2"), new Vector2(40, 74), "ba", .5f, XNAnimationFrameDirection.RIGHT, false));
                this.AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterrightattack2"), new Vector2(74, 49), "ra", .5f, XNAnimationFrameDirection.RIGHT, false));
                this.GetAnimation(SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

                this.AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterfrontblock2"), new Vector2(37, 50), "fb", .5f, XNAnimationFrameDirection.RIGHT, false));
                this.AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterrightblock2"), new Vector2(40, 49), "lb", .5f, XNAnimationFrameDirection.RIGHT, false));
                this.AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterbackblock2"), new Vector2(35, 47), "bb", .5f, XNAnimationFrameDirection.RIGHT, false));
                this.AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterrightblock2"), new Vector2(40, 49), "rb", .5f, XNAnimationFrameDirection.RIGHT, false));
                this.GetAnimation(SpriteView.Left, 2).SpriteEffect = SpriteEffects.FlipHorizontally;
            }

            Scale = new Vector2(1.3f);

            this.SetView(SpriteView.Front);
            this.SetAnimation(0);

            swordSound = Content.Load<SoundEffect>("Enemies/Sounds/sword");
            attackBigSound = Content.Load<SoundEffect>("Enemies/Sounds/humanattackbig");

            this.SetShadowProperties(new Vector2(Width / 20), new Vector2(0, 32));
        }

        /// <summary>
        /// Resets every speed, timer and flag, so each Initialise call starts the fighter in the
        /// chasing state with 9 health, whatever happened before.
        /// </summary>
        public override void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);

            moveSpeed = .1f;
            attackMoveSpeed = 1f;

            Health = 9;
            this.Play(true);

            idleTime = System.TimeSpan.Zero;
            blockTime = System.TimeSpan.Zero;
            attackTime = System.TimeSpan.Zero;

            block = false;
            attack = false;
            attacked = false;
            lunge = false;

            ImmuneEffects = new StatusEffects(false, true, false);
        }

        public override void Update(System.TimeSpan elapsed)
        {
            base.Update(elapsed);

            // Nothing below runs unless the fighter is active and has control.
            if (State == EnemyState.Active && HasControl)
            {
                if (block)
                {
                    blockTime = blockTime.Add(elapsed);
                    // A block lasts until just over 0.5 s has built up. The fighter then returns
                    // to the walking animation and clears lunge.
                    if (blockTime.TotalSeconds > .5)
                    {
                        blockTime = System.TimeSpan.Zero;
                        block = false;
                        this.SetAnimation(0);

                        if (lunge)
                        {
                            lunge = false;
                        }
                    }
                }
                else if (attack)
                {
                    
                    // The strike waits for the non-looping attack animation to finish, then hits
                    // once. attackTime is reset to zero here, so both the recovery and the forward
                    // step below are measured from the strike.
                    if (!attacked)
                    {
                        if (AnimationController.IsFinished)
                        {
                            SwordAttack();
                            attacked = true;
                            attackTime = System.TimeSpan.Zero;

                            if (lunge)
                            {
                                XNSound.Play(attackBigSound, 1, 0, Position, Area.Camera.Position);
                            }
                            else
                            {
                                XNSound.Play(swordSound, 1, -1, Position, Area.Camera.Position);
                            }
                        }
                    }
                    else
                    {
                        // After the strike the fighter holds still for 1 s after a lunge or 0.2 s
                        // after a normal swing. It then returns to walking with all attack flags
                        // cleared.
                        float recoveryTime = (lunge) ? 1f : .2f;
                        attackTime = attackTime.Add(elapsed);
                        if (attackTime.TotalSeconds > recoveryTime)
                        {
                            this.SetAnimation(0);
                            attack = false;
                            attacked = false;
                            lunge = false;
                            attackTime = System.TimeSpan.Zero;
                        }
                    }

                    // The fighter steps along direction while less than moveTime has passed since
                    // the strike. At 16 ms per update, a normal swing moves only on the strike
                    // frame (attackTime 0), covering 16 units. A lunge also moves at attackTime
                    // 16, 32 … 96 ms, which is 7 frames and 112 units.
                    float moveTime = (lunge) ? .1f : .01f;
                    if (AnimationController.IsFinished && attackTime.TotalSeconds < moveTime)
                    {
                        this.Move(direction * (attackMoveSpeed * elapsed.Milliseconds));
                    }
                }
                else
                {
                    float distance = Vector2.Distance(Player.PlayerOne.Position, Position);
                    
                    // Within 300 units the fighter turns toward the player and walks. Within 50 it
                    // starts a swing, with the attack frame time cut from 0.5 to 0.1 s. The
                    // direction is then frozen for the later step, because this branch no longer
                    // runs.
                    if (distance < 300)
                    {
                        direction = Player.GetDirection(Position);
                        Move(direction * (moveSpeed * elapsed.Milliseconds));

                        if (distance < 50)
                        {
                            SetAnimation(1);
                            CurrentAnimation.FrameTime = .1f;
                            attackTime = System.TimeSpan.Zero;
                            attack = true;
                        }
                    }
                    else
                    {
                        Wander(elapsed);
                    }

                    // Reached only when no attack or block is active. attackTime therefore keeps
                    // growing from the end of the last swing, and Hit blocks when this value is
                    // under 2 s.
                    attackTime = attackTime.Add(elapsed);
                    idleTime = idleTime.Add(elapsed);
                }
            }
        }

        /// <summary>
        /// Facing is frozen during an attack or block. The sprite and the attack circle in
        /// SwordAttack keep the view that was set when the action began.
        /// </summary>
        protected override void SetView(float angle)
        {
            if (!attack && !block)
            {
                base.SetView(angle);
            }
        }

        protected override void OnCollision(CollisionType type)
        {
            base.OnCollision(type);

            // A bump starts a normal swing only if the fighter has not been hit for 0.5 s.
            // Containers and other enemies inside the swing circle then take damage from
            // SwordAttack.
            if (!attack && !block && idleTime.TotalSeconds > .5)
            {
                if (type == CollisionType.Container || type == CollisionType.Enemy)
                {
                    SetAnimation(1);
                    CurrentAnimation.FrameTime = .1f;
                    attackTime = System.TimeSpan.Zero;
                    attack = true;
                }
            }
        }

        /// <summary>
        /// A hit lands in full on a 1-in-4 roll, while the fighter is attacking, or when damage is
        /// at least 10. Otherwise it lands only if the hit direction points the same way the
        /// fighter faces, that is, from behind. For example, facing Front (+Y, as SwordAttack
        /// places it), a hit with direction.Y &gt; 0 lands, while a side or head-on hit is
        /// deflected. A deflected hit returns Blocked even though base.Hit is still called with
        /// zero damage for knockback.
        /// </summary>
        public override HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
        {
            HitResult result = HitResult.Blocked;

            // This local shadows the field; the field is set through this.lunge below.
            bool lunge = false;

            if (XNMath.Random.Next(4) == 1 || attack || damage >= 10)
            {
                result = base.Hit(damage, direction, force, effects);
            }
            else
            {
                switch (View)
                {
                    case SpriteView.Front:
                        if (direction.Y > 0)
                        {
                            result = HitResult.Hit;
                        }
                        break;
                    case SpriteView.Back:
                        if (direction.Y < 0)
                        {
                            result = HitResult.Hit;
                        }
                        break;
                    case SpriteView.Left:
                        if (direction.X < 0)
                        {
                            result = HitResult.Hit;
                        }
                        break;
                    case SpriteView.Right:
                        if (direction.X > 0)
                        {
                            result = HitResult.Hit;
                        }
                        break;
                }

                if (result == HitResult.Hit)
                {
                    result = base.Hit(damage, direction, force, effects);
                }
                else
                {
                    // Even when already blocking, the fighter takes half knockback and no damage.
                    if (block)
                    {
                        //hit by an attack the fighter is already blocking so play clash sound and bounce back
                        base.Hit(0, direction, force * .5f, effects);
                        swordClashI = XNSound.PlayIfFinished(swordClashI, "swordclash", 1, 0, Position, Area.Camera.Position);
                    }
                    else if (XNMath.Random.Next(2) == 0 || attackTime.TotalSeconds < 2)
                    {
                        //hit by an attack but fighter doesn't anticipate so block and play clash sound and bounce back
                        this.SetAnimation(2);
                        block = true;
                        blockTime = System.TimeSpan.Zero;

                        base.Hit(0, direction, force * .5f, effects);
                        swordClashI = XNSound.PlayIfFinished(swordClashI, "swordclash", 1, 0, Position, Area.Camera.Position);
                    }
                    else
                    {
                        //hit by an attack but fighter is feeling feisty
                        base.Hit(0, direction, force, effects);

                        lunge = true;
                    }

                    result = HitResult.Blocked;
                }
            }

            // A counter-lunge swings with a 0.5 s frame time, slower than the 0.1 s of a normal
            // swing. It steps opposite to the incoming hit direction.
            if (lunge)
            {
                attack = true;
                this.lunge = true;
                SetAnimation(1);
                CurrentAnimation.FrameTime = .5f;
                this.direction = -direction;
                attackTime = System.TimeSpan.Zero;
            }

            // The hit sound plays only for hits that land and do damage. A deflected hit or zero
            // damage stays silent here.
            if (result == HitResult.Hit && damage > 0)
            {
                hitSoundI = XNSound.PlayIfFinished(hitSoundI, "humanhit", 1, XNMath.RandomBetween(.1f, .2f), Position, Area.Camera.Position);
            }

            // Every call resets idleTime, whether the hit landed or not. Collision-triggered
            // attacks are then held off for another 0.5 s.
            idleTime = System.TimeSpan.Zero;
            
            return result;
        }

        /// <summary>
        /// Builds a circle of radius 20, 50 units from Position on the facing side. Facing Right at
        /// (100, 200) gives a centre of (150, 200). Every target inside the circle is hit by a
        /// single swing: the player, unless dead, takes 15 damage; closed containers take 1; other
        /// enemies that are not dead take 1 with force 10 and empty status effects. For any view
        /// other than the four handled, the circle stays default-constructed.
        /// </summary>
        private void SwordAttack()
        {
            Circle attackCircle = new Circle();

            switch (View)
            {
                case SpriteView.Back:
                    attackCircle = new Circle(new Vector2(Position.X, Position.Y - 50), 20f);
                    break;
                case SpriteView.Right:
                    attackCircle = new Circle(new Vector2(Position.X + 50, Position.Y), 20f);
                    break;
                case SpriteView.Front:
                    attackCircle = new Circle(new Vector2(Position.X, Position.Y + 50), 20f);
                    break;
                case SpriteView.Left:
                    attackCircle = new Circle(new Vector2(Position.X - 50, Position.Y), 20f);
                    break;
            }
            
            // The knockback direction for each target runs from the fighter's position to the
            // target's position.
            if (Player.PlayerOne.State != Player.PlayerState.Dead && XNMath.CirclesIntersect(Player.PlayerOne.CollisionCircle, attackCircle))
            {
                Player.PlayerOne.Hit(15, XNMath.GetDirection(Position, Player.PlayerOne.Position), true);
            }

            
            foreach (XNPool<Container>.Node n in Area.Containers.ActiveNodes)
            {
                Container container = n.Item;
                
                if (container.State == Container.ContainerState.Closed && XNMath.CirclesIntersect(container.BoundingCircle(), attackCircle))
                {
                    container.Hit(1, XNMath.GetDirection(Position, container.Position), false);
                }
            }
            
            for (int i = 0; i < AllEnemies.Count; i++)
            {
                Enemy enemy = AllEnemies[i];

                // The check against this keeps the fighter from hitting itself, since it is also
                // one of AllEnemies.
                if (enemy != this && enemy.State != EnemyState.Dead && XNMath.CirclesIntersect(enemy.BoundingCircle(), attackCircle))
                {
                    enemy.Hit(1, XNMath.GetDirection(Position, enemy.Position), 10f, new StatusEffects());
                }
            }
        }

        /// <summary>
        /// The rectangle spans X from Position.X - 15 to Position.X + 27, and Y from Position.Y to
        /// Position.Y + 36.
        /// </summary>
        public override RectangleF BaseRectangle()
        {
            return new RectangleF(Position.X - 15, Position.Y, 42, 36);
        }
    }
}
