/*
 * Configures the particle system as a trail of stationary particles with no speed or acceleration,
 * each lasting exactly 0.5 s at scale 4.
 */
namespace Dungeon
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class ParticleTrail : XN.XNParticleSystem 
    {
        public ParticleTrail(Texture2D texture, int howManyEffects)
            : base(texture, howManyEffects)
        {
        }

        protected override void InitializeConstants()
        {
            minInitialSpeed = 0f;
            maxInitialSpeed = 0f;

            minAcceleration = 0f;
            maxAcceleration = 0f;

            minLifetime = 0.5f;
            maxLifetime = 0.5f;

            minScale = 4f;
            maxScale = 4f;

            minNumParticles = 1;
            maxNumParticles = 1;

            // Rotation speed varies within ±π/4, the only range set here that is not fixed.
            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            // Particles go from navy to white.
            startColour = Color.Navy;
            endColour = Color.White;
        }
    }
}
