/*
 * Configures a particle system that bursts red particles outward in all directions and then pulls
 * them downward. All setup goes through the two override points of the base particle system.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using XN;

namespace Dungeon
{
    /// <summary>
    /// Simple orb effect for enemies
    /// </summary>
    public class ParticleOrb : XNParticleSystem
    {
        public ParticleOrb(Texture2D texture, int howManyEffects)
            : base(texture, howManyEffects)
        {
        }

        protected override void InitializeConstants()
        {
            minAngle = 0;
            maxAngle = MathHelper.TwoPi;

            minInitialSpeed = 100;
            maxInitialSpeed = 300;

            minAcceleration = 200;
            maxAcceleration = 400;

            minLifetime = .4f;
            maxLifetime = .8f;

            minScale = 0.2f;
            maxScale = 0.8f;

            // Each burst emits exactly five particles, because the minimum and maximum counts are
            // equal. Start and end colours are both red, so no colour blend is visible over a
            // particle's 0.4 to 0.8 s life.
            minNumParticles = 5;
            maxNumParticles = 5;

            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            startColour = Color.Red;
            endColour = Color.Red;
        }

        /// <summary>
        /// Sets more particle properties beyond what's set in InitializeConstants.
        /// </summary>
        protected override void InitializeParticle(XNParticle p, Vector2 where,
            Color startColour, Color endColour)
        {
            // The base call runs first and sets the randomized acceleration; 1000 is then added on
            // top of its Y component, which bends every particle's path downward.
            base.InitializeParticle(p, where, startColour, endColour);

            // increase the Y acceleration so the particles fall downwards
            p.Acceleration.Y += 1000f;
        } 
    }
}
