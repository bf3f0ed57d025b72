#region File Description
//-----------------------------------------------------------------------------
// PressStartMenuScreen.cs
//-----------------------------------------------------------------------------
#endregion
#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using EasyStorage;
using XN;
#endregion

namespace Dungeon
{
    /// <summary>
    /// A menu screen to display  the game title and "Press Start" text
    /// </summary>
    class PressStartMenuScreen : MenuScreen
    {
        #region Fields
        /// <summary>
        /// Created only in StartMenuEntrySelected, on the first press when DataManager has no save
        /// device yet.
        /// </summary>
        IAsyncSaveDevice saveDevice;
        /// <summary>
        /// The capacity of 50 matches the 5 rows of 10 blades that LoadContent builds.
        /// </summary>
        List<BladeOfGrass> sprites = new List<BladeOfGrass>(50);
        MenuEntry startMenuEntry;
        PlayerIndex playerIndex;
        /// <summary>
        /// The grass sway speed swings between 0.1 and 0.3, and direction is +1 while it rises or
        /// -1 while it falls.
        /// </summary>
        float speed = 0.1f;
        int direction = 1;
        XNTextE quit;
        XNScrollingLayer sky;
        #endregion

        #region Initialization
        /// <summary>
        /// Constructor.
        /// </summary>
        public PressStartMenuScreen() : base("")
        { }

        /// <summary>
        /// Runs each time this screen is set up, so any earlier gamer or live session is cleared
        /// and the player must press A again to pick the controller and gamer.
        /// </summary>
        public override void Initialise()
        {
            // Start menu music
            XNMusic.Instance.Play("pressstart");

            // The start entry sits 20 pixels above the centre of the safe area.
            MenuEntriesStartPosition = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y - 20);

            // Create our menu entries
            startMenuEntry = new MenuEntry("Press [A] to start", this);

            // Hook up menu event handlers
            startMenuEntry.Selected += StartMenuEntrySelected;

            // Add entries to the menu
            MenuEntries.Add(startMenuEntry);
      
            // The quit hint is anchored 205 pixels left of and 65 pixels up from the safe area's
            // bottom-right corner.
            quit = new XNTextE("[B] QUIT",
                            new Vector2(ScreenManager.SafeArea.Right - 205,
                            ScreenManager.SafeArea.Bottom - 65),
                            new Vector2(0.7f),
                            Color.White,
                            XNTextAlignment.Left);

            // Stop checking for gamer IDs
            DataManager.StopLiveManager(false);
            // Cleared here so that StartMenuEntrySelected, not an earlier session, decides which
            // signed-in gamer is active.
            DataManager.ActiveGamer = null;

            base.Initialise();
        }

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;

            sky = new XNScrollingLayer(ScreenManager.GraphicsDevice.Viewport);
            // Load the background - consisting of two sprites
            sky.AddSprite(new XNSprite(content.Load<Texture2D>("Menu/mountains")));
            sky.AddSprite(new XNSprite(content.Load<Texture2D>("Menu/mountains")));
            sky.Initialise(XNScrollingLayer.ScrollDirection.Left, true);

            // Builds 5 rows (j) of 10 blades (i). Here index = i + j * 10 always points at the
            // blade just added; for example, i = 3 and j = 2 gives 23, at position (450, 700) with
            // rotation 0.45 - 0.4 = 0.05. The scale grows with the column, not the row, from 1.0
            // up to 1.9.
            for (int j = 0; j < 5; j++)
            {
                for (int i = 0; i < 10; i++)
                {
                    int index = i + j * 10;
                    // Loading the same asset name fifty times is cheap, because ContentManager
                    // caches assets and hands back the texture it already loaded.
                    sprites.Add(new BladeOfGrass(content.Load<Texture2D>("Menu/grass")));

                    // Set the origin so that rotation is not round the middle
                    sprites[index].Origin = new Vector2(sprites[index].Origin.X, sprites[index].Height - 50);

                    // Arrange in a row and layers
                    sprites[index].Position = new Vector2(i * 150, 600 + j * 50);

                    // Set the rotation, in radians
                    sprites[index].Rotation = i * 0.15f - j * 0.2f;
                    
                    // Set the scale to increase depending on the layer
                    sprites[index].Scale = new Vector2(1 + i * 0.1f);

                    // Set a random colour for the sprites
                    sprites[index].Colour = XNHelper.RandomColour(Color.SlateBlue, Color.White);

                    // Set a random effect for each sprite
                    int effectIndex = XNMath.Random.Next(2);
                    // Next(2) returns 0 or 1, so about half the blades are mirrored.
                    if (effectIndex == 1)
                        sprites[index].Effect = SpriteEffects.FlipHorizontally;
                    else sprites[index].Effect = SpriteEffects.None;

                    // Used to alternate rotation movement
                    sprites[index].RotationDirection = 1;
                }
            }

            base.LoadContent();
        }
        #endregion

        #region Update and Draw
        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, screenHasFocus, coveredByOtherScreen);

            // Pulsate the start text
            startMenuEntry.Scale = new Vector2(1.0f + 0.05f * (float)System.Math.Sin(gameTime.TotalGameTime.TotalSeconds * 10));

            sky.Update(gameTime, 50, -1);

            // The speed changes by elapsed minutes, so rising from 0.1 to 0.3 takes 0.2 minutes,
            // which is 12 seconds, and falling back takes the same. The clamps below stop any
            // overshoot and turn the direction round.
            speed += direction * (float)gameTime.ElapsedGameTime.TotalMinutes;
            if (speed >= 0.3f)
            {
                speed = 0.3f;
                direction = -1;
            }
            else if (speed <= 0.1f)
            {
                speed = 0.1f;
                direction = 1;
            }

            // "Shake" the blades of grass slightly.
            foreach (BladeOfGrass blade in sprites)
            {
                // The step is per Update, not per second. At speed 0.3 a blade turns 0.06 radians
                // each frame, so a sweep from -1.5 to 1.5 takes 50 updates.
                blade.Rotation += blade.RotationDirection * speed * 0.2f;
                // Clamping at ±1.5 radians and flipping RotationDirection makes each blade swing
                // back and forth between the two limits.
                if (blade.Rotation >= 1.5f)
                {
                    blade.Rotation = 1.5f;
                    blade.RotationDirection = -1;
                }
                else if (blade.Rotation <= -1.5f)
                {
                    blade.Rotation = -1.5f;
                    blade.RotationDirection = 1;
                }
            }
        }
  
        /// <summary>
        /// Draws the "Press Start" menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // Immediate sorting draws in call order: the sky first, then the grass over it, then
            // the quit hint. base.Draw runs after End, so the menu entries are drawn once this
            // batch has closed.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp,
                     DepthStencilState.None, RasterizerState.CullNone);

            sky.Draw(spriteBatch);
            foreach (BladeOfGrass blade in sprites)
            {
                blade.Draw(spriteBatch);
            }

            quit.Draw(spriteBatch);

            spriteBatch.End();

            // draw the menu stuff
            base.Draw(gameTime);
        }
        #endregion

        #region Handle Input

        /// <summary>
        /// An extended XNSprite class for the blades of grass
        /// </summary>
        class BladeOfGrass : XNSprite
        {
            /// <summary>
            /// Either +1 or -1; Update flips it when a blade reaches its rotation limit.
            /// </summary>
            public int RotationDirection;

            public BladeOfGrass(Texture2D texture)
                : base(texture)
            { }
        }

        /// <summary>
        /// Works in two passes. If DataManager has no save device, the method creates one, prompts
        /// for it and returns. When a device is picked, SaveDeviceSelected calls back in here, and
        /// because SaveDevice is now set the else branch looks for a signed-in gamer.
        /// </summary>
        void StartMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Kept so that SaveDeviceSelected can call back in with the same controller that
            // pressed A.
            playerIndex = e.PlayerIndex;

            if (DataManager.SaveDevice == null)
            {
                EasyStorageSettings.SetSupportedLanguages(Language.English);
                SharedSaveDevice device = new SharedSaveDevice();
                // Add it to the screen
                ScreenManager.Game.Components.Add(device);

                saveDevice = device;

                // Both a cancelled selector and a disconnected device are answered with Force,
                // rather than letting the save device choice lapse.
                device.DeviceSelectorCanceled += (s, args) =>
                {
                    args.Response = SaveDeviceEventResponse.Force;
                };

                device.DeviceDisconnected += (s, args) =>
                {
                    args.Response = SaveDeviceEventResponse.Force;
                };

                device.PromptForDevice();

                // The handler is attached after PromptForDevice; selection finishes later, while
                // the device runs as a game component.
                device.DeviceSelected += SaveDeviceSelected;
            }
            else
            {
                bool found = false;

                // Finds the signed-in gamer on the controller that pressed A; the first match
                // wins.
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (gamer.PlayerIndex == playerIndex)
                    {
                        DataManager.ActiveGamer = gamer;
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    // A gamer was found, so the live manager is started before moving on to the
                    // main menu.
                    DataManager.StartLiveManager(ScreenManager);
                    // Go to the main menu
			        LoadingScreen.Load(ScreenManager, playerIndex, new MainMenuScreen());
                }
                else
                {
                    // No gamer is signed in on that controller. Accepting the box opens the
                    // sign-in guide and leaves this screen waiting for another press of A;
                    // cancelling goes on without a gamer.
                    string message = "Please sign-in to enable all features";

                    MessageBoxScreen confirmLogin = new MessageBoxScreen(message);
                    confirmLogin.Accepted += ConfirmLoginMessageBoxAccepted;
                    confirmLogin.Cancelled += ConfirmLoginMessageBoxCancelled;
                    ScreenManager.AddScreen(confirmLogin, playerIndex);
                }
            }
        }

        void SaveDeviceSelected(object sender, EventArgs e)
        {
            // The sender is cast to SaveDevice and stored in DataManager, which sends the re-entry
            // below into the gamer search branch.
            DataManager.SaveDevice = (SaveDevice)sender;

            StartMenuEntrySelected(null, new PlayerIndexEventArgs(playerIndex));
        }

        void ConfirmLoginMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // Opens a single sign-in pane without requiring online profiles. No navigation
            // follows, so the player returns to this screen after signing in.
            Guide.ShowSignIn(1, false);
        }

        void ConfirmLoginMessageBoxCancelled(object sender, PlayerIndexEventArgs e)
        {
            // The player turned down signing in, so the game goes on with no active gamer while
            // still starting the live manager.
            DataManager.ActiveGamer = null;
            DataManager.StartLiveManager(ScreenManager);

            // Go to the main menu
            LoadingScreen.Load(ScreenManager, e.PlayerIndex, new MainMenuScreen());
        }

        /// <summary>
        /// When the user cancels the main menu, ask if they want to exit the game.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Reached when the player presses B on this screen; the game only quits if the message
            // box is accepted.
            const string message = "ARE YOU SURE YOU WANT TO QUIT?";

            MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(message);

            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmExitMessageBox, playerIndex);
        }

        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to exit" message box.
        /// </summary>
        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            DataManager.StopLiveManager(true);
        }
        #endregion
    }
}
