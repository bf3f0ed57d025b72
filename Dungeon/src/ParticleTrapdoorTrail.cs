/*
 * Trail particle effect that sets fixed values: one stationary black particle per effect, scale 5,
 * lasting one second. Only the rotation speed varies, within a quarter turn either way.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    public class ParticleTrapdoorTrail : XNParticleSystem
    {
        public ParticleTrapdoorTrail(Texture2D texture, int howManyEffects)
            : base(texture, howManyEffects)
        {
        }

        protected override void InitializeConstants()
        {
            // Zero speed and zero acceleration keep each particle where it is emitted.
            minInitialSpeed = 0;
            maxInitialSpeed = 0;

            minAcceleration = 0;
            maxAcceleration = 0;

            minLifetime = 1;
            maxLifetime = 1;

            minScale = 5;
            maxScale = 5;

            minNumParticles = 1;
            maxNumParticles = 1;

            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            startColour = Color.Black;
            endColour = Color.Black;
        }
    }
}
