/*
 * An enemy that starts each life with a status effect applied to itself and, while active, keeps
 * dropping fires at its position. The countdown begins at zero, so the first batch appears on the
 * first active update. After that, a new batch of one to three fires follows every 100 ms.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    public class Firey : Enemy
    {
        TimeSpan addFiresTime = TimeSpan.Zero;

        public Firey()
        {
            this.AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterfront"), new Vector2(37, 60), "f", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            // There is no left-facing art, so the right-facing texture is loaded again and
            // flipped.
            this.AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterright"), new Vector2(40, 49), "l", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            this.AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterback"), new Vector2(35, 47), "b", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            this.AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/fighterright"), new Vector2(40, 49), "r", 0.1f, XNAnimationFrameDirection.RIGHT, true));

            GetAnimation(SpriteView.Left).SpriteEffect = SpriteEffects.FlipHorizontally;

            this.SetView(SpriteView.Front);
            this.SetAnimation(0);

            this.SetShadowProperties(new Vector2(Width / 20), new Vector2(0, Height / 2));
            // This enemy is set to leave no dust trail.
            hasDustTrail = false;
        }

        public override void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);

            addFiresTime = TimeSpan.Zero;
            Health = 6;
            Play(true);
            // The flags passed here are applied to the enemy itself when it spawns. The separate
            // ImmuneEffects value sets what it cannot be given.
            this.SetStatusEffects(new StatusEffects(true, false, false), true);
            this.ImmuneEffects = new StatusEffects(false, true, false);
        }

        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);

            if (State == EnemyState.Active)
            {
                // The timer counts down, and is reset to 100 ms each time a batch is added.
                addFiresTime -= elapsed;

                if (addFiresTime.TotalSeconds <= 0)
                {
                    // Random.Next(3) returns 0 to 2, so each batch adds 1 to 3 fires, spread over
                    // a full circle around the enemy.
                    Fires.Add(XNMath.Random.Next(3) + 1, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(4), this.Position, 0, MathHelper.TwoPi, 1, 10, this.Area, this.Section);
                    addFiresTime = TimeSpan.FromMilliseconds(100);
                }
            }
        }
    }
}
