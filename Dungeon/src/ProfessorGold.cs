/*
 * Keeps an enemy at a distance from player one: it walks toward the player when far away, stands
 * still in a middle band, and runs away at double speed when close, while a particle spout trails
 * from it. Every hit drops treasure. When the area reports a free section, a hit also teleports it
 * there, with a flash at both ends, instead of knocking it back. Initialise sets its position,
 * health and state, so it has to run before Update or Hit.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using XN;

namespace Dungeon
{
    public class ProfessorGold : Enemy
    {
        /// <summary>
        /// Movement per elapsed millisecond; fleeing moves at twice this rate.
        /// </summary>
        private float speed;
        private Vector2 direction;
        /// <summary>
        /// Set at 150 or closer and cleared only at 300 or farther, so the enemy doesn't keep
        /// switching between fleeing and approaching at a single distance.
        /// </summary>
        private bool flee;

        private XNParticleSystem spoutParticles;

        private SoundEffect appearSound;
        private SoundEffect hitSound;

        public ProfessorGold()
            : base()
        {
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/profgolddown"), new Vector2(19, 26), "f", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/profgoldleft"), new Vector2(19, 26), "l", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/profgoldup"), new Vector2(19, 26), "b", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/profgoldleft"), new Vector2(19, 26), "r", 0.1f, XNAnimationFrameDirection.RIGHT, true));
            GetAnimation(SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally; // Right is flipped

            SetView(SpriteView.Front);
            SetAnimation(0);

            spoutParticles = new ParticleSpout(Content.Load<Texture2D>("Particles/explosion"), 50);
            spoutParticles.SortLevel = 2;

            appearSound = Content.Load<SoundEffect>("Enemies/Sounds/profgoldappear");
            hitSound = Content.Load<SoundEffect>("Enemies/Sounds/profgoldhit");

            SetShadowProperties(new Vector2(Width / 20f), new Vector2(0, 27));
        }

        public override void Initialise(Area area, Section section)
        {
            base.Initialise(area, section);
            // Places it at random in the middle two thirds of the section. For a section 300 wide,
            // the X offset is an integer from -100 to 99, because Next excludes its upper bound.
            Position = section.Position + new Vector2(XNMath.Random.Next(-section.Width / 3, section.Width / 3), XNMath.Random.Next(-section.Height / 3, section.Height / 3));
            // Hit shrinks this to 1.5 after the first hit.
            Scale = new Vector2(2f);
            speed = 0.15f;
            Health = 2;
            SetGibType(GibType.Red, 1f, 3f, false);
            ImmuneEffects = new StatusEffects(true, true, true);
            DoesDamageOnContact = false;
            Play(true);
            flee = false;
            State = EnemyState.Active;
            Score = 1;

            // Clearing the spout keeps particles from an earlier initialisation from showing at
            // the new spot.
            spoutParticles.Clear();
            XNSound.Play(appearSound, 1f, 0f, Position, Area.Camera.Position);
        }

        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);

            if (State == EnemyState.Active)
            {
                if (HasControl)
                {
                    // Worked bands: at 120 it starts fleeing. At 180 it only turns its direction.
                    // At 250 it approaches at 0.15 per millisecond, 2.4 units in a 16 ms frame.
                    // Once fleeing, it moves 4.8 units per 16 ms until it is 300 away.
                    float distance = Vector2.Distance(Player.PlayerOne.Position, Position);

                    if (flee)
                    {
                        direction = -Player.GetDirection(Position);
                        Move(direction * (speed*2f * elapsed.Milliseconds));

                        if (distance >= 300)
                        {
                            flee = false;
                        }
                    }
                    else
                    {
                        // Entering flee doesn't move it this frame; the flight starts on the next
                        // Update.
                        if (distance <= 150)
                        {
                            flee = true;
                        }
                        else
                        {
                            direction = Player.GetDirection(Position);
                            if (distance >= 200)
                                Move(direction * (speed * elapsed.Milliseconds));
                        }
                    }

                    float particleYPos = 0;
                    // The spout height follows the walk frame: for frame 0 it is a third of the
                    // height above the position, for frame 1 it is at the position, and for frame
                    // 2 it is at the top edge.
                    switch (AnimationController.FrameIndex)
                    {
                        case 0:
                            particleYPos = Position.Y - Height / 3f;
                            break;
                        case 1:
                            particleYPos = Position.Y;
                            break;
                        case 2:
                            particleYPos = Top;
                            break;
                    }

                    spoutParticles.Add(new Vector2(Position.X, particleYPos), Color.White, Color.White, -0.1f, 0.1f);
                }
            }

            // The spout updates outside the Active and HasControl checks, so particles already
            // emitted keep moving.
            spoutParticles.Update(elapsed);
        }

        /// <summary>
        /// The damage argument is ignored and each hit removes exactly 1 health, so the 2 health
        /// from Initialise lasts two hits. The sound and treasure come before any health check, so
        /// even the killing hit drops treasure.
        /// </summary>
        public override HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
        {
            HitResult result = HitResult.Blocked;

            XNSound.Play(hitSound, 1f, 0f, Position, Area.Camera.Position);

            Treasure.Add(TreasureItem.ItemRarity.Normal, 10, Position, 0f, (float)Math.PI * 2, Area, Section);

            // With a free section it takes no knockback and, if still alive, jumps there. With no
            // free section it takes triple knockback instead.
            Section section = Area.GetFreeSection();

            if(section != null)
            {
                result = base.Hit(1, direction, 0, effects);
                if (Health > 0)
                {
                    Area.AddFlash(Position, new Vector2(Scale.X/2), Color.White);
                    Section = section;
                    Position = section.Position + new Vector2(XNMath.Random.Next(-section.Width / 3, section.Width / 3), XNMath.Random.Next(-section.Height / 3, section.Height / 3));
                    Area.AddFlash(Position, new Vector2(Scale.X/2), Color.White);
                }
            }
            else
            {
                result = base.Hit(1, direction, force*3, effects);
            }

                
            // Applies after every hit, whatever the result.
            Scale = new Vector2(1.5f);

            return result;
        }

        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            base.Draw(elapsed, batch);

            spoutParticles.Draw(batch);
        }

    }
}
