/*
 * Shows a full-screen purchase image with "[A] Buy" and "[B] Exit" prompts. A opens the
 * marketplace for a signed-in player who may buy content; otherwise it shows a sign-in prompt. B
 * reloads the main menu. Update watches for the game leaving trial mode and then shows a thank-you
 * box once. Dismissing it runs ConfirmThanksMessageBoxAccepted, which makes sure a save device
 * exists, waiting through SaveDeviceSelected if it has to ask for one. It then starts the live
 * manager for the buyer and leaves the screen. The playerIndex field carries the buyer across that
 * asynchronous detour.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using EasyStorage;
using Microsoft.Xna.Framework.Input;
using XN;

namespace Dungeon
{
    class BuyScreen2 : XNScreen
    {
        /// <summary>
        /// Created only when DataManager has no save device yet, and added to the game's components
        /// so it is updated each frame.
        /// </summary>
        IAsyncSaveDevice saveDevice;
        /// <summary>
        /// Player who dismissed the thank-you box, kept so the handler can run again with the same
        /// player after device selection finishes.
        /// </summary>
        PlayerIndex playerIndex;
        Texture2D texture;
        XNTextE buy;
        XNTextE exit;
        /// <summary>
        /// Set once the thank-you box has been queued, so Update never adds a second one while it
        /// stays open.
        /// </summary>
        bool exiting;

        public BuyScreen2()
        {
        }

        public override void Initialise()
        {
            // Both prompts sit 10 pixels above the safe area's bottom, at 500 and 300 pixels in
            // from its right edge.
            buy = new XNTextE("[A] Buy", new Vector2(ScreenManager.SafeArea.Right - 500, ScreenManager.SafeArea.Bottom - 10), new Vector2(0.7f), Color.White, XNTextAlignment.Left);
            exit = new XNTextE("[B] Exit", new Vector2(ScreenManager.SafeArea.Right - 300, ScreenManager.SafeArea.Bottom - 10), new Vector2(0.7f), Color.White, XNTextAlignment.Left);
            
            base.Initialise();
        }

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            texture = content.Load<Texture2D>("Trial/buy2");
            base.LoadContent();
        }

        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, screenHasFocus, coveredByOtherScreen);

            // Guide.IsTrialMode turns false once the game has been bought, which is how a purchase
            // made from this screen is noticed.
            if (!Guide.IsTrialMode && !exiting)
            {
                string message = "THANK YOU FOR PURCHASING DIEHARD DUNGEON.";

                MessageBoxScreen confirmLoginMessageBox = new MessageBoxScreen(message, true);

                confirmLoginMessageBox.Accepted += ConfirmThanksMessageBoxAccepted;
                // Cancel is wired to the same handler as accept, so any way of dismissing the box
                // still leads on to storage setup.
                confirmLoginMessageBox.Cancelled += ConfirmThanksMessageBoxAccepted;

                ScreenManager.AddScreen(confirmLoginMessageBox, ControllingPlayer);
                exiting = true;
            }
        }

        public override void HandleInput(XNInput input)
        {
            // Local copy, separate from the field of the same name that the thank-you path uses.
            PlayerIndex playerIndex;
            bool signedIn = false;

            if (input.IsNewButtonPress(Buttons.A, ControllingPlayer, out playerIndex))
            {
                // Check to see whether the special profile is signed in.
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (gamer.PlayerIndex == playerIndex)
                    {
                        signedIn = true;
                        break;
                    }
                }

                if (signedIn)
                {
                    // A signed-in profile without purchase rights gets the same sign-in prompt as
                    // a player who is not signed in.
                    if (Gamer.SignedInGamers[playerIndex].Privileges.AllowPurchaseContent)
                    {
                        Guide.ShowMarketplace(playerIndex);
                    }
                    else
                    {
                        string message = "PLEASE SELECT AN XBOX LIVE! ENABLED GAMER PROFILE.";

                        MessageBoxScreen confirmLoginMessageBox = new MessageBoxScreen(message);

                        confirmLoginMessageBox.Accepted += ConfirmLoginMessageBoxAccepted;
                        ScreenManager.AddScreen(confirmLoginMessageBox, playerIndex);
                    }
                }
                else
                {
                    string message = "PLEASE SELECT AN XBOX LIVE! ENABLED GAMER PROFILE.";

                    MessageBoxScreen confirmLoginMessageBox = new MessageBoxScreen(message);

                    confirmLoginMessageBox.Accepted += ConfirmLoginMessageBoxAccepted;
                    ScreenManager.AddScreen(confirmLoginMessageBox, playerIndex);
                }
            }
            else if (input.IsNewButtonPress(Buttons.B, ControllingPlayer, out playerIndex))
            {
                LoadingScreen.Load(ScreenManager, ControllingPlayer, new MainMenuScreen());
            }
        }

        void ConfirmLoginMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // Opens the system sign-in with one pane, limited to online profiles.
            Guide.ShowSignIn(1, true);
        }

        void ConfirmThanksMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            playerIndex = e.PlayerIndex;

            if (DataManager.SaveDevice == null)
            {
                // The storage prompts are offered in English only.
                EasyStorageSettings.SetSupportedLanguages(EasyStorage.Language.English);

                SharedSaveDevice saveDevice = new SharedSaveDevice();
                ScreenManager.Game.Components.Add(saveDevice);

                this.saveDevice = saveDevice;

                // Forcing the response on cancel or disconnect means the player is asked again
                // instead of continuing without a storage device.
                saveDevice.DeviceSelectorCanceled += (s, ea) => ea.Response = SaveDeviceEventResponse.Force;
                saveDevice.DeviceDisconnected += (s, ea) => ea.Response = SaveDeviceEventResponse.Force;

                saveDevice.PromptForDevice();
                saveDevice.DeviceSelected += new EventHandler<EventArgs>(SaveDeviceSelected);
            }
            else
            {
                DataManager.ActiveGamer = Gamer.SignedInGamers[playerIndex];
                DataManager.StartLiveManager(ScreenManager);

                // With more than two screens on the stack it only closes itself, leaving the
                // others in place; otherwise it loads a fresh main menu.
                if (ScreenManager.GetScreens().Length > 2)
                {
                    ExitScreen();
                }
                else
                {
                    LoadingScreen.Load(ScreenManager, playerIndex, new MainMenuScreen());
                }
            }
        }

        void SaveDeviceSelected(object s, EventArgs e)
        {
            // The sender is the device that was just chosen. Storing it means that re-running the
            // handler with the saved player now takes the branch that finishes the purchase flow.
            DataManager.SaveDevice = (SaveDevice)s;
            ConfirmThanksMessageBoxAccepted(null, new PlayerIndexEventArgs(playerIndex));
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin();

            // The texture is stretched to the full viewport, whatever its own size.
            spriteBatch.Draw(texture, new Rectangle(0, 0, ScreenManager.GraphicsDevice.Viewport.Width, ScreenManager.GraphicsDevice.Viewport.Height), Color.White);
            buy.Draw(spriteBatch);
            exit.Draw(spriteBatch);

            spriteBatch.End();
        }
    }
}
