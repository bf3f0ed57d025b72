/*
 * Particle system subclasses that each set emission ranges for XNParticleSystem, plus a static
 * pool of water ripples. Each subclass fills in angle, speed, acceleration, lifetime, scale, count
 * and spin ranges in InitializeConstants, and some also adjust individual particles as they are
 * created or updated. Ripples must be initialised once with a content manager before Add, Update,
 * Draw or Clear, because its pool, texture and splash particles are static fields set only there.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

using XN;

namespace Dungeon
{
    public class ParticleDrip : XNParticleSystem
    {
        public ParticleDrip(Texture2D texture, int howManyEffects) : base(texture, howManyEffects)
        {
        }

        protected override void InitializeConstants()
        {
            // A narrow angle range around π, so every drip leaves in nearly the same direction.
            minAngle = 3.13f;
            maxAngle = 3.15f;

            minInitialSpeed = 50f;
            maxInitialSpeed = 100f;

            minAcceleration = 20f;
            maxAcceleration = 40f;

            minLifetime = 0.2f;
            maxLifetime = 1f;

            minScale = 0.3f;
            maxScale = 0.8f;

            minNumParticles = 10;
            maxNumParticles = 20;

            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;
        }
    }

    public class ParticleBloodSquirt : XNParticleSystem
    {
        public ParticleBloodSquirt(Texture2D texture, int howManyEffects) : base(texture, howManyEffects)
        {
        }

        protected override void InitializeConstants()
        {
            // A one-radian spread centred on 2π, which is the same direction as angle zero.
            minAngle = MathHelper.TwoPi - 0.5f;
            maxAngle = MathHelper.TwoPi + 0.5f;

            minInitialSpeed = 200f;
            maxInitialSpeed = 600f;

            minAcceleration = 100f;
            maxAcceleration = 100f;

            minLifetime = 0.2f;
            maxLifetime = 0.4f;

            minScale = 0.5f;
            maxScale = 1.5f;

            minNumParticles = 5;
            maxNumParticles = 5;

            minRotationSpeed = -50;
            maxRotationSpeed = 50;

            startColour = Color.Red;
            endColour = Color.Red;
        }

        protected override void InitializeParticle(XNParticle p, Vector2 where, Color startColour, Color endColour)
        {
            base.InitializeParticle(p, where, startColour, endColour);

            // Adds a fixed 1000 to each particle's Y acceleration after the base setup, on top of
            // the rolled acceleration.
            p.Acceleration.Y+=1000;
        }
    }

    public class ParticleProjectileSmoke : XNParticleSystem
    {
        public ParticleProjectileSmoke(Texture2D texture, int howManyEffects) : base(texture, howManyEffects)
        {
        }

        protected override void InitializeConstants()
        {
            minInitialSpeed = 50f;
            maxInitialSpeed = 50f;

            minAcceleration = 50f;
            maxAcceleration =50f;

            minLifetime = 0.5f;
            maxLifetime = 0.8f;

            minScale = 0.5f;
            maxScale = 0.5f;

            // One particle per effect, at a single fixed speed and scale.
            minNumParticles = 1;
            maxNumParticles = 1;

            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            startColour = Color.Black;
            endColour = Color.White;
        }

        public override void UpdateParticle(XNParticle p, float delta)
        {
            // Grows 15 scale units per second before the base update, so a particle living 0.5 s
            // goes from scale 0.5 to about 8.
            p.Scale+=delta*15f;

            base.UpdateParticle(p, delta);
        }
    }

    public class Ripple : XNSprite
    {
        /// <summary>
        /// Fade progress: 0 when added, and the ripple is returned to the pool once it reaches 1.
        /// </summary>
        public float amount;
    }

    public class Ripples
    {
        public static XNPool<Ripple> AllRipples;
        
        static Texture2D texture;
        static XNParticleSystem particles;

        public static void Initialise(ContentManager content)
        {
            // 500 pooled ripples share one splash particle system of the same capacity; sort level
            // is set once per pooled item.
            AllRipples=new XNPool<Ripple>(500);
            foreach(XNPool<Ripple>.Node node in AllRipples.AllNodes) node.Item.SortLevel=6;

            texture=content.Load<Texture2D>("Area/ring");
            particles=new ParticleSplash(content.Load<Texture2D>("Particles/explosion"), 500);
            particles.SortLevel=2;
        }

        public static void Add(Vector2 position, float scale)
        {
            Ripple ripple=AllRipples.Get().Item;
            ripple.Initialise(texture);
            ripple.Position=position;
            // Each ripple gets up to ±10% random size and a random rotation, so overlapping rings
            // differ.
            ripple.Scale=new Vector2(scale*XNMath.RandomBetween(0.9f, 1.1f));
            ripple.Colour=Color.White;
            ripple.Rotation=XNMath.RandomBetween(0,MathHelper.TwoPi);
            ripple.amount=0;

            particles.Add(position);
        }

        public static void Update(TimeSpan elapsed)
        {
            float seconds=(float)elapsed.TotalSeconds;
            foreach(XNPool<Ripple>.Node node in AllRipples.ActiveNodes)
            {
                Ripple ripple=node.Item;
                // amount rises by 2 per second, so each ripple lasts half a second and fades
                // linearly from white to transparent. Its scale grows by its own size times the
                // elapsed seconds each update, about 1.65 times over its life at a steady frame
                // rate.
                ripple.amount+=seconds*2;
                ripple.Scale+=ripple.Scale*seconds;
                ripple.Colour=Color.White*(1-ripple.amount);
                if(ripple.amount>=1) AllRipples.FlagForReturn(node);
            }
            // Returns are flagged inside the loop and carried out after it.
            AllRipples.ReturnAllFlagged();
            particles.Update(elapsed);
        }

        public static void Clear()
        {
            AllRipples.Clear();
            particles.Clear();
        }

        public static void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            foreach(XNPool<Ripple>.Node node in AllRipples.ActiveNodes) node.Item.Draw(batch);
            particles.Draw(batch);
        }
    }
}
