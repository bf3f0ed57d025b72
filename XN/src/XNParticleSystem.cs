using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XN
{
    /// <summary>
    /// A 2D particle system drawing one texture. Subclasses describe their effect by setting the protected
    /// constants in InitializeConstants; each Add then emits between minNumParticles and maxNumParticles
    /// (inclusive) particles at a point, each with a random speed, direction, acceleration, lifetime, scale,
    /// rotation and spin from those ranges. A particle moves from where it was added in its direction,
    /// accelerating along it, goes from its start to its end colour over its life while fading in and out,
    /// and dies when its lifetime is over. Particles come from a fixed pool of howManyEffects *
    /// maxNumParticles; an Add emits only as many as are free.
    /// </summary>
    public class XNParticleSystem : XNSpriteBase
    {
        #region Fields
        Texture2D texture;
        XNPool<XNParticle> particles;

        /// <summary>
        /// The range of directions particles are emitted in, in radians: 0 points up and angles grow
        /// clockwise (XNMath.DirectionFromAngle). 0 to 2 pi by default, all round.
        /// </summary>
        protected float minAngle;
        protected float maxAngle;

        /// <summary>Speed at emission, in pixels a second.</summary>
        protected float minInitialSpeed;
        protected float maxInitialSpeed;

        /// <summary>Acceleration along the emission direction, in pixels a second a second.</summary>
        protected float minAcceleration;
        protected float maxAcceleration;

        /// <summary>How long each particle lives, in seconds.</summary>
        protected float minLifetime;
        protected float maxLifetime;

        protected float minScale;
        protected float maxScale;

        /// <summary>How many particles each Add emits.</summary>
        protected int minNumParticles;
        protected int maxNumParticles;

        /// <summary>Spin, in radians a second.</summary>
        protected float minRotationSpeed;
        protected float maxRotationSpeed;

        /// <summary>The colours the particles go between when Add is given none. White by default.</summary>
        protected Color startColour;
        protected Color endColour;
        #endregion

        #region Initialization
        /// <param name="texture">What each particle draws, centred on its position.</param>
        /// <param name="howManyEffects">How many full Adds may be alive at once: the pool holds
        /// howManyEffects * maxNumParticles particles.</param>
        public XNParticleSystem(Texture2D texture, int howManyEffects)
        {
            this.texture = texture;

            // Defaults are set before InitializeConstants, so a subclass may override them there.
            minAngle = 0;
            maxAngle = MathHelper.TwoPi;
            startColour = Color.White;
            endColour = Color.White;

            // A virtual call from the constructor: the override runs before the subclass's own
            // constructor body, so it must not rely on fields set there.
            InitializeConstants();

            // Sized after InitializeConstants because it needs maxNumParticles: 10 effects of up
            // to 20 particles make a pool of 200.
            particles = new XNPool<XNParticle>(howManyEffects * maxNumParticles);
        }

        /// <summary>
        /// Sets the constants that describe the effect. Called once, from the constructor.
        /// </summary>
        protected virtual void InitializeConstants()
        {
        }

        /// <summary>
        /// Starts a particle at a point with random values from the constants' ranges. Overrides call this
        /// first, then change what they need (such as adding gravity to Acceleration).
        /// </summary>
        protected virtual void InitializeParticle(XNParticle p, Vector2 where, Color startColour, Color endColour)
        {
            // Speed and acceleration share one direction, so a negative acceleration slows a
            // particle and can turn it back.
            Vector2 direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(minAngle, maxAngle));

            p.Position = where;
            p.Velocity = direction * XNMath.RandomBetween(minInitialSpeed, maxInitialSpeed);
            p.Acceleration = direction * XNMath.RandomBetween(minAcceleration, maxAcceleration);
            p.Lifetime = XNMath.RandomBetween(minLifetime, maxLifetime);
            p.TimeSinceStart = 0;
            p.Scale = XNMath.RandomBetween(minScale, maxScale);
            // The starting rotation is random all round, whatever the constants say.
            p.Rotation = XNMath.RandomBetween(0, MathHelper.TwoPi);
            p.RotationSpeed = XNMath.RandomBetween(minRotationSpeed, maxRotationSpeed);
            p.StartColour = startColour;
            p.EndColour = endColour;
        }
        #endregion

        #region Add
        /// <summary>Emits particles at a point, in the system's colours and angle range.</summary>
        public void Add(Vector2 where)
        {
            Add(where, startColour, endColour);
        }

        /// <summary>Emits particles at a point, going from startColour to endColour.</summary>
        public void Add(Vector2 where, Color startColour, Color endColour)
        {
            // Next's upper bound is exclusive, hence the + 1: min 2 and max 5 give 2 to 5.
            int numParticles = XNMath.Random.Next(minNumParticles, maxNumParticles + 1);

            // Stops when the pool runs dry, so an Add may emit fewer particles than drawn, or
            // none.
            for (int i = 0; i < numParticles && particles.AvailableCount > 0; i++)
                InitializeParticle(particles.Get().Item, where, startColour, endColour);
        }

        /// <summary>Emits particles at a point in the system's colours, in directions between minAngle and
        /// maxAngle (radians, 0 up, clockwise) for this Add only.</summary>
        public void Add(Vector2 where, float minAngle, float maxAngle)
        {
            Add(where, startColour, endColour, minAngle, maxAngle);
        }

        /// <summary>Emits particles at a point going from startColour to endColour, in directions between
        /// minAngle and maxAngle (radians, 0 up, clockwise) for this Add only.</summary>
        public void Add(Vector2 where, Color startColour, Color endColour, float minAngle, float maxAngle)
        {
            // The given angles replace the fields only during this call, then the system's own are
            // put back.
            float oldMinAngle = this.minAngle;
            float oldMaxAngle = this.maxAngle;
            this.minAngle = minAngle;
            this.maxAngle = maxAngle;

            Add(where, startColour, endColour);

            this.minAngle = oldMinAngle;
            this.maxAngle = oldMaxAngle;
        }

        /// <summary>Emits particles at a point going from startColour to endColour, in directions between
        /// minAngle and maxAngle (radians, 0 up, clockwise) and with scales between minScale and maxScale,
        /// for this Add only.</summary>
        public void Add(Vector2 where, Color startColour, Color endColour, float minAngle, float maxAngle, float minScale, float maxScale)
        {
            // The same swap for scale, around the angle swap, so both ranges are restored
            // afterwards.
            float oldMinScale = this.minScale;
            float oldMaxScale = this.maxScale;
            this.minScale = minScale;
            this.maxScale = maxScale;

            Add(where, startColour, endColour, minAngle, maxAngle);

            this.minScale = oldMinScale;
            this.maxScale = oldMaxScale;
        }
        #endregion

        #region Update and Draw
        /// <summary>
        /// Moves every live particle on by the elapsed time and frees those whose lifetime is over.
        /// </summary>
        public void Update(TimeSpan elapsed)
        {
            float delta = (float)elapsed.TotalSeconds;

            // Dead particles are only flagged during the loop and returned after it, so
            // ActiveNodes isn't changed while it is enumerated.
            foreach (XNPool<XNParticle>.Node node in particles.ActiveNodes)
            {
                UpdateParticle(node.Item, delta);

                if (!node.Item.Active)
                    particles.FlagForReturn(node);
            }

            particles.ReturnAllFlagged();
        }

        /// <summary>
        /// Moves one particle on by delta seconds. Overrides change what they need (such as its Scale),
        /// then call this.
        /// </summary>
        public virtual void UpdateParticle(XNParticle p, float delta)
        {
            // Velocity is updated before position, so a particle moves by its new velocity.
            p.Velocity += p.Acceleration * delta;
            p.Position += p.Velocity * delta;
            p.Rotation += p.RotationSpeed * delta;
            p.TimeSinceStart += delta;
        }

        /// <summary>
        /// Draws the live particles, each at LayerDepth of its own Y, inside the caller's Begin/End.
        /// </summary>
        public void Draw(SpriteBatch batch)
        {
            // Each particle is centred on its position and turns and scales about the texture's
            // centre.
            Vector2 origin = new Vector2(texture.Width / 2f, texture.Height / 2f);

            foreach (XNPool<XNParticle>.Node node in particles.ActiveNodes)
            {
                XNParticle p = node.Item;

                // Colour from start to end over the life; fade in and out (full at half life)
                float age = p.TimeSinceStart / p.Lifetime;
                // At age 0.25 alpha is 0.75; at 0.5 it is 1; at 0 and 1 it is 0.
                float alpha = 4 * age * (1 - age);
                // Multiplying a Color by alpha scales all four channels, the premultiplied fade
                // SpriteBatch's default blending expects.
                Color colour = Color.Lerp(p.StartColour, p.EndColour, age) * alpha;

                batch.Draw(texture, p.Position, null, colour, p.Rotation, origin, p.Scale, SpriteEffects.None, LayerDepth(p.Position.Y));
            }
        }

        /// <summary>
        /// Kills every particle.
        /// </summary>
        public void Clear()
        {
            particles.Clear();
        }
        #endregion

        #region Properties
        /// <summary>How many particles are free to emit.</summary>
        public int AvailableCount
        {
            get { return particles.AvailableCount; }
        }
        #endregion
    }
}
