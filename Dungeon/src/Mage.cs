/*
 * Drives a ranged caster enemy that keeps a middle distance from player one, shoots projectile
 * clusters, and runs and teleports away when the player gets close. Each update picks one
 * behaviour by priority. A short attack pose comes first, then fleeing, then the distance bands:
 * start fleeing at 150 or less, hold and shoot between 150 and 300, wander beyond 300. Projectiles
 * come from a pool of size one, so at most one cluster is in flight. The pool is updated and drawn
 * every frame whatever the mage's state. The SetView override works with the attack flag to lock
 * the facing while the attack animation plays.
 */
namespace Dungeon
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using Microsoft.Xna.Framework.Audio;

    using System;

    using XN;

    public class Mage : Enemy
    {
        float speed;
        Vector2 direction;

        /// <summary>
        /// Capacity 1, so a new shot is only possible once the previous cluster has finished and
        /// been returned.
        /// </summary>
        XNPool<MageProjectileCluster> projectiles;

        /// <summary>
        /// Accumulates only while the mage is in the 150–300 shooting band; one second of
        /// accumulated time allows a shot.
        /// </summary>
        TimeSpan shotDelay;
        /// <summary>
        /// True for 0.3 s after a shot, while the non-looping attack animation (index 1) plays and
        /// the view is frozen.
        /// </summary>
        bool attack;

        bool flee;

        /// <summary>
        /// Times the attack pose; fleeTime counts time spent fleeing toward the next teleport.
        /// </summary>
        TimeSpan attackTime;
        TimeSpan fleeTime;

        SoundEffect shootSound;
        SoundEffectInstance hitSoundI;

        public Mage()
        {
            AddAnimation(XN4DirectionSprite.SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/magefront"), new Vector2(39, 50), "f", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/mageright"), new Vector2(35, 51), "l", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/mageback"), new Vector2(45, 47), "b", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/mageright"), new Vector2(35, 51), "r", 0.1f, XNAnimationFrameDirection.RIGHT, true)); GetAnimation(XN4DirectionSprite.SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

            // Index 1 in each view is the attack animation, which unlike index 0 is created not
            // looping.
            AddAnimation(XN4DirectionSprite.SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/magefrontattack"), new Vector2(39, 48), "fa", 0.1f, XNAnimationFrameDirection.RIGHT, false));
            AddAnimation(XN4DirectionSprite.SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/magerightattack"), new Vector2(35, 49), "la", 0.1f, XNAnimationFrameDirection.RIGHT, false));
            AddAnimation(XN4DirectionSprite.SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/magebackattack"), new Vector2(45, 45), "ba", 0.1f, XNAnimationFrameDirection.RIGHT, false));
            AddAnimation(XN4DirectionSprite.SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/magerightattack"), new Vector2(35, 49), "ra", 0.1f, XNAnimationFrameDirection.RIGHT, false)); GetAnimation(XN4DirectionSprite.SpriteView.Right, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

            SetView(XN4DirectionSprite.SpriteView.Front);
            SetAnimation(0);

            projectiles = new XNPool<MageProjectileCluster>(1);

            shootSound = Content.Load<SoundEffect>("Sounds/flash");

            SetShadowProperties(new Vector2(Width/20f), new Vector2(0, Height/2f));
        }

        public override void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);

            // Units per millisecond: approaching moves 1.6 units on a 16 ms frame, fleeing at
            // double speed moves 3.2.
            speed = 0.1f;
            Health = 6;

            Play(true);

            attack = false;
            attackTime = TimeSpan.Zero;
            flee = false;
            fleeTime = TimeSpan.Zero;

            ImmuneEffects = new StatusEffects(false, true, false);
        }

        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);
            if (State == EnemyState.Active && HasControl)
            {
                Single distance = Vector2.Distance(Player.PlayerOne.Position, Position);
                if (attack)
                {
                    attackTime += elapsed;
                    if (attackTime.TotalSeconds > 0.3f)
                    {
                        SetAnimation(0);
                        attack = false;
                        attackTime = TimeSpan.Zero;
                    }
                }
                else if (flee)
                {
                    // Moves directly away from the player at twice the normal speed.
                    direction = -Player.GetDirection(Position);
                    Move(direction * (speed * 2 * elapsed.Milliseconds));
                    fleeTime += elapsed;
                    // After 1.5 s of fleeing the mage teleports to a free section, if the area has
                    // one. Otherwise it only resets the timer and keeps running.
                    if (fleeTime.TotalSeconds >= 1.5)
                    {
                        Section s = Area.GetFreeSection();
                        if (s != null)
                        {
                            Area.AddFlash(Position, new Vector2(Scale.X), Color.White);
                            Section = s;
                            // Lands at a random offset of up to about a third of the section's
                            // width and height from the section's position; with a 300-wide
                            // section that is roughly ±100 units.
                            Position = s.Position + new Vector2(XNMath.Random.Next(-s.Width / 3, s.Width / 3), XNMath.Random.Next(-s.Height / 3, s.Height / 3));
                            Area.AddFlash(Position, new Vector2(Scale.X), Color.White);
                        }
                        fleeTime = TimeSpan.Zero;
                    }
                    // Fleeing ends only once the player is 300 or more units away, so the mage
                    // won't resume shooting until it has fully broken off.
                    if (distance >= 300)
                    {
                        flee = false;
                        fleeTime = TimeSpan.Zero;
                    }
                }
                else if (distance <= 150)
                    flee = true;
                else if (distance <= 300 && distance > 150)
                {
                    direction = Player.GetDirection(Position);
                    // It only closes in while 200 or more units away, so it holds position
                    // anywhere from just over 150 up to 200 and shoots from there.
                    if (distance >= 200)
                        Move(direction * (speed * (elapsed.Milliseconds)));

                    shotDelay += elapsed;
                    // Firing needs both the one-second delay and a free pool slot; the shot uses
                    // the direction just computed toward the player.
                    if (shotDelay.TotalSeconds >= 1 && projectiles.AvailableCount > 0)
                    {
                        projectiles.Get().Item.Initialise(Area, Section, Position, direction, 0.15f);
                        shotDelay = TimeSpan.Zero;

                        attack = true;
                        SetAnimation(1);

                        XNSound.Play(shootSound, 0.5f, 0.5f, Position, Area.Camera.Position);
                    }
                }
                else if (distance > 300)
                    Wander(elapsed);
            }

            // Clusters are updated even when the mage is inactive, so shots already fired finish
            // on their own.
            foreach (XNPool<MageProjectileCluster>.Node e in projectiles.ActiveNodes)
            {
                e.Item.Update(elapsed);
                if (e.Item.Finished)
                    projectiles.FlagForReturn(e);
            }

            // Finished clusters are only flagged inside the loop and returned together here, after
            // the enumeration of active nodes has ended.
            projectiles.ReturnAllFlagged();
        }

        protected override void SetView(Single angle)
        {
            // While the attack pose is shown the view is not changed, so the attack animation
            // keeps the facing it started with.
            if (!attack)
                base.SetView(angle);
        }

        public override HitResult Hit(Int32 damage, Vector2 direction, Single force, StatusEffects effects)
        {
            if (damage > 0)
                hitSoundI = XNSound.PlayIfFinished(hitSoundI, "humanhit", 1.0f, XNMath.RandomBetween(0.1f, 0.2f), Position, Area.Camera.Position);
            return base.Hit(damage, direction, force, effects);
        }

        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            base.Draw(elapsed, batch);

            // Projectiles are drawn after the mage, so they appear over its sprite.
            foreach (XNPool<MageProjectileCluster>.Node e in projectiles.ActiveNodes)
                e.Item.Draw(batch);
        }
    }
}
