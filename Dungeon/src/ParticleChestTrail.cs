using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;


namespace Dungeon
{
	/// <summary>
	/// A Chest Trail for during transport
	/// </summary>
	public class ParticleChestTrail : XNParticleSystem
	{
		public ParticleChestTrail(Texture2D texture, int howManyEffects)
			: base(texture, howManyEffects)
		{

		}

		// Called when the particle system is constructed
		protected override void InitializeConstants()
		{
			// Zero speed and acceleration keep each particle where it was emitted, so a moving
			// chest leaves a trail behind it.
			minInitialSpeed = 0;
			maxInitialSpeed = 0;

			minAcceleration = 0;
			maxAcceleration = 0;

			minLifetime = 1;
			maxLifetime = 1f;

			minScale = 6;
			maxScale = 6f;

			// One particle per effect, with fixed lifetime and scale.
			minNumParticles = 1;
			maxNumParticles = 1;

			minRotationSpeed = -MathHelper.PiOver4;
			maxRotationSpeed = MathHelper.PiOver4;

			startColour = Color.Gray;
			endColour = Color.Orange;
		}
	}
}
