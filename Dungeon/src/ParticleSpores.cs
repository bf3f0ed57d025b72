using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    // This example demonstrates how to generate a random, circular burst of particles,
    // and how to adjust some basic constants for simple particle systems.
    public class ParticleSpores : XNParticleSystem
    {
        public ParticleSpores(Texture2D texture, int howManyEffects) : base(texture, howManyEffects) { }

        protected override void InitializeConstants()
        {
            // Motion related constants.  Angles are in radians.
            // When the system starts, a particle will start on a circle at some angle.  If minAngle is
            // set to zero and maxAngle is set to 2 * Pi, this means that the particle could start at
            // any point on that circle, with equal likelihood of every point.  This also affects the
            // direction that the particle will move in - the particle will always start moving directly
            // away from the circle's center.
            minAngle = 0;
            maxAngle = MathHelper.TwoPi;

            // minInitialSpeed and maxInitialSpeed have the particles start with a variety of speed.  In
            // particular, each particle's initial speed will be a random number chosen between these
            // two constants.
            minInitialSpeed = 50;
            maxInitialSpeed = 100;
            // Acceleration is fixed at 100 for every spore, and only the starting speed of 50 to
            // 100 varies, so the fastest start twice as fast as the slowest.
            minAcceleration = 100;
            maxAcceleration = 100;

            // Length of time each particle will last. If minLifetime and maxLifetime are equal then each
            // particle will last the same amount of time. If they are different then each particle's
            // lifetime will be selected at random from the given range.
            minLifetime = 1;
            maxLifetime = 1;

            // The single particle starting zoom level range.  When minScale equals maxScale - all the
            // particles will generate at the same size.  When they are different each particle will be
            // set to a size picked randomly in the range.
            minScale = 2;
            // Scale is drawn from 2 to 4, so the largest spore is at most twice the size of the
            // smallest.
            maxScale = 4;

            // Number of particles to generate for each particle system
            // If min and max are equal then it will be the same number every time,
            // otherwise it will be randomly picked in the given range
            minNumParticles = 10;
            // Every burst makes exactly ten spores, and their angles are drawn at random over the
            // full circle, so they are not evenly spaced.
            maxNumParticles = 10;

            // Particle rotation speed.  When minRotationSpeed equals maxRotationSpeed - all the particles
            // will have the same initial rotation speed.  When they are different each particle will be
            // set to a rotation speed picked randomly in the range.  In this case, the direction of the
            // rotation will be random.
            minRotationSpeed = -MathHelper.PiOver4;
            // PiOver4 is a quarter of pi, or 45 degrees, so rotation speed ranges from 45 degrees
            // one way to 45 degrees the other.
            maxRotationSpeed = MathHelper.PiOver4;

            // Add a little variety to the particles by giving them different colours.
            startColour = Color.White;
            endColour = Color.Red;
        }
    }
}
