/*
 * A popup that shows two lines of text, slides them in, holds them, then fades them out and closes
 * itself. Initialise(string, string) must run before the parameterless Initialise, because that
 * method copies msgPart1 and msgPart2 into the text objects. Update first eases the upper line in
 * from the left and the lower line in from the right until they meet at the safe-area centre. It
 * then waits 1.5 seconds and fades both lines while moving them apart vertically. ExitScreen is
 * called once the upper line is fully transparent. Draw renders both lines in one alpha-blended
 * batch.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using XN;

namespace Dungeon
{
    /// <summary>
    /// This screen is used to announce something to the player, e.g. 
    /// when someone levels up.
    /// </summary>
    public class MessageScreen : XNScreen
    {
        #region Declarations

        private string msgPart1;
        private string msgPart2;

        XNTextE text1;
        XNTextE text2;

        /// <summary>
        /// True during the slide-in phase; false once amount reaches 1, after which the hold and
        /// fade phase runs.
        /// </summary>
        bool announce;

        /// <summary>
        /// Time spent since the slide-in finished, including the fade.
        /// </summary>
        TimeSpan time;

        /// <summary>
        /// Interpolation progress for the slide-in, growing by 1.5 per second from 0.
        /// </summary>
        float amount;
        float colourAmount;

        Vector2 text1Start;
        Vector2 text2Start;
        Vector2 text1End;
        Vector2 text2End;

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public MessageScreen()
        {      
            this.IsPopup = true;

            text1 = new XNTextE();
            text2 = new XNTextE();
        }
        

        /// <summary>
        /// Initialise (called at start).
        /// </summary>
        public override void Initialise()
        {
            // The upper line starts at x -400, left of the screen, 50 units above the centre line.
            text1Start = new Vector2(-400.0f, ScreenManager.SafeArea.Center.Y - 50.0f);
            // The lower line starts at x 1680, off to the right, on the centre line.
            text2Start = new Vector2(1680.0f, ScreenManager.SafeArea.Center.Y);
            text1End = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y - 50.0f);
            text2End = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y);
            text1.Initialise(msgPart1, text1Start, 0.0f, Vector2.One, Color.White, XNTextAlignment.Centered);
            text2.Initialise(msgPart2, text2Start, 0.0f, Vector2.One, Color.White, XNTextAlignment.Centered);

            // Resets every phase value here, so the same screen can be shown again after a new
            // Initialise.
            announce = true;

            amount = 0.0f;
            colourAmount = 0.0f;
            time = TimeSpan.Zero;
        }


        /// <summary>
        /// Passing our variables in.
        /// </summary>
        public void Initialise(string msgPart1, string msgPart2)
        {
            this.msgPart1 = msgPart1;
            this.msgPart2 = msgPart2;
        }        


        /// <summary>
        /// Update.
        /// </summary>
        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, screenHasFocus, coveredByOtherScreen);    

            if (announce)
            {
                // Reaches 1 after about 0.67 seconds; at 60 frames a second each frame adds 0.025.
                amount += 1.5f * (float)gameTime.ElapsedGameTime.TotalSeconds;
                // SmoothStep eases in and out, so the texts slow down as they reach the centre.
                text1.Position = Vector2.SmoothStep(text1Start, text1End, amount);
                text2.Position = Vector2.SmoothStep(text2Start, text2End, amount);

                if (amount >= 1.0f)
                    announce = false;
            }

            else
            {                
                time += gameTime.ElapsedGameTime;

                // The text stays still for 1.5 seconds before the fade starts.
                if (time.TotalSeconds >= 1.5f)
                {
                    Vector4 text1Colour = text1.Colour.ToVector4();
                    Vector4 text2Colour = text2.Colour.ToVector4();
                    // Alpha drops by 5 per second, so full white fades to nothing in about 0.2
                    // seconds. It is clamped at 0 so it never goes negative.
                    text1Colour.W = MathHelper.Max(text1Colour.W - 5.0f * (float)gameTime.ElapsedGameTime.TotalSeconds, 0.0f);
                    text2Colour.W = MathHelper.Max(text2Colour.W - 5.0f * (float)gameTime.ElapsedGameTime.TotalSeconds, 0.0f);
                    text1.Colour = new Color(text1Colour);
                    text2.Colour = new Color(text2Colour);
                    // The upper line drifts up and the lower line drifts down at 100 units per
                    // second while fading.
                    text1.Position = new Vector2(text1.Position.X, text1.Position.Y - (100.0f * (float)gameTime.ElapsedGameTime.TotalSeconds));
                    text2.Position = new Vector2(text2.Position.X, text2.Position.Y + (100.0f * (float)gameTime.ElapsedGameTime.TotalSeconds));

                    // Only the first line is checked: both start white and fade at the same rate,
                    // so they reach zero alpha together.
                    if (text1.Colour.A == 0)
                    {
                        ExitScreen();
                    }
                }
            }
        }


        /// <summary>
        /// Draw.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // Alpha blending is needed for the fade to show.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null);
            text1.Draw(spriteBatch);
            text2.Draw(spriteBatch);
            spriteBatch.End();
        }

        #endregion
    }
}
