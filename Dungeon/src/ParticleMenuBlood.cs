/*
 * Blood particle effect that sets ranges for its particles: thrown in any direction at 100 to 300
 * speed, living 1 to 2 seconds, scaled 1 to 4, with 1 to 3 particles per effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    public class ParticleMenuBlood : XNParticleSystem
    {
        public ParticleMenuBlood(Texture2D texture, int howManyEffects) : 
            base(texture, howManyEffects) { }

        protected override void InitializeConstants()
        {
            minAngle = 0;
            maxAngle = MathHelper.TwoPi;

            minInitialSpeed = 100;
            maxInitialSpeed = 300;

            minAcceleration = 100;
            maxAcceleration = 100;

            minLifetime = 1.0f;
            maxLifetime = 2.0f;

            minScale = 1.0f;
            maxScale = 4.0f;

            minNumParticles = 1;
            maxNumParticles = 3;

            minRotationSpeed = -50;
            maxRotationSpeed = 50;

            // The colour runs from a dark red to full red.
            startColour = new Color(100, 0, 0);
            endColour = Color.Red;
        }
    }
}
