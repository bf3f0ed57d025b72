/*
 * Runs a boss enemy that waits half a second after becoming active, shows a boss screen, then
 * chases the player in repeating five-second phases of slow walking and faster charging. The
 * attack flag drives the rest of the class. It picks the animation set, decides whether small hits
 * get through, and turns on ramming of other enemies. On death it bursts nearby lights, drops
 * treasure and stops the music, while both particle systems keep updating and drawing afterwards.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using XN;


namespace Dungeon
{
	/// <summary>
	/// The Dread Knight - Boss #4
	/// </summary>
	public class Boss4 : Enemy
	{
		/// <summary>
		/// True until the intro delay has run; Initialise sets it again so each fight starts with
		/// the half-second wait.
		/// </summary>
		private bool pause;
		private TimeSpan pauseTime;
		/// <summary>
		/// Time spent in the current walk or charge phase, shared by both branches of Update and
		/// reset to zero at each switch.
		/// </summary>
		private TimeSpan attackTime;

		private float speed;
		private bool attack;

		// Particle
		private XNParticleSystem explosionParticles;
		private XNParticleSystem spoutParticles;


		public Boss4()
		{
			Type = EnemyType.Boss;

			// Animation set 0 is the walking sprite with 61x58 frames; set 1 below is the larger
			// 89x69 attack sprite, chosen by SetAnimation(0) and SetAnimation(1) in Update.
			AddAnimation(XN4DirectionSprite.SpriteView.Front,
				new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss4"),
					new Vector2(61, 58), "f", 0.1f, XNAnimationFrameDirection.RIGHT, true));
			AddAnimation(XN4DirectionSprite.SpriteView.Left,
				new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss4"),
					new Vector2(61, 58), "l", 0.1f, XNAnimationFrameDirection.RIGHT, true));
			AddAnimation(XN4DirectionSprite.SpriteView.Back,
				new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss4"),
					new Vector2(61, 58), "b", 0.1f, XNAnimationFrameDirection.RIGHT, true));
			AddAnimation(XN4DirectionSprite.SpriteView.Right,
				new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss4"),
					new Vector2(61, 58), "r", 0.1f, XNAnimationFrameDirection.RIGHT, true));
			// The right view of the walking set uses mirrored frames.
			GetAnimation(XN4DirectionSprite.SpriteView.Right, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

			// Attack
			AddAnimation(XN4DirectionSprite.SpriteView.Front,
				new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss4attack"),
					new Vector2(89, 69), "fa", 0.1f, XNAnimationFrameDirection.RIGHT, true));
			AddAnimation(XN4DirectionSprite.SpriteView.Left,
				new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss4attack"),
					new Vector2(89, 69), "la", 0.1f, XNAnimationFrameDirection.RIGHT, true));
			AddAnimation(XN4DirectionSprite.SpriteView.Back,
				new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss4attack"),
					new Vector2(89, 69), "ba", 0.1f, XNAnimationFrameDirection.RIGHT, true));
			AddAnimation(XN4DirectionSprite.SpriteView.Right,
				new XNAnimation(Content.Load<Texture2D>("Enemies/Textures/boss4attack"),
					new Vector2(89, 69), "ra", 0.1f, XNAnimationFrameDirection.RIGHT, true));
			GetAnimation(XN4DirectionSprite.SpriteView.Right, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

			// Particle
			explosionParticles = new ParticleDynamite(
				Content.Load<Texture2D>("Particles/explosion"), 5);
			explosionParticles.SortLevel = 2;

			spoutParticles = new ParticleSpout(
				Content.Load<Texture2D>("Particles/explosion"), 50);
			spoutParticles.SortLevel = 2;
		}

		public override void Initialise(Area area, Section section)
		{
			base.Initialise(area, section);

			speed = 0.05f;

			Health = 100;
			Play(true);
			// Immune to all three status effects.
			ImmuneEffects = new StatusEffects(true, true, true);
			Scale = new Vector2(3);
			SetView(XN4DirectionSprite.SpriteView.Left);

			pause = true;
			pauseTime = TimeSpan.Zero;
			// Starts at the centre of its section.
			Position = section.Position;

			SetShadowProperties(new Vector2(8), new Vector2(0, Height / 6));
		}
		
		public override void	Update(TimeSpan elapsed)
		{
			base.Update(elapsed);

			if (State == EnemyState.Active)
			{
				if (pause)
				{
					pauseTime += elapsed;
					if (pauseTime.TotalSeconds >= 0.5)
					{
						GameplayScreen.Instance.ShowBossScreen(3);
						pause = false;
					}
				}
				else
				{
					if (attack)
					{
						// Move
						Move(Player.GetDirection(Position) * (speed * 3 * elapsed.Milliseconds));
						attackTime += elapsed;

						// After just over five seconds of charging, the boss drops back to walking
						// and the walking animation.
						if (attackTime.TotalSeconds > 5)
						{
							attack = false;
							attackTime = TimeSpan.Zero;

							SetAnimation(0);
						}
					}
					else
					{
						// Move
						Move(Player.GetDirection(Position) * (speed * elapsed.Milliseconds));
						attackTime += elapsed;

						// Walking also lasts just over five seconds before the charge begins with
						// the attack animation.
						if (attackTime.TotalSeconds > 5)
						{
							attack = true;
							attackTime = TimeSpan.Zero;

							SetAnimation(1);
						}
					}
				}

				// Particles
				spoutParticles.Add(new Vector2(Position.X, Position.Y - 10), Color.Black, Color.Black, -0.5f, 0.5f);
			}

			// Particles
			explosionParticles.Update(elapsed);
			// Both systems update every frame even after death, so the explosion started in Kill
			// plays out.
			spoutParticles.Update(elapsed);
		}


		public override HitResult Hit(int damage, Vector2 direction, float force, StatusEffects effects)
		{
			HitResult result = HitResult.Blocked;

			// A hard hit (above 3) or any hit while walking deals full damage. During the charge a
			// hit of 3 or less deals 0 damage at half force, so damage 2 at force 10 becomes 0 at
			// force 5.
			if (damage > 3 || !attack)
			{
				result = base.Hit(damage, direction, force, effects);
			}
			else
			{
				result = base.Hit(0, direction, force * 0.5f, effects);
			}

			// Every hit taken while walking spawns 3 blobs in the boss's section, whatever the hit
			// result.
			if (!attack)
			{
				// Spawn some slices
				Area.SpawnBlobs(Section, 3);
			}

			return result;
		}

		protected override void OnCollision(CollisionType type)
		{
			// Collisions are handled only during the charge; while walking they are ignored
			// entirely, including the base handling.
			if (attack)
			{
				base.OnCollision(type);

				if (type == CollisionType.Enemy)
				{
					// On an enemy collision, each other active enemy whose bounds overlap the boss
					// takes 1 damage at force 10, pushed away from the boss.
					for (int e = 0; e < AllEnemies.Count; ++e)
					{
						Enemy checkAgainst = AllEnemies[e];

						if (checkAgainst != this && checkAgainst.State == EnemyState.Active)
						{
							// Special weak collision for other enemies
							if (BoundingRectangle().Intersects(checkAgainst.BoundingRectangle()))
								checkAgainst.Hit(1, XNMath.GetDirection(Position, checkAgainst.Position), 10, new StatusEffects());
						}
					}
				}
			}			
		}

		public override void Kill(Vector2 direction)
		{
			base.Kill(direction);

			// Particles!
			explosionParticles.Add(Position);

			// Light switches
			Circle range = new Circle(Position, 500);

			// Lights that are not spot lights, not destroyed, and whose bounding circle touches a
			// 500-unit circle around the boss are hit outward from it.
			foreach (XNPool<Light>.Node node in Area.Lights.ActiveNodes)
			{
				Light checkAgainst = node.Item;

				if (checkAgainst.Type != LightType.Spot
					&& !checkAgainst.Destroyed
					&& XNMath.CirclesIntersect(checkAgainst.BoundingCircle(), range))
				{
					checkAgainst.Hit(XNMath.GetDirection(Position, checkAgainst.Position));
				}
			}

			// Collectibles
			Treasure.Add(TreasureItem.ItemRarity.Rare, 4, Position, 0,
				MathHelper.Pi * 2, Area, Section);
			// Together with the line above, drops 4 rare and 1 ultra treasure spread over the full
			// circle around the boss.
			Treasure.Add(TreasureItem.ItemRarity.Ultra, 1, Position, 0,
				MathHelper.Pi * 2, Area, Section);

			XNMusic.Instance.Stop(true);
		}

		public override RectangleF BaseRectangle()
		{
			// A 140x140 square centred on Position (half-size 35*2 = 70), built from fixed numbers
			// rather than the sprite's scale.
			return new RectangleF(Position.X - 35 * 2, Position.Y - 35 * 2, 35 * 2 * 2, 35 * 2 * 2);
		}

		public override void Draw(TimeSpan elapsed, SpriteBatch batch)
		{
			base.Draw(elapsed, batch);

			explosionParticles.Draw(batch);
			spoutParticles.Draw(batch);
		}
	}
}
