/*
 * Shows a popup that dims the screens beneath it and draws a centred message with an OK or
 * OK/Cancel prompt under it. It closes on menu select or menu cancel. Before closing, it raises
 * Accepted or Cancelled with the index of the player who pressed, so a caller subscribes to those
 * events to act on the choice.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;
using XNMath = XN.XNMath;
namespace Dungeon
{
    /// <summary>
    /// A popup message box screen, used to display "are you sure?"
    /// confirmation messages.
    /// </summary>
    internal class MessageBoxScreen : XNScreen
    {
        #region Fields

        private XNTextE message;
        private XNTextE usage;

        #endregion

        #region Events

        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        #endregion

        #region Initialization
        /// <summary>
        /// The single-argument form shows both the OK and CANCEL prompts.
        /// </summary>
        public MessageBoxScreen(string message) : this(message, false) {}
        /// <summary>
        /// Constructor automatically includes the standard "A=ok, B=cancel"
        /// usage text prompt.
        /// </summary>
        public MessageBoxScreen(string message, bool okOnly)
        {
            // Both texts start at the origin, and Draw sets their real positions on every frame.
            this.message = new XNTextE(message, Vector2.Zero, new Vector2(0.8f), Color.White, XNTextAlignment.Centered);

            string text = okOnly ? "[A] OK" : "[A] OK      [B] CANCEL";
            usage = new XNTextE(text, Vector2.Zero, new Vector2(1), Color.White, XNTextAlignment.Centered);
            
            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Responds to user input, accepting or cancelling the message box.
        /// </summary>
        public override void HandleInput(XNInput input)
        {
            PlayerIndex playerIndex;

            // Select is checked before cancel. Each event fires before ExitScreen is called. An
            // event with no subscribers is null, which is why each one is checked before it is
            // raised.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                if (Accepted != null)
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));

                base.ExitScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                if (Cancelled != null)
                    Cancelled(this, new PlayerIndexEventArgs(playerIndex));

                base.ExitScreen();
            }
        }

        #endregion

        #region Draw
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;

            // The fade follows TransitionAlpha but is capped at 230, so the screens underneath
            // stay faintly visible instead of going fully black.
            this.ScreenManager.FadeBackBufferToBlack((int)MathHelper.Min((float)this.TransitionAlpha, 230));
            Viewport viewport = this.ScreenManager.GraphicsDevice.Viewport;
            // Positions are recomputed from the viewport on every draw. The message is centred,
            // and the prompt sits 100 pixels below it at the same horizontal position.
            this.message.Position = new Vector2(viewport.Width, viewport.Height) / 2f;
            this.usage.Position = new Vector2(this.message.Position.X, this.message.Position.Y + 100f);
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
            this.message.Draw(spriteBatch);
            this.usage.Draw(spriteBatch);
            spriteBatch.End();
        }

        #endregion
    }
}
