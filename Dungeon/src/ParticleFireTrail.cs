using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    public class ParticleFireTrail : XNParticleSystem
    {
        public ParticleFireTrail(Texture2D texture, int howManyEffects) : base(texture, howManyEffects) { }

        protected override void InitializeConstants()
        {
            // Speed and acceleration are both pinned at 100, so trail particles differ only in
            // scale and rotation, not in how fast they move.
            minInitialSpeed = 100;
            maxInitialSpeed = 100;
            minAcceleration = 100;
            maxAcceleration = 100;

            // Length of time each particle will last. If minLifetime and maxLifetime are equal then each
            // particle will last the same amount of time. If they are different then each particle's
            // lifetime will be selected at random from the given range.
            minLifetime = .5f;
            maxLifetime = .5f;

            // Scale is drawn from 4 to 12, so the largest particle can be three times the size of
            // the smallest.
            minScale = 4;
            maxScale = 12;

            minNumParticles = 1;
            maxNumParticles = 1;

            // Particle rotation speed.  When minRotationSpeed equals maxRotationSpeed - all the particles
            // will have the same initial rotation speed.  When they are different each particle will be
            // set to a rotation speed picked randomly in the range.  In this case, the direction of the
            // rotation will be random.
            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            // Add a little variety to the particles by giving them different colours.
            startColour = Color.White;
            endColour = Color.OrangeRed;
        }
    }
}
