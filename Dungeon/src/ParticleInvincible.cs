/*
 * A particle effect that sends three particles per effect out in random directions. They brake,
 * drift toward negative Y and swell as they live, fading from white to light blue.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    public class ParticleInvincible : XNParticleSystem
    {
        public ParticleInvincible(Texture2D texture, int howManyEffects) : base(texture, howManyEffects) { }

        protected override void InitializeConstants()
        {
            minAngle = 0;
            maxAngle = MathHelper.TwoPi;

            minInitialSpeed = 100.0f;
            maxInitialSpeed = 100.0f;

            minAcceleration = 0.0f;
            maxAcceleration = 0.0f;

            minLifetime = 0.2f;
            maxLifetime = 0.7f;

            minScale = 0.1f;
            maxScale = 0.3f;

            minNumParticles = 3;
            maxNumParticles = 3;

            minRotationSpeed = 0.0f;
            maxRotationSpeed = 0.0f;

            startColour = Color.White;
            endColour = Color.LightBlue;
        }

        protected override void InitializeParticle(XNParticle p, Vector2 where, Color startColour, Color endColour)
        {
            base.InitializeParticle(p, where, startColour, endColour);

            // The acceleration opposes the velocity at twice its size, so a particle starting at
            // 100 brakes by 200; the extra −200 on Y pulls it toward negative Y.
            p.Acceleration = -p.Velocity * 2;
            p.Rotation = 0;
            p.Acceleration.Y -= 200;
        }

        public override void UpdateParticle(XNParticle p, float delta)
        {
            // Scale grows by 5 times delta on each update, from a start of 0.1 to 0.3, before the
            // base moves and fades the particle.
            p.Scale += delta * 5f;

            base.UpdateParticle(p, delta);
        }
    }
}
