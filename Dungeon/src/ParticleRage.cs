using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using XN;

namespace Dungeon
{
    /// <summary>
    /// Particle Rage.
    /// </summary>
    public class ParticleRage : XNParticleSystem
    {
        /// <summary>
        /// Initialises a new instance of the Particle Rage class.
        /// </summary>
        /// <param name="texture">Texture.</param>
        /// <param name="howManyEffects">How Many Effects.</param>
        public ParticleRage(Texture2D texture, int howManyEffects) : base(texture, howManyEffects) {}

        /// <summary>
        /// Initialise Constants.
        /// </summary>
        protected override void InitializeConstants()
        {
            // Random angles.
            minAngle = 0.0f;
            maxAngle = MathHelper.TwoPi;

            // Speed.
            minInitialSpeed = 100;
            maxInitialSpeed = 100;

            // Acceleration.
            minAcceleration = 0;
            maxAcceleration = 0;

            // Lifetime.
            minLifetime = 0.2f;
            maxLifetime = 0.5f;

            // Scale.
            minScale = 0.1f;
            maxScale = 0.3f;

            // 1 component particles.
            minNumParticles = 1;
            maxNumParticles = 1;

            // Rotation speed.
            minRotationSpeed = 0.0f;
            maxRotationSpeed = 0.0f;

            // Red.
            startColour = Color.Red;
            endColour = Color.OrangeRed;
        }

        /// <summary>
        /// Initialise Particle.
        /// </summary>
        /// <param name="p">XNParticle.</param>
        /// <param name="where">Where.</param>
        /// <param name="startColour">Start Colour.</param>
        /// <param name="endColour">End Colour.</param>
        protected override void InitializeParticle(XNParticle p, Vector2 where, Color startColour, Color endColour)
        {
            base.InitializeParticle(p, where, startColour, endColour);

            // Set angle and range.
            float angle = XNMath.RandomBetween(0, MathHelper.TwoPi);
            // Both bounds are pinned to one angle so that the second base call launches along the
            // same direction used for the 25-unit spawn offset. These are system fields, so they
            // keep that angle until the next particle picks its own. For angle 0 the particle
            // spawns at (where.X + 25, where.Y).
            minAngle = angle;
            maxAngle = angle;
            base.InitializeParticle(p, new Vector2(where.X + ((float)Math.Cos(angle) * 25), where.Y + ((float)Math.Sin(angle) * 25)), startColour, endColour);

            // Replaces the acceleration with twice the reversed velocity, so particles brake. At
            // the fixed speed of 100 that starts as 200 against the motion, before the gravity
            // below is added.
            p.Acceleration = -p.Velocity * 2;
            p.Rotation = 0;
            
            // Gravity.
            p.Acceleration.Y += 100;
        }

        /// <summary>
        /// Update particle.
        /// </summary>
        /// <param name="p">Particle.</param>
        /// <param name="delta">Time.</param>
        public override void UpdateParticle(XNParticle p, float delta)
        {
            // Scale grows 5 per second before the base update, so a 0.5 s particle gains 2.5 on
            // top of its 0.1-0.3 start.
            p.Scale = p.Scale + (delta * 5.0f);

            // Update normally.
            base.UpdateParticle(p, delta);
        }
    }
}
