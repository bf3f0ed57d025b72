/*
 * A particle system for a yellow-to-green trail. Each effect spawns one particle at speed 100 that
 * lives exactly half a second, starts at scale 2 to 4 and turns at up to a quarter pi per second
 * either way. On top of the base acceleration, each particle gets an extra 1000 toward larger Y.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XN;

namespace Dungeon
{
    public class ParticlePoisonTrail : XNParticleSystem
    {
        public ParticlePoisonTrail(Texture2D texture, int howManyEffects) : base(texture, howManyEffects) { }

        protected override void InitializeConstants()
        {
            minInitialSpeed = 100.0f;
            maxInitialSpeed = 100.0f;

            minAcceleration = 100.0f;
            maxAcceleration = 100.0f;

            minLifetime = 0.5f;
            maxLifetime = 0.5f;

            minScale = 2.0f;
            maxScale = 4.0f;

            minNumParticles = 1;
            maxNumParticles = 1;

            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            startColour = Color.Yellow;
            endColour = Color.Green;
        }

        protected override void InitializeParticle(XNParticle p, Vector2 where, Color startColour, Color endColour)
        {
            base.InitializeParticle(p, where, startColour, endColour);

            // This is added to whatever acceleration the base set, not assigned over it, so both
            // pulls apply.
            p.Acceleration.Y += 1000;
        }
    }
}
