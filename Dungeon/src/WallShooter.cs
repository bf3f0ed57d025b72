/*
 * A wall trap that fires projectiles while its hidden floor switch is active. Textures and one
 * pool of 100 projectiles are static and shared by every shooter. The static Initialise(content)
 * must therefore run before any instance is initialised. Each instance only spawns shots.
 * UpdateAllProjectiles and DrawAllProjectiles move, remove and draw the shots of all shooters once
 * per frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XN;


namespace Dungeon
{
	/// <summary>
	/// A trap that shoots shots
	/// </summary>
	public class WallShooter : XNSprite
	{
		public static XNPool<Projectile> Projectiles;

		private static Texture2D texture;
		private static Texture2D shotTexture;
		private static Texture2D impactTexture;
		private static Texture2D switchTexture;
		private static Texture2D switchActiveTexture;

		private TimeSpan shotDelay;
		private Vector2 shotDirection;
		private Area area;
		private Section section;
        private FloorSwitch floorSwitch;
		
		// Constructor
		public WallShooter()
			: base()
		{
			SortLevel = 3;

            floorSwitch = new FloorSwitch();
		}

		// Initialising
		public static void Initialise(ContentManager content)
		{
			texture = content.Load<Texture2D>("Area/wallshooter");
			shotTexture = content.Load<Texture2D>("Area/wallshot");
			impactTexture = content.Load<Texture2D>("Area/wallimpact");
			switchTexture = content.Load<Texture2D>("Area/switchhidden");
			switchActiveTexture = content.Load<Texture2D>("Area/activeswitchhidden");

			// Every pooled projectile gets sort level 3, the same as the shooter itself.
			Projectiles = new XNPool<Projectile>(100);

			foreach (XNPool<Projectile>.Node node in Projectiles.AllNodes)
				node.Item.SortLevel = 3;
		}

		// Initialise this instance
		public void Initialise(Area area, Section section, Section switchSection, float rotation)
		{
			base.Initialise(texture);
			// Placed 100 units from the section centre in the rotation's direction; it fires the
			// opposite way, back across the section.
			Position = section.Position + XNMath.DirectionFromAngle(rotation) * 100;

			Rotation = rotation;
			shotDirection = -XNMath.DirectionFromAngle(rotation);
			
			this.area = area;
			this.section = section;

			// The switch gets a random offset of -40 to 39 on each axis, since Next excludes its
			// upper bound, inside its own switch section.
			Vector2 switchPos = new Vector2(
				XNMath.Random.Next(-40, 40), XNMath.Random.Next(-40, 40));

			floorSwitch.Initialise(area, switchSection, switchPos,
				switchTexture, switchActiveTexture, false, false);

		}

		// Update
		public void Update(TimeSpan elapsed)
		{
            // 'Shoot' a switch
            floorSwitch.Update();

			if (floorSwitch.Active)
			{
				// The delay is held at zero while the switch is off. The first shot fires on the
				// first active frame, then one every 2 seconds while the switch stays active.
				shotDelay -= elapsed;
				if (shotDelay.TotalSeconds <= 0)
				{
					XNPool<Projectile>.Node node = Projectiles.Get();

					Projectile projectile = node.Item;
					projectile.Initialise(area, section, shotTexture, impactTexture, 10, Position, shotDirection, 0.5f, 0);

					shotDelay = TimeSpan.FromSeconds(2);
				}
			}
			else
			{
				shotDelay = TimeSpan.Zero;
			}
		}

		// Update all projectiles
		public static void UpdateAllProjectiles(TimeSpan elapsed)
		{
			foreach (XNPool<Projectile>.Node node in Projectiles.ActiveNodes)
			{
				Projectile projectile = node.Item;
				projectile.Update(elapsed);

				// Clear finished projectiles
				if (projectile.State == Projectile.ProjectileState.Finished)
					Projectiles.FlagForReturn(node);
			}

			// Finished projectiles are only flagged inside the loop and are all returned to the
			// pool here, after the walk over ActiveNodes.
			Projectiles.ReturnAllFlagged();
		}

		// Draw all projecilces
		public static void DrawAllProjectiles(SpriteBatch batch)
		{
			foreach (XNPool<Projectile>.Node node in Projectiles.ActiveNodes)
			{
				node.Item.Draw(batch);
			}
		}

		// Draw
		public override void Draw(SpriteBatch batch)
		{
			base.Draw(batch);

			// The floor switch is drawn along with the shooter.
			floorSwitch.Draw(batch);
		}
	}
}
