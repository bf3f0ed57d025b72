/*
 * Sets the ranges for a trail effect that emits one particle per effect with zero speed and
 * acceleration, so each particle stays where it was added. Each particle lives 1.5–2.5 seconds, is
 * scaled 1 to 1.5, spins at up to a quarter turn either way and goes from a dark grey-green toward
 * lime green.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using XN;

namespace Dungeon
{
    /// <summary>
    /// Zombie trail particles.
    /// </summary>
    public class ParticleZombieTrail : XNParticleSystem
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ParticleZombieTrail(Texture2D texture, int howManyEffects)
            : base(texture, howManyEffects)
        {
        }


        /// <summary>
        /// Define our particle system.
        /// </summary>
        protected override void InitializeConstants()
        {
            // Zero speed and zero acceleration keep each particle where it was placed.
            minInitialSpeed = 0;
            maxInitialSpeed = 0;
            minAcceleration = 0;
            maxAcceleration = 0;
            minLifetime = 1.5f;
            maxLifetime = 2.5f;
            minScale = 1.0f;
            maxScale = 1.5f;
            minNumParticles = 1;
            maxNumParticles = 1;
            // Rotation speed is at most PiOver4 in either direction.
            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;
            startColour = new Color(46, 64, 54);
            endColour = Color.LimeGreen;
        }
    }
}
