/*
 * Sets fixed constants for a trail particle system: one particle per emission at speed 100 and
 * acceleration 100, a life of 0.3–0.5 seconds, a scale of 0.5–2, a spin of up to π/4 either way,
 * and a colour fading from yellow to red.
 */
using XN;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Dungeon
{
    /// <summary>
    /// A trail of particles.
    /// </summary>
    public class ParticleProjectileTrail : XNParticleSystem
    {
        public ParticleProjectileTrail(Texture2D texture, int howManyEffects)
            : base(texture, howManyEffects)
        {
        }

        protected override void InitializeConstants()
        {
            minInitialSpeed = 100;
            maxInitialSpeed = 100;

            minAcceleration = 100;
            maxAcceleration = 100;

            minLifetime = 0.3f;
            maxLifetime = 0.5f;

            minScale = 0.5f;
            maxScale = 2f;

            minNumParticles = 1;
            maxNumParticles = 1;

            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            startColour = Color.Yellow;
            endColour = Color.Red;
        }
    }
}
