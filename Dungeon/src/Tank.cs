using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XN;

namespace Dungeon
{
    /// <summary>
    /// An enemy which has a large shield that can be removed.
    /// </summary>
    public class Tank : Enemy
    {
        #region FIELDS

        //speed at which the tank moves when not attacking
        private float moveSpeed;

        //speed at which the tank moves when attacking
        private float attackMoveSpeed;

        //direction the tank is facing
        private Vector2 direction;

        //the amount of times the tanks shield has been hit (drops off after 10)
        private int shieldHits;

        //whether the shield has been dropped
        private bool shieldDropped;

        //shield sprite
        private XNSprite shield;

        //position of the shield sprite (for when it is dropped)
        private Vector2 shieldPosition;

        //direction of the shield
        private Vector2 shieldDirection;

        //velocity of the shield
        private float shieldVelocity;

        //whether the shield has stopped moving
        private bool shieldStopped;

        //the section the shield is in
        private Section shieldSection;

        //whether the tanking is blocking an attack
        private bool block;

        //whether the tank is attacking
        private bool attack;

        //whether the tank has used his sword attack
        private bool attacked;

        //whether the tank is lunging forward as he attacks
        private bool lunge;

        //the amount of time the tank has been idle for
        private TimeSpan idleTime;

        //the amount of time the tank has been blocking
        private TimeSpan blockTime;

        //the amount of time the tank has been attacking
        private TimeSpan attackTime;

        //sword sound effect
        private SoundEffect swordSound;

        //big lunging attack sound effect
        private SoundEffect attackBigSound;

        //tank hit sound effect instance
        private SoundEffectInstance hitSoundI;

        //shield hit sound effect instance
        private SoundEffectInstance shieldHitSoundI;

        //sword clash sound effect instance
        private SoundEffectInstance swordClashI;

        #endregion

        #region INITIALISATION METHODS

        /// <summary>
        /// Creates an instance of Tank
        /// </summary>
        public Tank()
        {
            // Each view's animation index follows the order of these calls. With the shield: 0
            // walk, 1 block, 2 attack. Without it: 3 walk, 4 attack, 5 block. Every SetAnimation
            // number depends on this order.
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankfront"), new Vector2(40, 52),
                "f", 0.1f, XNAnimationFrameDirection.RIGHT, true));

            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankright"), new Vector2(40, 51),
                "l", 0.1f, XNAnimationFrameDirection.RIGHT, true));

            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankback"), new Vector2(37, 49),
                "b", 0.1f, XNAnimationFrameDirection.RIGHT, true));

            // Both side views use the same texture, and only the Right view is drawn flipped.
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankright"), new Vector2(40, 51),
                "r", 0.1f, XNAnimationFrameDirection.RIGHT, true));

            GetAnimation(SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;
            

            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankfrontblock"), new Vector2(40, 50),
                "fb", 0.1f, XNAnimationFrameDirection.RIGHT, false));

            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankrightblock"), new Vector2(40, 49),
                "lb", 0.1f, XNAnimationFrameDirection.RIGHT, false));

            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankbackblock"), new Vector2(37, 47),
                "bb", 0.1f, XNAnimationFrameDirection.RIGHT, false));

            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankrightblock"), new Vector2(40, 49),
                "rb", 0.1f, XNAnimationFrameDirection.RIGHT, false));

            GetAnimation(SpriteView.Right, 1).SpriteEffect = SpriteEffects.FlipHorizontally;


            // Attack animations do not loop, so AnimationController.IsFinished marks the end of
            // the wind-up that Update waits for.
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankfrontattack"), new Vector2(44, 80),
                "fa", 0.1f, XNAnimationFrameDirection.RIGHT, false));

            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankrightattack"), new Vector2(74, 49),
                "la", 0.1f, XNAnimationFrameDirection.RIGHT, false));

            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankbackattack"), new Vector2(40, 74),
                "ba", 0.1f, XNAnimationFrameDirection.RIGHT, false));

            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankrightattack"), new Vector2(74, 49),
                "ra", 0.1f, XNAnimationFrameDirection.RIGHT, false));

            GetAnimation(SpriteView.Right, 2).SpriteEffect = SpriteEffects.FlipHorizontally;


            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankfrontn"), new Vector2(37, 52),
                "fn", 0.1f, XNAnimationFrameDirection.RIGHT, true));

            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankrightn"), new Vector2(40, 51),
                "ln", 0.1f, XNAnimationFrameDirection.RIGHT, true));

            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankbackn"), new Vector2(35, 49),
                "bn", 0.1f, XNAnimationFrameDirection.RIGHT, true));

            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankrightn"), new Vector2(40, 51),
                "rn", 0.1f, XNAnimationFrameDirection.RIGHT, true));

            GetAnimation(SpriteView.Right, 3).SpriteEffect = SpriteEffects.FlipHorizontally;


            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankfrontattackn"), new Vector2(44, 80),
                "fan", 0.1f, XNAnimationFrameDirection.RIGHT, false));

            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankrightattackn"), new Vector2(74, 49),
                "lan", 0.1f, XNAnimationFrameDirection.RIGHT, false));

            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankbackattackn"), new Vector2(40, 74),
                "ban", 0.1f, XNAnimationFrameDirection.RIGHT, false));

            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankrightattackn"), new Vector2(74, 49),
                "ran", 0.1f, XNAnimationFrameDirection.RIGHT, false));

            GetAnimation(SpriteView.Right, 4).SpriteEffect = SpriteEffects.FlipHorizontally;


            // Shieldless block frames last 0.5 s each, five times longer than the other
            // animations.
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankfrontblockn"), new Vector2(37, 50),
                "fbn", 0.5f, XNAnimationFrameDirection.RIGHT, false));

            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankrightblockn"), new Vector2(40, 49),
                "lbn", 0.5f, XNAnimationFrameDirection.RIGHT, false));

            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankbackblockn"), new Vector2(35, 47),
                "bbn", 0.5f, XNAnimationFrameDirection.RIGHT, false));

            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/tankrightblockn"), new Vector2(40, 49),
                "rbn", 0.5f, XNAnimationFrameDirection.RIGHT, false));

            GetAnimation(SpriteView.Right, 5).SpriteEffect = SpriteEffects.FlipHorizontally;

            shield = new XNSprite(Content.Load<Texture2D>("Enemies/Textures/tankshield"));
            // Matches the tank's own scale of 2.
            shield.Scale = new Vector2(2.0f);
            shield.SortLevel = 7;

            //set scale to 2
            this.Scale = new Vector2(2.0f);

            //set inital view and animation
            SetView(SpriteView.Front);
            SetAnimation(0);

            swordSound = Content.Load<SoundEffect>("Enemies/Sounds/sword");
            attackBigSound = Content.Load<SoundEffect>("Enemies/Sounds/humanattackbig");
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

            //set attributes
            moveSpeed = 0.03f;
            // Speeds are in pixels per millisecond of elapsed time. On a 16 ms frame the tank
            // walks 0.48 px but steps 16 px while attacking.
            attackMoveSpeed = 1.0f;
            Health = 18;
            shieldHits = 0;
            shieldDropped = false;
            shieldStopped = false;
            idleTime = TimeSpan.Zero;
            blockTime = TimeSpan.Zero;
            attackTime = TimeSpan.Zero;
            block = false;
            attack = false;
            attacked = false;
            lunge = false;

            //force animation to play on initalisation
            this.Play(true);

            ImmuneEffects = new StatusEffects(false, true, false);

            //set shadow properties
            SetShadowProperties(new Vector2(this.Width / 20f), new Vector2(0, this.Height / 2f));
        }

        #endregion

        #region UPDATE METHODS

        /// <summary>
        /// Updates the enemy
        /// </summary>
        /// <param name="elapsed">time elpased since last update</param>
        public override void Update(TimeSpan elapsed)
        {
            //call base update
            base.Update(elapsed);

            // Only the tank's behaviour needs it to be active and in control. The dropped shield
            // below keeps sliding either way.
            if (State == EnemyState.Active&& HasControl)
            {
                if (block)
                {
                    //if the tank is blocking
                    float blockAnimationTime = (shieldDropped) ? 0.5f : 1f;
                    // A block lasts 1 s with the shield and 0.5 s without it. Afterwards the tank
                    // returns to the walk animation that matches the shield state.
                    blockTime += elapsed;

                    if (blockTime.TotalSeconds > blockAnimationTime)
                    {
                        blockTime = TimeSpan.Zero;
                        block = false;
                        if (!shieldDropped)
                        {
                            SetAnimation(0);
                        }
                        else
                        {
                            SetAnimation(3);
                        } 
                    }
                }
                else if (attack)
                {
                    //if the tank is attacking

                    if (!attacked)
                    {
                        //if the tank hasn't attacked yet
                        if (AnimationController.IsFinished)
                        {
                            // The strike lands only once the wind-up animation has finished.
                            SwordAttack();
                            attacked = true;
                            // attackTime restarts here, so both the recovery and the forward step
                            // are timed from the strike.
                            attackTime = TimeSpan.Zero;

                            if (lunge)
                            {
                                XNSound.Play(attackBigSound, 1.0f, -0.2f, Position, Area.Camera.Position);
                            }
                            else
                            {
                                XNSound.Play(swordSound, 1.0f, -1.0f, Position, Area.Camera.Position);
                            }
                        }
                    }
                    else
                    {
                        //if the tank has attacked
                        float attackAnimationTime = (lunge) ? 1f : 0.2f;
                        // Recovery after the strike lasts 1 s for a counter-attack lunge and 0.2 s
                        // otherwise.
                        attackTime += elapsed;

                        if (attackTime.TotalSeconds >  attackAnimationTime)
                        {
                            //if the tank has finished attacking
                            if (shieldDropped)
                            {
                                SetAnimation(3);
                            }
                            else
                            {
                                SetAnimation(0);
                            }

                            // All attack flags are cleared together, so the next update falls
                            // through to the chase branch.
                            attack = false;
                            attacked = false;
                            lunge = false;
                            attackTime = TimeSpan.Zero;         
                        }                    
                    }

                    //move forwards briefly once the attack animation has finished
                    float moveForwardTime = (lunge) ? 0.1f : 0.02f;
                    // attackTime stays at zero until the strike, so the forward step begins on the
                    // strike frame. It lasts 0.02 s, or 0.1 s for a lunge. At 1 px per ms, two 16
                    // ms frames give 32 px, and a lunge covers about 100 px.
                    if (AnimationController.IsFinished && attackTime.TotalSeconds < moveForwardTime)
                    {
                        // direction keeps its value from when the attack began, because the chase
                        // branch that updates it doesn't run while attacking.
                        Move(direction * (attackMoveSpeed * elapsed.Milliseconds));
                    }
                }
                else
                {
                    //if the tank is neither blocking or attacking
                    float distance = Vector2.Distance(Player.PlayerOne.Position, Position);

                    // The tank chases the player within 300 px and starts an attack under 55 px.
                    if (distance < 300)
                    {
                        //if the player is within 300 pixels, move towards the player
                        direction = Player.GetDirection(Position);
                        Move(direction * (moveSpeed * elapsed.Milliseconds));

                        if (distance < 55)
                        {
                            if (shieldDropped)
                            {
                                SetAnimation(4);
                            }
                            else
                            {
                                SetAnimation(2);
                            }

                            // Reset to 0.1 because a counter-attack slows this same animation to
                            // 0.5. Without the reset, a normal attack could keep the slower
                            // wind-up.
                            CurrentAnimation.FrameTime = 0.1f;

                            attackTime = TimeSpan.Zero;

                            attack = true;
                        }
                    }
                    else
                    {
                        //if the player is further away, gradually wander
                        Wander(elapsed);
                    }

                    // Outside attacks, attackTime counts the time since the last attack ended. Hit
                    // forces a block while it is under 2 s.
                    attackTime += elapsed;
                    // Every hit clears idleTime, and OnCollision needs it above 0.5 s.
                    idleTime += elapsed;
                }
            }

            if (shieldDropped && !shieldStopped)
            {
                //move the shield if it has been dropped
                Area.Move(ref shieldSection, ref shieldPosition, ref shieldDirection, shieldVelocity);
                // Spin is proportional to speed, so the shield's spin slows as it does.
                shield.Rotation += shieldVelocity * 0.1f;
                shield.Position = shieldPosition;

                // Speed drops by 0.1 per ms. A shield dropped with force 20 loses 1.6 per 16 ms
                // frame and stops after about 13 frames.
                shieldVelocity -= 0.1f * elapsed.Milliseconds;

                if (shieldVelocity <= 0)
                {
                    shieldStopped = true;
                }
            }
        }

        /// <summary>
        /// Sets the view of the enemy
        /// </summary>
        /// <param name="angle">The angle the enemy is facing</param>
        protected override void SetView(float angle)
        {
            //don't set the view if the tank is attacking or blocking
            if (!attack && !block) base.SetView(angle);
        }

        /// <summary>
        /// A method that is called if the enemy has come into collision with another entity
        /// </summary>
        /// <param name="type"></param>
        protected override void OnCollision(CollisionType type)
        {
            //call base OnCollision
            base.OnCollision(type);

            // Bumping into a container or another enemy starts an attack in the current direction.
            // This only happens after 0.5 s without being hit.
            if (!attack && !block && idleTime.TotalSeconds > 0.5f)
            {
                //if the tank has collided with an entity while not attacking or blocking
                if (type == CollisionType.Container || type == CollisionType.Enemy)
                {
                    if (shieldDropped)
                    {
                        SetAnimation(4);
                    }
                    else
                    {
                        SetAnimation(2);
                    }

                    CurrentAnimation.FrameTime = 0.1f;

                    attackTime = TimeSpan.Zero;

                    attack = true;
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
            // Blocked is returned unless a branch below changes it.
            HitResult result = HitResult.Blocked;

            bool counterAttack = false;

            //if the tank is attacking, the shield has been dropped (by chance) or the damage is high then the shield is bypassed
            if (XNMath.Random.Next(4) == 1 && shieldDropped || attack || damage >= 10)
            {
                result = base.Hit(damage, direction, force * 0.75f, effects);
            }
            else
            {
                //if the player is hitting the shield
                switch (View)
                {
                    // Front faces +Y, Back -Y, Left +X and Right -X, as SwordAttack shows. A hit
                    // travelling the same way the tank faces came from behind, and it lands.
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

                    case SpriteView.Right:
                        if (direction.X < 0)
                        {
                            result = HitResult.Hit;
                        }
                        break;

                    case SpriteView.Left:
                        if (direction.X > 0)
                        {
                            result = HitResult.Hit;
                        }
                        break;
                }

                // A hit from behind deals full damage. The base result is ignored and Hit is
                // returned.
                if (result == HitResult.Hit)
                {
                    //if player successfully hits the shield
                    base.Hit(damage, direction, force * 0.75f, effects);
                }
                else
                {
                    //if player doesn't hit the shield
                    if (shieldDropped)
                    {
                        //if the shield has been dropped, the tank just blocks attacks with his sword
                        if (block)
                        {
                            // Blocks still pass force and effects to the base hit, but with zero
                            // damage.
                            base.Hit(0, direction, force * 0.5f, effects);
                            swordClashI = XNSound.PlayIfFinished(swordClashI, "swordclash", 1.0f, 0, Position, Area.Camera.Position);
                        }
                        else
                        {
                            // Without the shield the tank parries half the time, and always within
                            // 2 s of its last attack. Otherwise it takes the push and
                            // counter-attacks.
                            if (XNMath.Random.Next(2) == 0 || attackTime.TotalSeconds < 2)
                            {
                                SetAnimation(5);
                                block = true;
                                blockTime = TimeSpan.Zero;

                                base.Hit(0, direction, force * 0.5f, effects);
                                swordClashI = XNSound.PlayIfFinished(swordClashI, "swordclash", 1.0f, 0, Position, Area.Camera.Position);
                            }
                            else
                            {
                                base.Hit(0, direction, force * 0.75f, effects);
                                counterAttack = true;
                            }

                        }
                        result = HitResult.Blocked;


                    }
                    else
                    {
                        // Counts frontal hits while the shield is up. The tenth one drops it, and
                        // after that this branch is no longer reached.
                        shieldHits++;

                        if (shieldHits == 10)
                        {
                            // The drop force is a random 75% to 125% of the hit's force.
                            DropShield(direction, force * XNMath.RandomBetween(0.75f, 1.25f));
                        }
                        else if (!attack)
                        {
                            if (block)
                            {
                                shieldHitSoundI = XNSound.PlayIfFinished(shieldHitSoundI, "woodhit", 1.0f, -1.0f, Position, Area.Camera.Position);
                                base.Hit(0, direction, force * 0.25f, effects);
                            }
                            else
                            {
                                // With the shield up the tank blocks 4 times in 5, and always
                                // within 2 s of its last attack.
                                if (XNMath.Random.Next(5) > 0 || attackTime.TotalSeconds < 2f)
                                {
                                    SetAnimation(1);
                                    block = true;
                                    blockTime = TimeSpan.Zero;
                                    shieldHitSoundI = XNSound.PlayIfFinished(shieldHitSoundI, "woodhit", 1.0f, -1.0f, Position, Area.Camera.Position);
                                    base.Hit(0, direction, force * 0.25f, effects);
                                }
                                else
                                {
                                    base.Hit(0, direction, force * 0.5f, effects);
                                    block = false;
                                    counterAttack = true;
                                }
                            }
                        }
                        // Every frontal hit on the shield reports Deflected, including the one
                        // that drops it.
                        result = HitResult.Deflected;

                    }
                }
            }

            if (counterAttack)
            {
                //if the tank counter attacks
                attack = true;
                // A counter-attack is a lunge: slower 0.5 s frames, a longer forward step and a 1
                // s recovery.
                lunge = true;
                if (shieldDropped)
                {
                    SetAnimation(4);
                }
                else
                {
                    SetAnimation(2);
                }

                CurrentAnimation.FrameTime = 0.5f;

                // The facing is the reverse of the incoming hit, so the lunge heads back toward
                // the attacker.
                this.direction = -direction;
                attackTime = TimeSpan.Zero;
            }

            if (State == EnemyState.Dead && !shieldDropped)
            {
                //if the tank is dying for the first time and the shield hasn't been dropped, drop the shield
                DropShield(direction, force);
            }

            // The hit sound plays only for damaging hits that landed.
            if (result == HitResult.Hit && damage > 0)
            {
                hitSoundI = XNSound.PlayIfFinished(hitSoundI, "humanhit", 1.0f, XNMath.RandomBetween(-0.1f, -0.2f), Position, Area.Camera.Position);
            }

            // Any hit, blocked or not, delays collision-triggered attacks by 0.5 s.
            idleTime = TimeSpan.Zero;

            return result;
        }

        /// <summary>
        /// A method that is called if the tanks shield is dropped
        /// </summary>
        /// <param name="direction">the direction of the shields initial movement</param>
        /// <param name="force">the force with which the shield was dropped</param>
        private void DropShield(Vector2 direction, float force)
        {
            //get angle from direction
            float angle = XNMath.AngleFromDirection(direction);

            //create angle allowed for shield movement
            float minAngle = angle - 1;
            // The shield flies off within 1 radian either side of the hit direction.
            float maxAngle = angle + 1;

            //get direction from range of angles allowed to move in
            shieldDirection = XNMath.DirectionFromAngle(XNMath.RandomBetween(minAngle, maxAngle));

            //set shield variables
            shieldVelocity = force;
            shieldSection = Section;
            shieldPosition = Position;
            shield.Position = shieldPosition;
            // Must be set before the Hit call below, which re-enters Hit and then takes the
            // shieldless branches.
            shieldDropped = true;
            // Ends any block in progress, since the tank switches to the shieldless walk
            // animation.
            block = false;
            // Without the shield the tank walks over three times faster: 0.1 instead of 0.03 px
            // per ms.
            moveSpeed = 0.1f;

            //set tanks appearance (shieldless)
            SetAnimation(3);

            //apply a hit with no damage to the tank
            Hit(0, direction, force, new StatusEffects());
        }

        /// <summary>
        /// A method that is called when the tank performs his sword attack
        /// </summary>
        private void SwordAttack()
        {
            //get attack area
            Circle attackArea = new Circle();
            // The strike is a 30 px circle centred 50 px ahead in the facing direction. Any other
            // view leaves the default Circle.
            switch (View)
            {
                case SpriteView.Back:
                    attackArea = new Circle(new Vector2(Position.X, Position.Y - 50), 30f);
                    break;
                case SpriteView.Left:
                    attackArea = new Circle(new Vector2(Position.X + 50, Position.Y), 30f);
                    break;
                case SpriteView.Front:
                    attackArea = new Circle(new Vector2(Position.X, Position.Y + 50), 30f);
                    break;
                case SpriteView.Right:
                    attackArea = new Circle(new Vector2(Position.X - 50, Position.Y), 30f);
                    break;
            }

            //check if attack intersects players hurtbox, if so hit player
            if (Player.PlayerOne.State != Player.PlayerState.Dead && XNMath.CirclesIntersect(Player.PlayerOne.CollisionCircle, attackArea))
            {
                // The player takes 15 damage, closed containers 2 and other living enemies 3, so
                // the strike also hurts other enemies.
                Player.PlayerOne.Hit(15, XNMath.GetDirection(Position, Player.PlayerOne.Position), true);
            }

            //check for containers intersecting the attack area
            foreach (XNPool<Container>.Node node in Area.Containers.ActiveNodes)
            {
                Container container = node.Item;
                // Only closed containers can be hit.
                if (container.State == Container.ContainerState.Closed && XNMath.CirclesIntersect(container.BoundingCircle(), attackArea))
                {
                    container.Hit(2, XNMath.GetDirection(Position, container.Position), false);
                }
            }

            //check for enemies intersecting the attack area
            for (int i = 0; i < AllEnemies.Count; i++)
            {
                Enemy enemy = AllEnemies[i];
                if (enemy != this && enemy.State != EnemyState.Dead && XNMath.CirclesIntersect(enemy.BoundingCircle(), attackArea))
                {
                    enemy.Hit(3, XNMath.GetDirection(Position, enemy.Position), 10f, new StatusEffects());
                }
            }
        }

        #endregion

        #region DRAW METHODS

        /// <summary>
        /// Draws the enemy to the screen
        /// </summary>
        /// <param name="elapsed">time since last draw call</param>
        /// <param name="batch">sprite batch to draw with</param>
        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            //call base draw
            base.Draw(elapsed, batch);

            //draw shield if it has been dropped
            if (shieldDropped)
            {
                shield.Draw(batch);
            }
        }

        #endregion

        #region MISC

        /// <summary>
        /// Gets a rectangle representing the bottom area of the sprite bounding rectangle
        /// </summary>
        /// <returns></returns>
        public override RectangleF BaseRectangle()
        {
            // 68 px wide, centred on the tank's X and reaching 48 px down from its position.
            return new RectangleF(Position.X - 34, Position.Y, 68, 48);
        }

        #endregion
    }
}
