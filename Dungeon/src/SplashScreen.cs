/*
 * A popup that shows one texture at the centre of the safe area, pulses its scale for a second as
 * an announcement, then either waits for A or closes itself 1.5 s later. Initialise() resets the
 * position and announcement state, and Initialise(texture, autoClose) supplies the image, so both
 * are needed. Update, HandleInput and Draw all key off the announce and autoClose flags.
 * ChampionScreen changes only what A does.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using EasyStorage;

using XN;

namespace Dungeon
{
    /// <summary>
    /// A popup splash screen
    /// </summary>
    public class SplashScreen : XNScreen
    {
        #region Fields and Properties

        protected XNSprite sprite;
        protected bool announce;

        /// <summary>
        /// Pulse state: amount moves between 0 and 1 in the given direction and is mapped onto a
        /// scale between min and max.
        /// </summary>
        float direction;
        float amount;
        float min;
        float max;
        TimeSpan time;

        bool autoClose;
        XNTextE close;

        #endregion

        public SplashScreen()
        {
            IsPopup=true;
            sprite=new XNSprite();
            close=new XNTextE("[A] OK", new Vector2(0), new Vector2(0.7f), Color.White, XNTextAlignment.Left);
        }

        public override void Initialise()
        {
            sprite.Position=new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y);

            direction=1.0f;
            amount=0.0f;
            min=0.9f;
            max=1.1f;

            announce=true;
            time=TimeSpan.Zero;
        }

        public virtual void Initialise(Texture2D texture, bool autoClose = false)
        {
            sprite.Initialise(texture);
            // Defaults to waiting for A; passing true makes the screen close by itself.
            this.autoClose=autoClose;
        }

        /// <summary>
        /// Announces the splash (it pulses between min and max for a second), then shows "[A] OK",
        /// or closes by itself a moment later when it auto-closes.
        /// </summary>
        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, screenHasFocus, coveredByOtherScreen);

            time+=gameTime.ElapsedGameTime;

            if(announce)
            {
                // At 4 per second, amount goes from 0 to 1 in a quarter second and back in
                // another, so the one-second announcement shows two full pulses, each eased with
                // SmoothStep between 0.9 and 1.1.
                amount+=direction*4.0f*(float)gameTime.ElapsedGameTime.TotalSeconds;

                if(amount>=1.0f)
                {
                    amount=1.0f;
                    direction=-1.0f;
                }
                else if(amount<=0.0f)
                {
                    amount=0.0f;
                    direction=1.0f;
                }

                sprite.Scale=new Vector2(MathHelper.SmoothStep(min, max, amount));

                // Resetting time here makes the 1.5 s auto-close delay count from the end of the
                // announcement.
                if(time.TotalSeconds>=1.0)
                {
                    announce=false;
                    sprite.Scale=Vector2.One;
                    time=TimeSpan.Zero;
                }
            }
            else if(autoClose)
            {
                if(time.TotalSeconds>=1.5)
                {
                    ExitScreen();
                }
            }

            // Placed from the safe area on every update, so it tracks any change to the safe area.
            close.Position=new Vector2(ScreenManager.SafeArea.Right-205, ScreenManager.SafeArea.Bottom-65);
        }

        public override void HandleInput(XNInput input)
        {
            PlayerIndex index;

            // A is ignored during the announcement and on auto-closing screens.
            if(!announce && !autoClose && input.IsNewButtonPress(Buttons.A, ControllingPlayer, out index))
            {
                ExitScreen();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch batch=ScreenManager.SpriteBatch;

            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
            sprite.Draw(batch);

            if(!announce && !autoClose)
            {
                close.Draw(batch);
            }

            batch.End();
        }
    }

    /// <summary>
    /// Once announced, A leaves for the main menu through the loading screen instead of closing the
    /// popup, even when autoClose is set. The prompt still comes from the base Draw, which hides it
    /// when autoClose is set.
    /// </summary>
    public class ChampionScreen : SplashScreen
    {
        public override void HandleInput(XNInput input)
        {
            PlayerIndex index;

            if(!announce && input.IsNewButtonPress(Buttons.A, ControllingPlayer, out index))
            {
                LoadingScreen.Load(ScreenManager, ControllingPlayer, new MainMenuScreen());
            }
        }
    }
}
