/*
 * An enemy that cycles between a dazed phase and a spinning phase, with `time` and `spin` holding
 * the shared phase state. While dazed, a sprite rotates above its head. After 2 seconds it stomps:
 * it sends out a shockwave, shakes the screen and applies status effects to a nearby player, then
 * switches to the spin animation. While spinning, it wanders on a jittering heading and calls
 * SpinAttack every frame, which damages the player, closed containers and other enemies inside a
 * 40-pixel circle. After 3 seconds it returns to the dazed phase. Hits taken while spinning are
 * filtered, and on death three pot fragments scatter and slide to a stop.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;
using Microsoft.Xna.Framework.Audio;

namespace Dungeon
{
    public class Fighter3 : Enemy
    {
        /// <summary>
        /// A fragment thrown out on death. It moves through the area with a speed that decays until
        /// it stops.
        /// </summary>
        class PotPart : XNSprite
        {
            Area area;
            Section section;
            float velocity;
            Vector2 direction;
            bool stopped;


            public PotPart(Texture2D texture) : base(texture)
            {
                this.SortLevel = 7;
            }

            public void Initialise(Vector2 position, Vector2 direction, Area area, Section section)
            {
                this.area = area;
                this.section = section;
                this.Position = position;
                this.direction = direction;
                // The starting speed is random between 10 and 25. With a 16 ms frame it drops by
                // 0.8 each update, so a speed of 20 stops after about 25 updates.
                this.velocity = XNMath.RandomBetween(10, 25);
                stopped = false;

                this.Scale = new Vector2(2);
            }

            public void Update(TimeSpan elapsed)
            {
                // Once stopped, the fragment stays where it is until Initialise is called again.
                if (stopped) return;

                // The section, position and direction are passed by ref, so Area.Move can change
                // all three, including the section the fragment belongs to.
                area.Move(ref section, ref this.Position, ref direction, velocity);
                // Spin is tied to speed, so the fragment turns more slowly as it slows down.
                this.Rotation += velocity * 0.1f;

                velocity -= 0.05f * elapsed.Milliseconds;

                if (velocity <= 0)
                    stopped = true;
            }
        }

        TimeSpan pauseTime;
        float moveSpeed;
        TimeSpan time;
        TimeSpan changeDirectionTime;
        XNSprite dazedSprite;
        PotPart[] parts;
        SoundEffect stompSound;
        SoundEffect smashSound;
        SoundEffectInstance hitSoundI;
        SoundEffectInstance swordClashI;
        XNParticleSystem stompParticles;
        bool spin;

        public Fighter3()
        {
            // Index 0 for each view is the dazed animation, with 39x48 frames at 0.25 s per frame.
            this.AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighter3dazed"), new Vector2(39, 48), "fd", 0.25f));
            this.AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighter3dazed"), new Vector2(39, 48), "ld", 0.25f));
            this.AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighter3dazed"), new Vector2(39, 48), "bd", 0.25f));
            this.AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighter3dazed"), new Vector2(39, 48), "rd", 0.25f));
            // Left has no mirrored art, so its animation is flipped horizontally.
            GetAnimation(SpriteView.Left).SpriteEffect = SpriteEffects.FlipHorizontally;

            // Index 1 for each view is the spin animation, with larger 67x76 frames at 0.075 s per
            // frame. SetAnimation(1) selects it during the spin phase.
            this.AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighter3spin"), new Vector2(67, 76), "fs", 0.075f));
            this.AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighter3spin"), new Vector2(67, 76), "ls", 0.075f));
            this.AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighter3spin"), new Vector2(67, 76), "bs", 0.075f));
            this.AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighter3spin"), new Vector2(67, 76), "rs", 0.075f));
            // The index 1 argument targets the spin animation for Left, which also needs flipping.
            GetAnimation(SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

            this.Scale = new Vector2(1.3f);

            this.SetView(SpriteView.Front);
            this.SetAnimation(0);

            // The three fragments are created once here and reused on each death. Their textures
            // are numbered part0 to part2.
            parts = new PotPart[3];
            for (int i = 0; i < 3; i++)
            {
                parts[i] = new PotPart(Content.Load<Texture2D>("Enemies/Textures/imppot2part" + i));
            }

            dazedSprite = new XNSprite(Content.Load<Texture2D>("Player/dazed"));
            dazedSprite.SortLevel = 2;

            this.stompParticles = new ParticleShockwave(Content.Load<Texture2D>("Particles/explosion"), 1);
            stompParticles.SortLevel = 6;

            stompSound = Content.Load<SoundEffect>("Sounds/slam");
            smashSound = Content.Load<SoundEffect>("Sounds/smash");

            this.SetShadowProperties(new Vector2(Width / 20), new Vector2(0, 32));
        }

        /// <summary>
        /// Resets every per-life value, so a reused instance always starts in the dazed phase with
        /// 12 health and no leftover shockwave particles.
        /// </summary>
        public override void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);

            moveSpeed = 0.15f;
            Health = 12;
            Play(true);
            time = TimeSpan.Zero;
            changeDirectionTime = TimeSpan.Zero;
            spin = false;
            ImmuneEffects = new StatusEffects(false, true, false);
            stompParticles.Clear();
            pauseTime = TimeSpan.Zero;
        }

        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);

            if (State == EnemyState.Active)
            {
                if (spin)
                {
                    // Each frame the heading is nudged by up to ±0.1 radians. At 0.15 px/ms, a 16
                    // ms frame moves it 2.4 pixels.
                    moveDirection = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(moveDirection) + XNMath.RandomBetween(-0.1f, 0.1f));
                    Move(moveDirection * moveSpeed * elapsed.Milliseconds);
                    changeDirectionTime += elapsed;

                    // After more than a second, the jitter is replaced by a completely random
                    // heading.
                    if (changeDirectionTime.TotalSeconds > 1)
                    {
                        moveDirection = XNMath.DirectionFromAngle(XNMath.RandomBetween(0, MathHelper.TwoPi));
                        changeDirectionTime = TimeSpan.Zero;
                    }

                    SpinAttack();

                    time += elapsed;
                    // When the spin phase ends, the dazed sprite is placed at once. Draw shows it
                    // as soon as spin is false, which may happen before the next Update.
                    if (time.TotalSeconds >= 3)
                    {
                        SetAnimation(0);
                        time = TimeSpan.Zero;
                        spin = false;
                        dazedSprite.Position = new Vector2(Position.X, Position.Y - 35);
                    }
                }
                else
                {
                    dazedSprite.Position = new Vector2(Position.X, Position.Y - 35);
                    // The dazed sprite turns at 10 radians per second.
                    dazedSprite.Rotation += 10 * (float)elapsed.TotalSeconds;

                    time += elapsed;
                    if (time.TotalSeconds >= 2)
                    {
                        // The stomp point sits a third of the sprite's height below Position.
                        Vector2 stompPos = new Vector2(Position.X, Position.Y + (Height / 3));

                        // Only a player within 200 pixels of the stomp point is affected.
                        // Direction is measured from this enemy's position to the player.
                        if (Vector2.Distance(stompPos, Player.PlayerOne.Position) <= 200)
                            Player.PlayerOne.SetStatusEffects(new StatusEffects(false, false, true), XNMath.GetDirection(this.Position, Player.PlayerOne.Position));

                        stompParticles.Add(stompPos, Color.White, Color.Black);
                        GameplayScreen.Instance.Shake(Player.PlayerOne.PlayerIndex, 10, TimeSpan.FromMilliseconds(100));
                        XNSound.Play(stompSound, 1, 0, this.Position, Area.Camera.Position);

                        SetAnimation(1); Play(true);
                        time = TimeSpan.Zero;
                        spin = true;
                    }
                }
            }
            else if (State == EnemyState.Dead)
            {
                // Once dead, only the fragments are animated.
                foreach (PotPart p in parts)
                    p.Update(elapsed);
            }

            // The shockwave keeps updating in every state, so an effect started before death still
            // plays out.
            stompParticles.Update(elapsed);
        }

        void SpinAttack()
        {
            // The attack circle has a radius of 40 and is centred on Position.
            Circle swordCircle = new Circle(new Vector2(Position.X, Position.Y), 40);
            // A dead player is skipped and is not hit again.
            if (Player.PlayerOne.State != Player.PlayerState.Dead && XNMath.CirclesIntersect(Player.PlayerOne.CollisionCircle, swordCircle))
                Player.PlayerOne.Hit(15, XNMath.GetDirection(this.Position, Player.PlayerOne.Position), true);

            foreach (XNPool<Container>.Node n in Area.Containers.ActiveNodes)
            {
                Container container = n.Item;
                // Only closed containers are hit, for 1 damage each.
                if (container.State == Container.ContainerState.Closed && XNMath.CirclesIntersect(container.BoundingCircle(), swordCircle))
                    container.Hit(1, XNMath.GetDirection(this.Position, container.Position), false);
            }

            for (int i = 0; i < Enemy.AllEnemies.Count; i++)
            {
                Enemy e = Enemy.AllEnemies[i];
                // The enemy excludes itself, and skips dead enemies. Each hit deals 1 damage with
                // force 10 and an empty StatusEffects.
                if (e != this && e.State != EnemyState.Dead && XNMath.CirclesIntersect(e.BoundingCircle(), swordCircle))
                    e.Hit(1, XNMath.GetDirection(this.Position, e.Position), 10, new StatusEffects());
            }
        }

        /// <summary>
        /// This override has an empty body, so calls that pass an angle leave the current view as
        /// it is.
        /// </summary>
        protected override void SetView(float angle)
        {
        }

        public override HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
        {
            // The initial Blocked is always overwritten by one of the base.Hit calls below.
            HitResult result = HitResult.Blocked;
            if (spin)
            {
                // While spinning, only hits of 10 or more get through. A hit of 5 becomes 0 and
                // one of 12 stays 12, and knockback force is cut to a quarter either way.
                damage = damage > 9 ? damage : 0;
                result = base.Hit(damage, direction, force * 0.25f, effects);
                // The clash sound plays on every hit taken while spinning, whatever the result.
                swordClashI = XNSound.PlayIfFinished(swordClashI, "swordclash", 1, 0, this.Position, Area.Camera.Position);
            }
            else
            {
                result = base.Hit(damage, direction, force, effects);
            }
            // The hurt sound needs both a registered hit and non-zero damage, so a hit zeroed
            // during the spin stays silent.
            if (result == HitResult.Hit && damage > 0)
                hitSoundI = XNSound.PlayIfFinished(hitSoundI, "humanhit", 1, XNMath.RandomBetween(0.1f, 0.2f), this.Position, Area.Camera.Position);
            return result;
        }

        public override void Kill(Vector2 direction)
        {
            base.Kill(direction);

            foreach (PotPart p in parts)
            {
                // Each fragment flies along the kill direction, turned by a random angle of up to
                // ±1 radian.
                float angle = XNMath.AngleFromDirection(direction);
                p.Initialise(this.Position, XNMath.DirectionFromAngle(angle + XNMath.RandomBetween(-1, 1)), Area, Section);
            }

            XNSound.Play(smashSound, 1, 0, this.Position, Area.Camera.Position);
        }

        public override RectangleF BaseRectangle()
        {
            // A 42x36 box that starts 15 pixels left of Position and extends down from Position.Y.
            return new RectangleF(Position.X - 15, Position.Y, 42, 36);
        }

        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            // Particles are drawn first, then the fragments once dead, or the dazed sprite only
            // when not spinning, and the body last.
            stompParticles.Draw(batch);

            if (State == EnemyState.Dead)
                foreach (PotPart p in parts)
                    p.Draw(batch);
            else if(spin == false)
                dazedSprite.Draw(batch);

            base.Draw(elapsed, batch);
        }
    }
}
