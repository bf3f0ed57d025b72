/*
 * Shows an ending screen. The music starts and a full-screen background is drawn through a camera
 * that zooms out from 1.5 to 1, then four seconds later the screen moves on. When the player's
 * First flag is set, it writes the progress file and shows the champion-mode unlock screen;
 * otherwise it loads the main menu.
 */
using System;
using System.Linq;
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
	class EndingScreen1 : XNScreen
	{
		// Constructor
		public EndingScreen1()
		{
			TransitionOnTime = TimeSpan.FromSeconds(1.0);
			TransitionOffTime = TimeSpan.Zero;
		}

		// Initialise
		public override void Initialise()
		{
			camera = new XNCamera2D();
			camera.Position = GlobalVariables.ScreenCentre;
			camera.Zoom = 1.5f;

			XNMusic.Instance.Play("gameover");

			base.Initialise();
		}

		// Content
		public override void LoadContent()
		{
			// Background file
			ContentManager content = ScreenManager.Game.Content;
			background = content.Load<Texture2D>("Menu/endbgdead");

			base.LoadContent();
		}

		// Update
		public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, screenHasFocus, coveredByOtherScreen);

			// Zoom out
			camera.Zoom = MathHelper.Max(camera.Zoom - 0.1f * (float)gameTime.ElapsedGameTime.TotalSeconds, 1);

			// Wait 4 seconds
			if (camera.Zoom == 1)
			{
				// Zoom falls by 0.1 per second and is clamped at 1, so from 1.5 this branch starts
				// after about 5 seconds. Time counts only from then, about 9 seconds in all.
				time += gameTime.ElapsedGameTime;
				// Before moving on, the game's elapsed time is reset so the next screen does not
				// try to catch up on the time spent here.
				if (time.TotalSeconds >= 4)
				{
					// Reset
					ScreenManager.Game.ResetElapsedTime();
					XNMusic.Instance.Stop(true);

					// New game
					if (Player.PlayerOne.First)
					{
						DataManager.CreateProgressFile();

						// This screen exits before the unlock screen is shown, and the return
						// skips any further work this frame.
						ExitScreen();


						GameplayScreen.Instance.ShowChampionModeUnlockedScreen();

						return;
					}
					else
					{
						LoadingScreen.Load(ScreenManager, ControllingPlayer, new MainMenuScreen());
					}
				}
			}
		}

		// Draw
		public override void Draw(GameTime gameTime)
		{
			SpriteBatch batch = ScreenManager.SpriteBatch;

			// Background
			batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null,
				camera.GetTransformation(ScreenManager.GraphicsDevice));

			// The background is stretched to the screen size and drawn under the camera transform,
			// so while zoom is above 1 only the area around the centre is visible.
			batch.Draw(background, new Rectangle(0, 0, GlobalVariables.ScreenWidth, GlobalVariables.ScreenHeight), Color.White);

			batch.End();


			batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
			batch.End();
		}

		// Fields
		private Texture2D background;
		private XNCamera2D camera;
		/// <summary>
		/// Time since the zoom reached 1; starts at zero.
		/// </summary>
		private TimeSpan time;
	}
}
