/*
 * Sets up the particle system for the trail behind a mage projectile. Each effect emits exactly
 * one particle with a fixed speed and acceleration of 100, living 0.3 to 0.5 s, scaled 2 to 4,
 * spinning up to a quarter pi either way and shifting from purple to blue.
 */
#region Using Statements
using XN;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Dungeon
{
    /// <summary>
    /// Represents a trail of particles behind a mage projectile.
    /// </summary>
    public class ParticleMageProjectileTrail : XNParticleSystem
    {

        public ParticleMageProjectileTrail(Texture2D texture, int howManyEffects) : 
            base(texture, howManyEffects)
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
            minScale = 2f;
            maxScale = 4f;
            minNumParticles = 1;
            maxNumParticles = 1;
            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            startColour = Color.Purple;
            endColour = Color.Blue;
        }
    }
}
