using Microsoft.Xna.Framework;

namespace XN
{
    /// <summary>
    /// One particle of an XNParticleSystem: where it is, how it moves and spins, how long it lives,
    /// and the colours it goes between over its life. The system sets and moves it.
    /// </summary>
    public class XNParticle
    {
        public Vector2 Position;
        public Vector2 Velocity;
        public Vector2 Acceleration;

        /// <summary>How long the particle lives, in seconds.</summary>
        public float Lifetime;

        /// <summary>How long the particle has lived, in seconds.</summary>
        public float TimeSinceStart;

        public float Scale;
        public float Rotation;
        public float RotationSpeed;

        /// <summary>
        /// The colours at birth and at the end of life; the system blends between them by age.
        /// </summary>
        public Color StartColour;
        public Color EndColour;

        /// <summary>True while the particle is still alive.</summary>
        public bool Active
        {
            // Dead once TimeSinceStart reaches Lifetime, so a Lifetime of 0 or less is never
            // active.
            get { return TimeSinceStart < Lifetime; }
        }
    }
}
