using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    /// <summary>
    /// Particle system for rain collisions
    /// </summary>
    public class ParticleSplash : XNParticleSystem
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="texture">Image to use</param>
        public ParticleSplash(Texture2D texture, int howManyEffects)
            : base(texture, howManyEffects)
        {
        }

        /// <summary>
        /// Sets up the constant values that control specific parameters
        /// </summary>
        protected override void InitializeConstants()
        {
            minAngle = -1.0f; // Spray straight up
            maxAngle = 1.0f;

            minInitialSpeed = 100;
            maxInitialSpeed = 200;

            minAcceleration = 100;
            // Equal bounds give every particle the same acceleration.
            maxAcceleration = 100;

            minLifetime = 0.4f;
            maxLifetime = 0.6f;

            minScale = 0.4f;
            maxScale = 0.5f;

            minNumParticles = 3;
            // Equal bounds make every splash emit exactly three particles.
            maxNumParticles = 3;

            minRotationSpeed = 0;
            maxRotationSpeed = 0;

            startColour = Color.White;
            // Matching start and end colours mean particles never change colour as they age.
            endColour = Color.White;
        }

        /// <summary>
        /// Sets up particle specific information
        /// </summary>
        /// <param name="p">Particle</param>
        /// <param name="where">Position of the particle</param>
        protected override void InitializeParticle(XNParticle p, Vector2 where, Color startColour, Color endColour)
        {
            // Base setup runs first so the gravity added below stacks on its acceleration instead
            // of being overwritten.
            base.InitializeParticle(p, where, startColour, endColour);

            // Gravity
            p.Acceleration.Y += 1000;
        }
    }
}
