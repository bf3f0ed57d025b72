/*
 * Implements a boss enemy that, after a one-second intro pause, cycles between chasing the player,
 * close sword swings, shield blocks, counter-lunges and a stomp that starts a five-second spinning
 * charge. Update runs a state machine that checks block, then attack, then spin, then chase,
 * driven by the flags and timers below. Hit reads the same state, the facing and random rolls to
 * decide whether to take damage, block or set up a lunge, and it writes back into those flags and
 * the shared direction vector. Update calls SwordAttack once the attack wind-up ends, and Kill
 * sets off the explosion and light damage. For each view, animation slots 0 to 3 are walk, attack,
 * block and spin, in the order the constructor adds them.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XN;

namespace Dungeon
{
    /// <summary>
    /// Warlord
    /// </summary>
    public class Boss6 : Enemy
    {
        /// <summary>
        /// True from Initialise until one second of active time has passed; while it is set, Update
        /// only counts pauseTime and no behaviour runs.
        /// </summary>
        private bool pause;
        private TimeSpan pauseTime;
        /// <summary>
        /// Speeds are in units per millisecond of frame time: at a 16 ms frame, chasing moves 1.6
        /// units, spinning moves 4 and an attack dash moves 16.
        /// </summary>
        private float moveSpeed,
                      spinSpeed,
                      attackMoveSpeed;
        private TimeSpan speechTime;
        /// <summary>
        /// Shared heading: chasing and spinning re-aim it at the player every frame, Hit sets it to
        /// the reverse of an incoming blow for a counter-lunge, and the attack branch of Update
        /// dashes along it.
        /// </summary>
        private Vector2 direction;
        /// <summary>
        /// Update treats block, attack and spin as exclusive modes, checked in that order; attacked
        /// records that the current swing has already been resolved, and lunge selects the slower,
        /// longer counter-attack variant.
        /// </summary>
        private bool block,
                     attack,
                     attacked,
                     lunge;
        /// <summary>
        /// attackTime has two uses: during an attack it times the recovery after the swing, and
        /// while chasing it counts time since the last attack ended, which Hit compares against two
        /// seconds.
        /// </summary>
        private TimeSpan blockTime,
                         attackTime,
                         spinTime;
        private SoundEffect swordSound,
                           attackBigSound,
                           stompSound;
        private SoundEffectInstance hitSoundI;
        private XNParticleSystem stompParticles, explosionParticles;
        private bool spin;

        public Boss6()
        {
            Type = EnemyType.Boss;

            // DOWN
            AddAnimation(SpriteView.Front,
                new XNAnimation(
                    Content.Load<Texture2D>("Enemies/Textures/boss6front"),
                    new Vector2(37, 52),
                    "f",
                    0.1f));
            // LEFT
            AddAnimation(SpriteView.Left,
                new XNAnimation(
                    Content.Load<Texture2D>("Enemies/Textures/boss6right"),
                    new Vector2(40, 51),
                    "l",
                    0.1f));
            // UP
            AddAnimation(SpriteView.Back,
                new XNAnimation(
                    Content.Load<Texture2D>("Enemies/Textures/boss6back"),
                    new Vector2(35, 49),
                    "b",
                    0.1f));
            // RIGHT
            AddAnimation(SpriteView.Right,
                new XNAnimation(
                    Content.Load<Texture2D>("Enemies/Textures/boss6right"),
                    new Vector2(40, 51),
                    "r",
                    0.1f));
            // Left views reuse the right-facing textures mirrored horizontally; the same flip is
            // applied to the Left animation of each later set at slots 1, 2 and 3.
            GetAnimation(SpriteView.Left).SpriteEffect = SpriteEffects.FlipHorizontally;

            // ATTACK
            // DOWN
            AddAnimation(SpriteView.Front,
                new XNAnimation(
                    Content.Load<Texture2D>("Enemies/Textures/boss6frontattack"),
                    new Vector2(44, 80),
                    "fa",
                    0.5f,
                    XNAnimationFrameDirection.RIGHT,
                    false));
            // LEFT
            AddAnimation(SpriteView.Left,
                new XNAnimation(
                    Content.Load<Texture2D>("Enemies/Textures/boss6rightattack"),
                    new Vector2(74, 49),
                    "la",
                    0.5f,
                    XNAnimationFrameDirection.RIGHT,
                    false));
            // UP
            AddAnimation(SpriteView.Back,
                new XNAnimation(
                    Content.Load<Texture2D>("Enemies/Textures/boss6backattack"),
                    new Vector2(40, 74),
                    "ba",
                    0.5f,
                    XNAnimationFrameDirection.RIGHT,
                    false));
            // RIGHT
            AddAnimation(SpriteView.Right,
                new XNAnimation(
                    Content.Load<Texture2D>("Enemies/Textures/boss6rightattack"),
                    new Vector2(74, 49),
                    "ra",
                    0.5f,
                    XNAnimationFrameDirection.RIGHT,
                    false));
            GetAnimation(SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

            // BLOCK
            // DOWN
            AddAnimation(SpriteView.Front,
                new XNAnimation(
                    Content.Load<Texture2D>("Enemies/Textures/boss6frontblock"),
                    new Vector2(37, 50),
                    "fb",
                    0.5f,
                    XNAnimationFrameDirection.RIGHT,
                    false));
            // LEFT
            AddAnimation(SpriteView.Left,
                new XNAnimation(
                    Content.Load<Texture2D>("Enemies/Textures/boss6rightblock"),
                    new Vector2(40, 49),
                    "lb",
                    0.5f,
                    XNAnimationFrameDirection.RIGHT,
                    false));
            // UP
            AddAnimation(SpriteView.Back,
                new XNAnimation(
                    Content.Load<Texture2D>("Enemies/Textures/boss6backblock"),
                    new Vector2(35, 47),
                    "bb",
                    0.5f,
                    XNAnimationFrameDirection.RIGHT,
                    false));
            // RIGHT
            AddAnimation(SpriteView.Right,
                new XNAnimation(
                    Content.Load<Texture2D>("Enemies/Textures/boss6rightblock"),
                    new Vector2(40, 49),
                    "rb",
                    0.5f,
                    XNAnimationFrameDirection.RIGHT,
                    false));
            GetAnimation(SpriteView.Left, 2).SpriteEffect = SpriteEffects.FlipHorizontally;

            // SPIN
            // DOWN
            AddAnimation(SpriteView.Front,
                new XNAnimation(
                    Content.Load<Texture2D>("Enemies/Textures/boss6spin"),
                    new Vector2(67, 76),
                    "fs",
                    0.1f));
            // LEFT
            AddAnimation(SpriteView.Left,
                new XNAnimation(
                    Content.Load<Texture2D>("Enemies/Textures/boss6spin"),
                    new Vector2(67, 76),
                    "ls",
                    0.1f));
            // UP
            AddAnimation(SpriteView.Back,
                new XNAnimation(
                    Content.Load<Texture2D>("Enemies/Textures/boss6spin"),
                    new Vector2(67, 76),
                    "bs",
                    0.1f));
            // RIGHT
            AddAnimation(SpriteView.Right,
                new XNAnimation(
                    Content.Load<Texture2D>("Enemies/Textures/boss6spin"),
                    new Vector2(67, 76),
                    "rs",
                    0.1f));
            // The spin uses one texture for every view, and its Left copy is flipped like the
            // other left animations.
            GetAnimation(SpriteView.Left, 3).SpriteEffect = SpriteEffects.FlipHorizontally;

            Scale = new Vector2(1.3f);
            SetView(SpriteView.Front);
            // Starts on the front walk animation; Initialise later calls Play so that it runs.
            SetAnimation(0);

            // The explosion system is fed only by Kill and the shockwave only by the stomp in
            // Update; Draw draws both.
            explosionParticles = new ParticleDynamite(Content.Load<Texture2D>("Particles/explosion"), 5);
            explosionParticles.SortLevel = 2;

            stompParticles = new ParticleShockwave(Content.Load<Texture2D>("Particles/explosion"), 1);
            stompParticles.SortLevel = 6;

            // SOUND
            swordSound = Content.Load<SoundEffect>("Enemies/Sounds/sword");
            attackBigSound = Content.Load<SoundEffect>("Enemies/Sounds/humanattackbig");
            stompSound = Content.Load<SoundEffect>("Sounds/slam");

            SetShadowProperties(new Vector2(Width / 20.0f), new Vector2(0, 32));
        }

        /// <summary>
        /// Initialise instance
        /// </summary>
        /// <param name="area">Area in which the sprite appears</param>
        /// <param name="section">Section in which the sprite appears</param>
        public override void Initialise(Area area, Section section)
        {
            // The base class is initialised first; the fields below then reset every timer and
            // mode flag, so the same instance can be reused for a new fight.
            base.Initialise(area, section);

            moveSpeed = 0.1f;
            spinSpeed = 0.25f;
            attackMoveSpeed = 1.0f;

            Health = 100;
            Play(true);

            // Timekeeping
            speechTime = TimeSpan.Zero;
            blockTime = TimeSpan.Zero;
            attackTime = TimeSpan.Zero;
            spinTime = TimeSpan.Zero;

            // Reset states
            spin = false;
            block = false;
            attack = false;
            attacked = false;
            lunge = false;

            ImmuneEffects = new StatusEffects(true, true, true);

            // Removes any shockwave left over from an earlier use of this instance.
            stompParticles.Clear();

            // Re-arms the intro: Update waits one second on pauseTime before it shows the boss
            // screen and starts any behaviour.
            pause = true;
            pauseTime = TimeSpan.Zero;
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="elapsed">Time elapsed since last call</param>
        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);

            // Behaviour runs only while the boss is Active, but the particle updates at the end
            // run in every state, so the explosion started by Kill keeps animating.
            if (State == EnemyState.Active)
            {
                if (pause)
                {
                    pauseTime += elapsed;

                    if (pauseTime.TotalSeconds >= 1)
                    {
                        // Because pause is cleared in the same step, the boss screen is shown only
                        // once per Initialise.
                        GameplayScreen.Instance.ShowBossScreen(5);
                        pause = false;
                    }
                }
                else
                {
                    speechTime += elapsed;

                    // A block lasts just over 0.2 s and then returns to the walk animation; no
                    // other branch runs meanwhile, so the boss stands still while blocking.
                    if (block)
                    {
                        blockTime += elapsed;

                        if (blockTime.TotalSeconds > 0.2f)
                        {
                            blockTime = TimeSpan.Zero;
                            block = false;
                            SetAnimation(0);
                        }
                    }
                    else if (attack)
                    {
                        // Attack time
                        if (!attacked)
                        {
                            // Attack animations do not loop, so IsFinished marks the end of the
                            // wind-up, whose pace is the FrameTime set when the attack began (0.1
                            // s for a swing, 0.5 s for a lunge).
                            if (AnimationController.IsFinished)
                            {
                                // The strike is resolved exactly once per attack, because attacked
                                // is set right after it.
                                SwordAttack();

                                attacked = true;
                                attackTime = TimeSpan.Zero;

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
                            // Get attack time
                            float time = 0.2f;

                            // Recovery after the strike lasts 0.2 s for a normal swing and 1.0 s
                            // after a lunge; then every attack flag is cleared and the walk
                            // animation resumes.
                            if (lunge)
                            {
                                time = 1.0f;
                            }

                            // Increase
                            attackTime += elapsed;

                            if (attackTime.TotalSeconds > time)
                            {
                                SetAnimation(0);
                                attack = false;
                                attacked = false;
                                lunge = false;
                                attackTime = TimeSpan.Zero;
                            }
                        }

                        // Do lunge
                        float attackTimeMax = 0.02f;

                        // The dash runs only after the wind-up, while attackTime is under the
                        // limit. At 16 ms frames a swing moves on the frames where attackTime is 0
                        // and 16 ms, about 32 units. A lunge moves on 0 through 96 ms, 7 frames of
                        // 16 units, about 112 units. The strike circle is placed before the first
                        // dash step.
                        if (lunge)
                        {
                            attackTimeMax = 0.1f;
                        }

                        if (AnimationController.IsFinished &&
                            attackTime.TotalSeconds < attackTimeMax)
                        {
                            // Milliseconds is only the millisecond part of the TimeSpan, which
                            // matches the frame time for any frame under a second.
                            Move(direction * (attackMoveSpeed * elapsed.Milliseconds));
                        }
                    }
                    else if (spin)
                    {
                        // A spin lasts 5 s from the stomp; for its first 0.5 s the boss stays in
                        // place, then it homes on the player at spinSpeed, re-aiming every frame.
                        spinTime += elapsed;

                        if (spinTime.TotalSeconds >= 5)
                        {
                            SetAnimation(0);
                            spinTime = TimeSpan.Zero;
                            spin = false;
                        }

                        if (spinTime.TotalSeconds >= 0.5)
                        {
                            direction = Player.GetDirection(Position);
                            Move(direction * (spinSpeed * elapsed.Milliseconds));
                        }
                    }
                    else
                    {
                        // The idle branch reuses spinTime, so a stomp comes after 5 s spent in
                        // this branch; time spent blocking or attacking is not counted.
                        spinTime += elapsed;

                        // Check spin
                        if (spinTime.TotalSeconds >= 5)
                        {
                            // The stomp centre is a third of the sprite height below Position, and
                            // the player is affected only within 200 units of that point.
                            Vector2 stomp =
                                new Vector2(Position.X, Position.Y + (Height / 3f));

                            if (Vector2.Distance(stomp, Player.PlayerOne.Position) <= 200)
                            {
                                Player.PlayerOne.SetStatusEffects(
                                    new StatusEffects(false, false, true) ,
                                    XNMath.GetDirection(Position, Player.PlayerOne.Position));
                            }

                            stompParticles.Add(stomp, Color.White, Color.Black);

                            GameplayScreen.Instance.Shake(Player.PlayerOne.PlayerIndex, 10, TimeSpan.FromMilliseconds(100));
                            XNSound.Play(stompSound, 1, 0, Position, Area.Camera.Position);

                            // Switches to the spin animation (slot 3) and sets spin, so the chase
                            // below is skipped this frame and the spin branch takes over from the
                            // next one.
                            SetAnimation(3);
                            Play(true);

                            spinTime = TimeSpan.Zero;
                            spin = true;
                        }

                        if (!spin)
                        {
                            // Look for player
                            float distance = Vector2.Distance(Player.PlayerOne.Position, Position);

                            direction = Player.GetDirection(Position);
                            Move(direction * (moveSpeed * elapsed.Milliseconds));

                            // Attack?
                            if (distance < 50.0f)
                            {
                                // Within 50 units, measured before this frame's move, a swing
                                // starts with a 0.1 s frame time; a lunge from Hit uses 0.5 s
                                // instead.
                                SetAnimation(1);
                                CurrentAnimation.FrameTime = 0.1f;

                                attackTime = TimeSpan.Zero;
                                attack = true;
                            }

                            // This runs on every chase frame, including the one that starts an
                            // attack, so a new attack's timer starts at this frame's elapsed time
                            // rather than zero.
                            attackTime += elapsed;
                        }
                    }
                }
            }

            explosionParticles.Update(elapsed);
            stompParticles.Update(elapsed);
        }

        /// <summary>
        /// Ignores facing changes while spinning, attacking or blocking, so the current view is
        /// kept and with it the animation and the side SwordAttack strikes toward.
        /// </summary>
        protected override void SetView(float angle)
        {
            if (!(spin || attack || block))
            {
                base.SetView(angle);
            }
        }

        /// <summary>
        /// Hits sprite
        /// </summary>
        /// <param name="force">Force from incoming attack</param>
        /// <returns>Whether the attack hit the enemy</returns>
        public override HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
        {
            // Checks run in this order: during a spin every blow lands at quarter force. Otherwise
            // a 1-in-4 roll, or being mid-attack, makes it land at full force. Failing both, only
            // a blow travelling the way the boss faces lands, and anything else is defended by a
            // block or a counter-lunge.
            HitResult result = HitResult.Blocked;
            bool counterAttack = false;

            // Always hit during spin
            if (spin)
            {
                result = base.Hit(damage, direction, force * 0.25f, effects);
            }
            else if (XNMath.Random.Next(4) == 1 ||
                     attack)
            {
                result = base.Hit(damage, direction, force, effects);
            }
            else
            {
                // Get hit direction
                switch (View)
                {
                    // Front faces down (SwordAttack strikes at +Y for it), so a blow with positive
                    // Y travels the way the boss faces and comes from behind; each other view
                    // applies the same rule on its own axis.
                    case SpriteView.Front:
                        if (direction.Y > 0)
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
                    case SpriteView.Back:
                        if (direction.Y < 0)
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

                // Check hit
                if (result == HitResult.Hit)
                {
                    result = base.Hit(damage, direction, force, effects);
                }
                else
                {
                    // Defend
                    if (block)
                    {
                        // While already blocking, the blow does no damage and gives half
                        // knock-back, and the block timer is not restarted.
                        base.Hit(0, direction, force * 0.5f, effects);
                    }
                    else
                    {
                        // A new block is chosen on a coin flip, or always when less than two
                        // seconds have passed since the last attack ended; otherwise the boss
                        // takes full knock-back without damage and counter-attacks.
                        if (XNMath.Random.Next(2) == 0 ||
                            attackTime.TotalSeconds < 2)
                        {
                            SetAnimation(2);

                            block = true;
                            blockTime = TimeSpan.Zero;

                            base.Hit(0, direction, force * 0.5f, effects);
                        }
                        else
                        {
                            base.Hit(0, direction, force, effects);
                            counterAttack = true;
                        }
                    }

                    // A defended blow always reports Blocked, whatever the zero-damage base.Hit
                    // returned.
                    result = HitResult.Blocked;
                }
            }

            // The counter is a lunge back toward where the blow came from, with a 0.5 s per frame
            // wind-up; Update's attack branch then runs it.
            if (counterAttack)
            {
                attack = true;
                lunge = true;

                SetAnimation(1);
                CurrentAnimation.FrameTime = 0.5f;

                // The parameter shadows the field, so the this. prefix is what stores the lunge
                // heading in the field.
                this.direction = -direction;
                attackTime = TimeSpan.Zero;
            }

            // Play on impact
            if (result == HitResult.Hit &&
                damage > 0)
            {
                // Only landed hits that carry damage play the hit sound, so defended blows stay
                // silent.
                hitSoundI = XNSound.PlayIfFinished(hitSoundI, "humanhit", 1, XNMath.RandomBetween(0.1f, 0.2f), Position, Area.Camera.Position);
            }

            return result;
        }

        /// <summary>
        /// Perform sword attack
        /// </summary>
        private void SwordAttack()
        {
            // Get circle
            Circle cir = new Circle();
            // Places a 20-unit strike circle 50 units from Position on the side of the current
            // view; SetView freezes the view during an attack, so this is the facing held when the
            // attack began.
            switch (View)
            {
                case SpriteView.Back:
                    cir = new Circle(new Vector2(Position.X, Position.Y - 50), 20);
                    break;
                case SpriteView.Right:
                    cir = new Circle(new Vector2(Position.X + 50, Position.Y), 20);
                    break;
                case SpriteView.Front:
                    cir = new Circle(new Vector2(Position.X, Position.Y + 50), 20);
                    break;
                case SpriteView.Left:
                    cir = new Circle(new Vector2(Position.X - 50, Position.Y), 20);
                    break;
            }

            // Check player
            if (Player.PlayerOne.State != Player.PlayerState.Dead &&
                XNMath.CirclesIntersect(Player.PlayerOne.CollisionCircle, cir))
            {
                // The player takes 15 damage; closed containers and other living enemies inside
                // the circle each take 1, so swings also break containers and hurt other enemies.
                Player.PlayerOne.Hit(15, XNMath.GetDirection(Position, Player.PlayerOne.Position), true);
            }
            // Check containers
            foreach (XNPool<Container>.Node node in Area.Containers.ActiveNodes)
            {
                Container container = node.Item;

                if (container.State == Container.ContainerState.Closed &&
                    XNMath.CirclesIntersect(container.BoundingCircle(), cir))
                {
                    container.Hit(1, XNMath.GetDirection(Position, container.Position), false);
                }
            }
            // Check enemies
            for (int i = 0; i < Enemy.AllEnemies.Count; i++)
            {
                Enemy enemy = Enemy.AllEnemies[i];

                // Excluding this boss keeps the swing from hitting itself.
                if (enemy != this &&
                    enemy.State != EnemyState.Dead &&
                    XNMath.CirclesIntersect(enemy.BoundingCircle(), cir))
                {
                    enemy.Hit(1, XNMath.GetDirection(Position, enemy.Position), 10, new StatusEffects());
                }
            }
        }

        public override void Kill(Vector2 direction)
        {
            base.Kill(direction);

            // After the base kill, the boss bursts in an explosion, hits every non-spot light that
            // is not yet destroyed within 500 units, stops the music and sets the player's
            // MasterDefeated flag.
            explosionParticles.Add(Position);

            // Check for lights
            Circle cir = new Circle(Position, 500);
            foreach (XNPool<Light>.Node node in Area.Lights.ActiveNodes)
            {
                Light light = node.Item;

                if (light.Type != LightType.Spot &&
                    !light.Destroyed &&
                    XNMath.CirclesIntersect(light.BoundingCircle(), cir))
                {
                    light.Hit(XNMath.GetDirection(Position, light.Position));
                }
            }

            XNMusic.Instance.Stop(true);

            Player.PlayerOne.MasterDefeated = true;
        }

        /// <summary>
        /// Gets bounding rectangle
        /// </summary>
        /// <returns>Rectangle</returns>
        public override RectangleF BaseRectangle()
        {
            // Footprint 42 wide and 36 tall, starting 15 units left of Position at Position.Y, so
            // it spans X from -15 to +27 and extends downward from the boss's origin.
            return new RectangleF(
                Position.X - 15,
                Position.Y,
                42,
                36);
        }

        /// <summary>
        /// Draw sprite
        /// </summary>
        /// <param name="elapsed">The time elapsed since last call</param>
        /// <param name="batch">SpriteBatch object to use</param>
        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            // Both particle systems draw with the same batch, ahead of the boss sprite.
            explosionParticles.Draw(batch);
            stompParticles.Draw(batch);

            base.Draw(elapsed, batch);
        }
    }
}
