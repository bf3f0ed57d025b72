/*
 * Configures the particle system as a red burst: five particles per effect, thrown in every
 * direction and pulled hard toward positive Y.
 */
namespace Dungeon
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class ParticleSpout : XN.XNParticleSystem
    {
        public ParticleSpout(Texture2D texture, int howManyEffects)
            : base(texture, howManyEffects)
        {
        }

        protected override void InitializeConstants()
        {
            // A full 0 to 2π range spreads the five particles all the way round.
            minAngle = 0f;
            maxAngle = MathHelper.TwoPi;

            minInitialSpeed = 100f;
            maxInitialSpeed = 300f;

            minAcceleration = 500;
            maxAcceleration = 500;

            minLifetime = 0.4f;
            maxLifetime = 0.8f;

            minScale = 0.4f;
            maxScale = 0.5f;

            minNumParticles = 5;
            maxNumParticles = 5;

            minRotationSpeed = 0;
            maxRotationSpeed = 0;

            startColour = Color.Red;
            endColour = Color.Red;
        }


        protected override void InitializeParticle(XN.XNParticle p, Vector2 where, Color startColour, Color endColour)
        {
            base.InitializeParticle(p, where, startColour, endColour);

            // Added after the base call so the extra 1000 adds to the Y acceleration the base left
            // on the particle instead of being replaced; positive Y points down the screen in XNA,
            // so the drops fall.
            p.Acceleration.Y += 1000;
        }
    }
}
