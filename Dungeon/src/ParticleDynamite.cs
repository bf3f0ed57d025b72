/*
 * Sets up a burst effect for the shared particle base. Each effect emits exactly 50 particles in
 * all directions at speed 200 to 300 with acceleration 500. They live 0.5 to 1 second, scale 2 to
 * 4, and fade from white to red. Boss4 uses it for its death explosion.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;


namespace Dungeon
{
	/// <summary>
	/// Dynamite particle system
	/// </summary>
	public class ParticleDynamite : XNParticleSystem
	{
		public ParticleDynamite(Texture2D texture, int howManyEffects)
			: base(texture, howManyEffects)
		{
		}

		// Called when the particle system is constructed
		protected override void InitializeConstants()
		{
			minAngle = 0.0f;
			maxAngle = 2.0f * MathHelper.Pi;

			minInitialSpeed = 200;
			maxInitialSpeed = 300;

			minAcceleration = 500;
			maxAcceleration = 500;

			minLifetime = 0.5f;
			maxLifetime = 1;

			minScale = 2.0f;
			maxScale = 4.0f;

			minNumParticles = 50;
			maxNumParticles = 50;

			minRotationSpeed = -MathHelper.PiOver4;
			maxRotationSpeed = MathHelper.PiOver4;

			startColour = Color.White;
			endColour = Color.Red;
		}
	}
}
