/*
 * Configures a particle system that sends single yellow particles in any direction across the full
 * 0 to TwoPi circle at a speed of 30 to 60. It then adds a strong vertical acceleration to each
 * particle, so it curves downward on screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace Dungeon
{
    public class ParticleZombieBlood : XNParticleSystem
    {
        // Constructor
        public ParticleZombieBlood(Texture2D texture, int howManyEffects) : base(texture, howManyEffects)
        {
        }
        // Method
        protected override void InitializeConstants()
        {
            minAngle = 0;
            maxAngle = MathHelper.TwoPi;
            minInitialSpeed = 30;
            maxInitialSpeed = 60;
            minAcceleration = 50;
            maxAcceleration = 50;
            minLifetime = 0.4f;
            maxLifetime = 0.8f;
            minScale = 0.2f;
            maxScale = 1.0f;
            minNumParticles = 1;
            maxNumParticles = 1;
            minRotationSpeed = 0.0f;
            maxRotationSpeed = 0.0f;
            startColour = Color.Yellow;
            endColour = Color.YellowGreen;
        }
        protected override void InitializeParticle(XNParticle p, Vector2 where, Color startColour, Color endColour)
        {
            base.InitializeParticle(p, where, startColour, endColour);

            // This runs after the base call, so 500 is added to the acceleration the base has just
            // set. Because screen Y grows downward, this pulls the particles down.
            p.Acceleration.Y += 500; 
        }
    }
}
