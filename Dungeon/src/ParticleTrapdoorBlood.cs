using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;


namespace Dungeon
{
	/// <summary>
	/// A trapdoor Blood particle system for boss 5
	/// </summary>
	public class ParticleTrapdoorBlood : XNParticleSystem
	{
		public ParticleTrapdoorBlood(Texture2D texture, int howManyEffects)
			: base(texture, howManyEffects)
		{
			
		}

		// Called when the particle system is constructed
		protected override void InitializeConstants()
		{
			minAngle = 0.0f;
			maxAngle = 2.0f * MathHelper.Pi;

			minInitialSpeed = 50;
			maxInitialSpeed = 300;

			minAcceleration = 500;
			maxAcceleration = 1000;

			minLifetime = 0.5f;
			maxLifetime = 1.5f;

			minScale = 2.0f;
			maxScale = 4.0f;

			minNumParticles = 40;
			maxNumParticles = 40;

			// This spin range of ±50 is far faster than the ±π/4 used by the other systems.
			minRotationSpeed = -50;
			maxRotationSpeed = 50;

			// Colour fades from dark red to bright red.
			startColour = new Color(100, 0, 0);
			endColour = Color.Red;
		}

		// Called when a particle is created
		protected override void InitializeParticle(XNParticle p, Vector2 where, Color startColour, Color endColour)
		{
			base.InitializeParticle(p, where, startColour, endColour);

			// This runs after the base call so that it adds to the acceleration set there.
			// Positive Y points down the screen, so the blood falls.
			p.Acceleration.Y += 1000;
		}
	}
}
