/*
 * A particle effect that emits one particle per effect, leaving at speed 100 with acceleration
 * 100. Each particle lives 0.3 to 0.5 s at scale 2 to 4 and fades from red to white.
 */
using XN;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Dungeon
{
    /// <summary>
    /// A trail of particles behind a boss's projectile.
    /// </summary>
    public class ParticleBoss1ProjectileTrail : XNParticleSystem
    {
        public ParticleBoss1ProjectileTrail(Texture2D texture, int howManyEffects)
            : base(texture, howManyEffects)
        {
        }

        protected override void InitializeConstants()
        {
            minInitialSpeed = 100;
            maxInitialSpeed = 100;

            minAcceleration = 100;
            maxAcceleration = 100;

            // Lifetime and scale vary per particle; speed and acceleration do not.
            minLifetime = 0.3f;
            maxLifetime = 0.5f;

            minScale = 2f;
            maxScale = 4f;

            minNumParticles = 1;
            maxNumParticles = 1;

            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            startColour = Color.Red;
            endColour = Color.White;
        }
    }
}
