/*
 * Sets the emission ranges for a burst effect of exactly 50 particles per effect, thrown in any
 * direction. The particles start at 100–500 speed with 1000–2000 acceleration, live 0.3–0.6
 * seconds, are scaled 2 to 4 and spin at up to 50 in either direction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using XN;

namespace Dungeon
{
    /// <summary>
    /// Death particles.
    /// </summary>
    public class ParticleDeath : XNParticleSystem
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ParticleDeath(Texture2D texture, int howManyEffects)
            : base(texture, howManyEffects)
        {
        }


        /// <summary>
        /// Define our particle system.
        /// </summary>
        protected override void InitializeConstants()
        {
            minAngle = 0;
            // 0 to TwoPi covers the full circle.
            maxAngle = MathHelper.TwoPi;
            minInitialSpeed = 100;
            maxInitialSpeed = 500;
            minAcceleration = 1000;
            maxAcceleration = 2000;
            minLifetime = 0.3f;
            maxLifetime = 0.6f;
            minScale = 2.0f;
            maxScale = 4.0f;
            // Equal bounds fix the count per effect at 50.
            minNumParticles = 50;
            maxNumParticles = 50;
            minRotationSpeed = -50.0f;
            maxRotationSpeed = 50.0f;
        }
    }
}
