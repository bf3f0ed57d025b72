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
    /// Particle Blood.
    /// </summary>
    public class ParticleBlood : XNParticleSystem
    {
        /// <summary>
        /// Initialises a new instance of the Particle Blood class.
        /// </summary>
        /// <param name="texture">Texture.</param>
        /// <param name="howManyEffects">How Many Effects.</param>
        public ParticleBlood(Texture2D texture, int howManyEffects) : base(texture, howManyEffects) {}

        /// <summary>
        /// Initialise Constants.
        /// </summary>
        protected override void InitializeConstants()
        {
            // Random angles.
            minAngle = 0.0f;
            // Any direction on the full circle, 0 to 2π radians.
            maxAngle = MathHelper.TwoPi;

            // All between 100-300 initially.
            minInitialSpeed = 100;
            maxInitialSpeed = 300;

            // All accelerate at 500.
            minAcceleration = 500;
            // Equal bounds give every particle the same acceleration, 500.
            maxAcceleration = 500;

            // All last 0.4-0.8 seconds.
            minLifetime = 0.4f;
            maxLifetime = 0.8f;

            // Scale all sizes between 0.4-1.2.
            minScale = 0.4f;
            maxScale = 1.2f;

            // 5 component particles.
            minNumParticles = 5;
            // Equal bounds make every effect emit exactly five particles.
            maxNumParticles = 5;

            // Rotation speed.
            minRotationSpeed = 0.0f;
            // Both zero, so particles never spin.
            maxRotationSpeed = 0.0f;

            // Red.
            startColour = Color.Red;
            endColour = Color.Red;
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
            // Runs before the gravity line so that the +1000 on Y lands on top of whatever the
            // base call leaves in Acceleration.
            base.InitializeParticle(p, where, startColour, endColour);

            // Set acceleration.
            // Add gravity.
            p.Acceleration.Y += 1000;
        }
    }
}
