/*
 * Wisps are built and reused: the static Initialise loads the shared art and sound, each wisp is
 * then set up with the per-instance Initialise, and the game calls Update and Draw on it each
 * frame. While alive, Update moves the wisp through the area and leaves trail particles behind it.
 * Hit, called by the sword or by an evil wisp touching the player, drops the wisp's reward and
 * sets Exploded. After that, movement and the sprite stop, but both particle systems keep updating
 * and drawing so the trail and burst can fade out.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    /// <summary>
    /// A wisp: the mark a champion leaves near the player (good or evil), or a stray one from an explosion
    /// (neutral). It drifts about until the player's sword bursts it: a good wisp leaves a heart, a neutral
    /// one treasure, an evil one fire. An evil wisp seeks the player and bursts on touching them.
    /// </summary>
    public class Wisp : XNSprite
    {
        public enum WispType
        {
            Good,
            Evil,
            Neutral,
        }

        static Texture2D texture;
        static Texture2D trailTexture;
        static Texture2D burstTexture;
        static SoundEffect burstSound;

        Area area;
        Section section;

        WispType type;
        Color colour;
        Vector2 position;
        Vector2 direction;
        XNParticleSystem trailParticles;
        XNParticleSystem burstParticles;

        public bool Exploded;

        public Wisp()
            : base()
        {
            // These take the textures loaded by the static Initialise, so that must run before any
            // wisp is constructed.
            trailParticles = new ParticleDust(trailTexture, 50);
            trailParticles.SortLevel = 6;
            burstParticles = new ParticleShockwave(burstTexture, 1);
            burstParticles.SortLevel = 6;

            SortLevel = 5;
            DepthSort = true;
        }

        public static void Initialise(ContentManager content)
        {
            texture = content.Load<Texture2D>("Area/wisp");
            trailTexture = content.Load<Texture2D>("Particles/trail");
            burstTexture = content.Load<Texture2D>("Particles/explosion");
            burstSound = content.Load<SoundEffect>("Sounds/mark");
        }

        /// <summary>
        /// Resets every per-wisp field and clears both particle systems, so an exploded wisp object
        /// can be set up again as a fresh one.
        /// </summary>
        public void Initialise(WispType type, Vector2 position, Area area, Section section)
        {
            this.type = type;
            this.area = area;
            this.section = section;

            Initialise(texture);
            // Kept apart from the sprite's Position because area.Move needs a field it can update
            // by reference; the result is copied back each update.
            this.position = position;
            Position = position;
            // The starting heading is random over the whole circle.
            direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(0, MathHelper.TwoPi));

            if (type == WispType.Good)
                colour = Color.LightSkyBlue;
            else if (type == WispType.Evil)
                colour = Color.Red;
            else
                colour = Color.White;
            Colour = colour;

            trailParticles.Clear();
            burstParticles.Clear();

            Exploded = false;
        }

        public void Update(TimeSpan elapsed)
        {
            if (!Exploded)
            {
                if (type == WispType.Evil)
                {
                    // Aims at the player, jittered by up to 0.5 radians each update.
                    // elapsed.Milliseconds is only the milliseconds part of the span, so a 16 ms
                    // frame moves 0.1 × 16 = 1.6.
                    direction = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(Player.GetDirection(position))
                        + XNMath.RandomBetween(-0.5f, 0.5f));
                    area.Move(ref section, ref position, ref direction, 0.1f * elapsed.Milliseconds);
                }
                else
                {
                    // Wanders by turning its own heading up to 0.2 radians per update, at half the
                    // evil speed: a 16 ms frame moves 0.8.
                    direction = XNMath.DirectionFromAngle(XNMath.AngleFromDirection(direction)
                        + XNMath.RandomBetween(-0.2f, 0.2f));
                    area.Move(ref section, ref position, ref direction, 0.05f * elapsed.Milliseconds);
                }
                Position = position;

                trailParticles.Add(Position, Color.Black, colour);

                // The direction runs from the wisp to the player, so the fire scatters on the
                // player's side.
                if (type == WispType.Evil && XNMath.CirclesIntersect(BoundingCircle(), Player.PlayerOne.CollisionCircle))
                    Hit(XNMath.GetDirection(Position, Player.PlayerOne.Position));
            }

            // These run even after the burst, so the particles play out.
            trailParticles.Update(elapsed);
            burstParticles.Update(elapsed);
        }

        public void Hit(Vector2 direction)
        {
            // Each drop is thrown within one radian either side of the hit direction.
            float angle = XNMath.AngleFromDirection(direction);

            if (type == WispType.Good)
            {
                Pickup.Add(PickupType.Heart, Position, angle - 1f, angle + 1f, area, section);
            }
            else if (type == WispType.Evil)
            {
                Fires.Add(10, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), Position,
                    angle - 1f, angle + 1f, 2f, 20f, area, section);
            }
            else if (!GameplayScreen.Instance.Mayhem)
            {
                Treasure.Add(TreasureItem.ItemRarity.Rare, 5, Position, angle - 1f, angle + 1f, area, section);
            }

            burstParticles.Add(Position, Color.White, colour);
            XNSound.Play(burstSound, 1f, 0f, Position, area.Camera.Position);

            Exploded = true;
        }

        /// <summary>
        /// The particles are drawn even after the burst; the sprite is not.
        /// </summary>
        public override void Draw(SpriteBatch batch)
        {
            trailParticles.Draw(batch);
            burstParticles.Draw(batch);

            if (!Exploded)
                base.Draw(batch);
        }
    }
}
