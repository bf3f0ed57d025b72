/*
 * A sword enemy that closes on the player within 300 units and swings once within 50. It blocks
 * frontal blows under 10 damage and then strikes back. Update runs a state machine on the block
 * and attack flags. Blocking waits 0.3 s and then calls Attack. Attacking waits for the attack
 * animation to finish, lands SwordAttack once, then holds 0.3 s before returning to the walk
 * animation. Hit chooses between taking a blow and entering the block state. The SetView override
 * freezes his facing while either flag is set, so the swing stays in the direction it began.
 * Animation index 0 walks, 1 attacks and 2 blocks, in each of the four views.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    /// <summary>
    /// The veteran fighter: blocks every blow he sees coming and answers it with his own.
    /// </summary>
    public class Fighter2 : Enemy
    {
        /// <summary>
        /// Units per millisecond of elapsed time; at .12 a 16 ms frame moves him about 1.9 units.
        /// </summary>
        private float moveSpeed;

        private Vector2 direction;

        /// <summary>
        /// At most one of block and attack is true: Hit never sets block while attack is set, and
        /// the block branch clears block before calling Attack.
        /// </summary>
        private bool block;
        private bool attack;
        /// <summary>
        /// Marks that the current swing's SwordAttack has been dealt, so each Attack lands exactly
        /// once.
        /// </summary>
        private bool attacked;

        /// <summary>
        /// Both count up from zero within the state they time and are reset when that state begins.
        /// </summary>
        private System.TimeSpan blockTime;
        private System.TimeSpan attackTime;

        SoundEffect swordSound;

        /// <summary>
        /// Each is passed back into XNSound.PlayIfFinished on the next play and replaced by what it
        /// returns.
        /// </summary>
        SoundEffectInstance hitSoundI;
        SoundEffectInstance swordClashI;

        public Fighter2()
        {
            // Walk animations, index 0 in each view, loop; Left reuses the right-facing sheet and
            // is mirrored below.
            this.AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterfront2"), new Vector2(37, 52), "f", .1f, XNAnimationFrameDirection.RIGHT, true));
            this.AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterright2"), new Vector2(40, 51), "l", .1f, XNAnimationFrameDirection.RIGHT, true));
            this.AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterback2"), new Vector2(35, 49), "b", .1f, XNAnimationFrameDirection.RIGHT, true));
            this.AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterright2"), new Vector2(40, 51), "r", .1f, XNAnimationFrameDirection.RIGHT, true));
            this.GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

            // Attack animations, index 1, play once, because Update waits on IsFinished before
            // dealing the blow; their frames are larger than the walk frames.
            this.AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterfrontattack2"), new Vector2(44, 80), "fa", .1f, XNAnimationFrameDirection.RIGHT, false));
            this.AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterrightattack2"), new Vector2(74, 49), "la", .1f, XNAnimationFrameDirection.RIGHT, false));
            this.AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterbackattack2"), new Vector2(40, 74), "ba", .1f, XNAnimationFrameDirection.RIGHT, false));
            this.AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterrightattack2"), new Vector2(74, 49), "ra", .1f, XNAnimationFrameDirection.RIGHT, false));
            this.GetAnimation(SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

            // Block animations, index 2, play once at .5 per frame, much slower than the others.
            this.AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterfrontblock2"), new Vector2(37, 50), "fb", .5f, XNAnimationFrameDirection.RIGHT, false));
            this.AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterrightblock2"), new Vector2(40, 49), "lb", .5f, XNAnimationFrameDirection.RIGHT, false));
            this.AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterbackblock2"), new Vector2(35, 47), "bb", .5f, XNAnimationFrameDirection.RIGHT, false));
            this.AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterrightblock2"), new Vector2(40, 49), "rb", .5f, XNAnimationFrameDirection.RIGHT, false));
            this.GetAnimation(SpriteView.Left, 2).SpriteEffect = SpriteEffects.FlipHorizontally;

            Scale = new Vector2(1.3f);

            this.SetView(SpriteView.Front);
            this.SetAnimation(0);

            swordSound = Content.Load<SoundEffect>("Enemies/Sounds/sword");

            this.SetShadowProperties(new Vector2(Width / 20), new Vector2(0, 32));
        }

        public override void Initialise(Area area, Section section)
        {
            // The base runs first and the values below overwrite what it sets, so he starts
            // walking and unguarded each time he is initialised.
            base.Initialise(area, section);

            moveSpeed = .12f;

            Health = 12;
            this.Play(true);

            blockTime = System.TimeSpan.Zero;
            attackTime = System.TimeSpan.Zero;

            block = false;
            attack = false;
            attacked = false;

            ImmuneEffects = new StatusEffects(false, true, false);
        }

        public override void Update(System.TimeSpan elapsed)
        {
            base.Update(elapsed);

            // While he is inactive or lacks control nothing below runs, so the block and attack
            // timers pause with him.
            if (State == EnemyState.Active && HasControl)
            {
                if (block)
                {
                    //a blocked blow is answered as soon as the guard is down
                    blockTime = blockTime.Add(elapsed);
                    // After 0.3 s of guard he counterattacks; a further blocked hit within that
                    // time restarts the count through Hit.
                    if (blockTime.TotalSeconds > .3)
                    {
                        block = false;
                        Attack();
                    }
                }
                else if (attack)
                {
                    if (!attacked)
                    {
                        // The blow lands on the last frame of the non-looping attack animation,
                        // not when the swing starts.
                        if (AnimationController.IsFinished)
                        {
                            SwordAttack();
                            attacked = true;
                            attackTime = System.TimeSpan.Zero;

                            XNSound.Play(swordSound, 1, -1, Position, Area.Camera.Position);
                        }
                    }
                    else
                    {
                        attackTime = attackTime.Add(elapsed);
                        // Recovery: 0.3 s after the blow he returns to the walk animation and may
                        // chase or swing again.
                        if (attackTime.TotalSeconds > .3)
                        {
                            this.SetAnimation(0);
                            attack = false;
                            attacked = false;
                        }
                    }
                }
                else
                {
                    // A player under 50 away is moved toward and attacked in the same frame;
                    // between 50 and 300 he only chases, and beyond that he wanders.
                    float distance = Vector2.Distance(Player.PlayerOne.Position, Position);

                    if (distance < 300)
                    {
                        direction = Player.GetDirection(Position);
                        Move(direction * (moveSpeed * elapsed.Milliseconds));

                        if (distance < 50)
                        {
                            Attack();
                        }
                    }
                    else
                    {
                        Wander(elapsed);
                    }
                }
            }
        }

        /// <summary>
        /// Ignores view changes during an attack or block, so the facing stays as it was when that
        /// state began; the facing picks both the animation shown and SwordAttack's circle.
        /// </summary>
        protected override void SetView(float angle)
        {
            if (!attack && !block)
            {
                base.SetView(angle);
            }
        }

        public override HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
        {
            // A blow counts as from behind when it travels the way he faces. Front faces +Y, since
            // SwordAttack puts its circle at Y+50, so a hit with direction.Y > 0 comes from
            // behind. The other views follow the same rule.
            bool fromBehind = false;

            switch (View)
            {
                case SpriteView.Front:
                    fromBehind = direction.Y > 0;
                    break;
                case SpriteView.Back:
                    fromBehind = direction.Y < 0;
                    break;
                case SpriteView.Left:
                    fromBehind = direction.X < 0;
                    break;
                case SpriteView.Right:
                    fromBehind = direction.X > 0;
                    break;
            }

            HitResult result;

            // Blows land when they come from behind, during his own swing or at 10 damage or more;
            // e.g. 4 damage from the front is blocked, while 10 from the front is taken.
            if (fromBehind || attack || damage >= 10)
            {
                result = base.Hit(damage, direction, force, effects);

                // The pain sound only follows a hit the base accepted with real damage.
                if (result == HitResult.Hit && damage > 0)
                {
                    hitSoundI = XNSound.PlayIfFinished(hitSoundI, "humanhit", 1, XNMath.RandomBetween(.1f, .2f), Position, Area.Camera.Position);
                }
            }
            else
            {
                //sees the blow coming: blocks it, is pushed back a little and plays the clash
                this.SetAnimation(2);
                block = true;
                blockTime = System.TimeSpan.Zero;

                // None of the damage but half the knock-back still goes through the base; its
                // result is discarded and Blocked is reported.
                base.Hit(0, direction, force * .5f, effects);
                swordClashI = XNSound.PlayIfFinished(swordClashI, "swordclash", 1, 0, Position, Area.Camera.Position);

                result = HitResult.Blocked;
            }

            return result;
        }

        private void Attack()
        {
            // Clearing attacked makes Update wait for this swing's animation to finish before
            // striking.
            SetAnimation(1);
            attack = true;
            attacked = false;
        }

        private void SwordAttack()
        {
            // A 20-unit circle placed 50 units out in the facing direction; anything whose circle
            // touches it is struck.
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

            // A dead player is skipped; a living one takes 15 damage pushed away from him.
            if (Player.PlayerOne.State != Player.PlayerState.Dead && XNMath.CirclesIntersect(Player.PlayerOne.CollisionCircle, attackCircle))
            {
                Player.PlayerOne.Hit(15, XNMath.GetDirection(Position, Player.PlayerOne.Position), true);
            }

            foreach (XNPool<Container>.Node n in Area.Containers.ActiveNodes)
            {
                Container container = n.Item;

                // Only closed containers are struck, for 1 damage each.
                if (container.State == Container.ContainerState.Closed && XNMath.CirclesIntersect(container.BoundingCircle(), attackCircle))
                {
                    container.Hit(1, XNMath.GetDirection(Position, container.Position), false);
                }
            }

            for (int i = 0; i < AllEnemies.Count; i++)
            {
                Enemy enemy = AllEnemies[i];

                // Other living enemies take 1 damage with force 10; the check against this keeps
                // him from striking himself.
                if (enemy != this && enemy.State != EnemyState.Dead && XNMath.CirclesIntersect(enemy.BoundingCircle(), attackCircle))
                {
                    enemy.Hit(1, XNMath.GetDirection(Position, enemy.Position), 10f, new StatusEffects());
                }
            }
        }

        public override RectangleF BaseRectangle()
        {
            // Spans from 15 left of Position to 27 right of it, and 36 down from Position.Y.
            return new RectangleF(Position.X - 15, Position.Y, 42, 36);
        }
    }
}
