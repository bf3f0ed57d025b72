/*
 * A particle effect of 25 particles per effect, sent in random directions from 0 to 2π. All move
 * at speed 250 with acceleration 100 and last 0.5 s at scale 1 without spin, fading from white to
 * purple.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    /// <summary>
    /// Particle for a small shockwave: half the ring of ParticleShockwave.
    /// </summary>
    public class ParticleShockwaveSmall : XNParticleSystem
    {
        public ParticleShockwaveSmall(Texture2D texture, int howManyEffects)
            : base(texture, howManyEffects)
        {

        }

        protected override void InitializeConstants()
        {
            minAngle = 0.0f;
            maxAngle = MathHelper.TwoPi;
            minInitialSpeed = 250;
            maxInitialSpeed = 250;
            minAcceleration = 100;
            maxAcceleration = 100;
            minLifetime = 0.5f;
            maxLifetime = 0.5f;
            minScale = 1;
            maxScale = 1;
            // Every particle shares the same speed and lifetime, so they move outward together as
            // one ring.
            minNumParticles = 25;
            maxNumParticles = 25;
            minRotationSpeed = 0;
            maxRotationSpeed = 0;
            startColour = Color.White;
            endColour = Color.Purple;
        }
    }
}
