/*
 * Configures a particle system that emits one particle per effect, which stays where it was
 * emitted and goes from a black start colour to a white end colour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;


namespace Dungeon
{
    public class ParticleBladeTrail : XNParticleSystem
    {
        // Constructor
        public ParticleBladeTrail(Texture2D texture, int howManyEffects) : base(texture, howManyEffects)
        {
        }
        // Methods
        protected override void InitializeConstants()
        {
            // Zero speed and zero acceleration keep each particle at its emit point. Equal minimum
            // and maximum values give every particle the same lifetime of 1.0.
            minInitialSpeed = 0f;
            maxInitialSpeed = 0f;
            minAcceleration = 0f;
            maxAcceleration = 0f;
            minLifetime = 1.0f;
            maxLifetime = 1.0f;

            minScale = 1.0f;
            maxScale = 2.0f;

            minNumParticles = 1;
            maxNumParticles = 1;

            // Each particle gets a spin rate somewhere between minus and plus a quarter of pi.
            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            startColour = Color.Black;
            endColour = Color.White;
        }
    }
}
