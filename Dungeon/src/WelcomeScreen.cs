/*
 * A popup intro that darkens the screens behind it and plays a scripted sequence. Three words
 * slide in from opposite sides to meet at the centre, hold for a second, then fly off the other
 * way. A closing line then fades in, spreads its letters apart while fading out, and the screen
 * exits. The flags next, pause and expand mark the stage, and a shared timer and blend amount are
 * reset at each hand-over. Initialise must run before Update so the centre and start positions
 * exist.
 */
using System;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using XN;

namespace Dungeon
{
    /// <summary>
    /// Welcome Screen.
    /// </summary>
    public class WelcomeScreen : XNScreen
    {
        #region Fields
        #region Private

        /// <summary>
        /// Text1.
        /// </summary>
        private XNTextE text1;

        /// <summary>
        /// Text2.
        /// </summary>
        private XNTextE text2;

        /// <summary>
        /// Text3.
        /// </summary>
        private XNTextE text3;

        /// <summary>
        /// Text4.
        /// </summary>
        private XNTextE text4;

        /// <summary>
        /// Next.
        /// </summary>
        private bool next;

        /// <summary>
        /// Pause.
        /// </summary>
        private bool pause;

        /// <summary>
        /// Expand.
        /// </summary>
        private bool expand;

        /// <summary>
        /// Amount.
        /// </summary>
        private float amount;

        /// <summary>
        /// Spaces.
        /// </summary>
        private int spaces;

        /// <summary>
        /// Time.
        /// </summary>
        private TimeSpan time;

        /// <summary>
        /// String Builder.
        /// </summary>
        private StringBuilder sb;

        /// <summary>
        /// Center.
        /// </summary>
        private Vector2 center;

        #endregion
        #endregion

        /// <summary>
        /// Initialises a new instance of the WelcomeScreen class.
        /// </summary>
        public WelcomeScreen()
            : base()
        {
            IsPopup = true;

            // Texts.
            text1 = new XNTextE("Welcome");
            // The second word enters from the right, while the first and third enter from the
            // left.
            text2 = new XNTextE("to the");
            text3 = new XNTextE("Dungeon");
            text4 = new XNTextE("Good Luck!");

            // One builder is reused every frame to rebuild the spreading closing line.
            sb = new StringBuilder();
        }

        /// <summary>
        /// Initialise.
        /// </summary>
        public override void Initialise()
        {
            // The safe area's centre is the meeting point for the sliding words and the position
            // of the closing line.
            center = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y);

            // The first and third words start at x = -200 and the second at 1480, on rows 100
            // above, level with and 100 below the centre.
            text1.Position = new Vector2(-200.0f, center.Y - 100);
            text1.Scale = new Vector2(1.5f);
            text2.Position = new Vector2(1480.0f, center.Y);
            text3.Position = new Vector2(-200.0f, center.Y + 100);
            text3.Scale = new Vector2(1.5f);
            text4.Position = center;
            // The closing line starts fully transparent, so it is invisible until its fade-in.
            text4.Colour = Color.Transparent;
        }

        /// <summary>
        /// Update.
        /// </summary>
        /// <param name="gameTime">Game Time.</param>
        /// <param name="screenHasFocus">Screen has Focus.</param>
        /// <param name="coveredByOtherScreen">Covered by Other Screen.</param>
        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, screenHasFocus, coveredByOtherScreen);

            // If not showing dungeon name yet.
            if (!next)
            {
                if (!pause)
                {
                    // Each word moves 2 units per millisecond of frame time, clamped at the centre
                    // X. For example, with a centre X of 640 the left words cover 840 units in
                    // about 420 ms.
                    text1.Position = new Vector2(MathHelper.Min(text1.Position.X + 2 * (float)gameTime.ElapsedGameTime.Milliseconds, center.X), text1.Position.Y);
                    text2.Position = new Vector2(MathHelper.Max(text2.Position.X - 2 * (float)gameTime.ElapsedGameTime.Milliseconds, center.X), text2.Position.Y);
                    text3.Position = new Vector2(MathHelper.Min(text3.Position.X + 2 * (float)gameTime.ElapsedGameTime.Milliseconds, center.X), text3.Position.Y);

                    // Exact equality works because Min clamps the value to center.X itself; only
                    // the first word is checked to end the slide-in.
                    if (text1.Position.X == center.X)
                    {
                        pause = true;
                    }
                }
                else
                {
                    time += gameTime.ElapsedGameTime;

                    // After more than a second of holding, the words move outward at 3 units per
                    // millisecond, each clamped at its far off-screen position.
                    if (time.TotalSeconds > 1.0f)
                    {
                        text1.Position = new Vector2(MathHelper.Min(text1.Position.X + 3 * (float)gameTime.ElapsedGameTime.Milliseconds, 1480.0f), text1.Position.Y);
                        text2.Position = new Vector2(MathHelper.Max(text2.Position.X - 3 * (float)gameTime.ElapsedGameTime.Milliseconds, -200.0f), text2.Position.Y);
                        text3.Position = new Vector2(MathHelper.Min(text3.Position.X + 3 * (float)gameTime.ElapsedGameTime.Milliseconds, 1480.0f), text3.Position.Y);
                    }

                    // The clamp again makes the comparison exact. The timer is cleared so the
                    // closing stage's space counter starts from zero.
                    if (text1.Position.X == 1480.0f)
                    {
                        next = true;
                        time = TimeSpan.Zero;
                    }
                }                
            }
            // Show dungeon name.
            else
            {
                // If expanding text.
                if (expand)
                {
                    // The builder is emptied and each character is padded to width spaces. At 0 or
                    // 1 the line reads "Good Luck!", and at 3 every character is followed by two
                    // spaces.
                    sb.Length = 0;
                    sb.Append("G".PadRight(spaces));
                    sb.Append("o".PadRight(spaces));
                    sb.Append("o".PadRight(spaces));
                    sb.Append("d".PadRight(spaces));
                    sb.Append(" ".PadRight(spaces));
                    sb.Append("L".PadRight(spaces));
                    sb.Append("u".PadRight(spaces));
                    sb.Append("c".PadRight(spaces));
                    sb.Append("k".PadRight(spaces));
                    sb.Append("!");
                    
                    // Update text.
                    text4.Text = sb.ToString();

                    // Increment time.
                    time += gameTime.ElapsedGameTime;

                    // Increments spaces.
                    if (time.Milliseconds > 200)
                    {
                        // A space is added about every 200 ms, and clearing the timer keeps its
                        // millisecond component below a second.
                        time = TimeSpan.Zero;
                        spaces++;
                    }

                    // Show text.
                    text4.Colour = Color.Lerp(Color.White, Color.Transparent, amount);

                    // Adjust amount.
                    amount += 1.0f * (float)gameTime.ElapsedGameTime.TotalSeconds;

                    // If fully transparent exit.
                    if (text4.Colour.A == 0)
                    {
                        // The fade-out amount rises by 1 per second, so the line vanishes about a
                        // second after expansion begins.
                        ExitScreen();
                        amount = 0;
                    }
                }
                // If fading in.
                else
                {
                    // Show text.
                    text4.Colour = Color.Lerp(Color.Transparent, Color.White, amount);

                    // Adjust amount.
                    amount += 1.0f * (float)gameTime.ElapsedGameTime.TotalSeconds;

                    // If solid start expansion.
                    if (text4.Colour.A == 255)
                    {
                        // Once the line is fully opaque, the amount restarts at 0 so the fade-out
                        // begins from solid white.
                        expand = true;
                        amount = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Draw.
        /// </summary>
        /// <param name="gameTime">Game Time.</param>
        public override void Draw(GameTime gameTime)
        {
            // Darken.
            ScreenManager.FadeBackBufferToBlack((int)MathHelper.Min((float)TransitionAlpha, 175));

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // The texts are drawn in their own batch after the darkening, so they appear above the
            // dimmed screens behind.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

            // Draw texts.
            text1.Draw(spriteBatch);
            text2.Draw(spriteBatch);
            text3.Draw(spriteBatch);
            text4.Draw(spriteBatch);

            spriteBatch.End();
        }
    }
}
