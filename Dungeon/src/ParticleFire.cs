/*
 * Configures the shared particle system as a fire effect by filling in the base class's tuning
 * ranges; emitting and updating particles is left to the base.
 */
namespace Dungeon
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class ParticleFire : XN.XNParticleSystem 
    {
        public ParticleFire(Texture2D texture, int howManyEffects)
            : base(texture, howManyEffects)
        {
        }

        protected override void InitializeConstants()
        {
            // A narrow ±0.2 radian spread keeps the particles close to one direction.
            minAngle = -0.2f;
            maxAngle = 0.2f;

            minInitialSpeed = 100f;
            maxInitialSpeed = 200f;

            minAcceleration = 100f;
            maxAcceleration = 200f;

            minLifetime = 0.5f;
            maxLifetime = 0.8f;

            minScale = 2f;
            maxScale = 8f;

            // Each effect emits exactly one particle.
            minNumParticles = 1;
            maxNumParticles = 1;

            minRotationSpeed = 0.5f;
            maxRotationSpeed = 1.0f;

            // Particles go from white to orange-red.
            startColour = Color.White;
            endColour = Color.OrangeRed;
        }
    }
}
