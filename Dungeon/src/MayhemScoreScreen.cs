/*
 * Shows a Mayhem game's final score as a popup and records it as a live Mayhem entry. A title, the
 * number and a continue prompt are revealed one after another. Initialise() must run before
 * Initialise(score), because the latter writes into text the former creates. Pressing A once the
 * prompt is visible loads the high scores menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XN;

namespace Dungeon
{
    public class MayhemScoreScreen : XNScreen
    {
        int score;

        XNTextE finalScoreText;
        XNTextE scoreText;
        XNTextE continueText;

        TimeSpan duration;

        public MayhemScoreScreen()
        {
            IsPopup = true;
        }

        public override void Initialise()
        {
            // All three texts start transparent, and alpha 0 serves as the "not yet revealed" flag
            // that Update and HandleInput test.
            finalScoreText = new XNTextE("Final Score", new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y - 100), Color.Transparent);
            scoreText = new XNTextE("", new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y + 50), new Vector2(3, 4), Color.Transparent);
            continueText = new XNTextE("[A] Continue", new Vector2(ScreenManager.SafeArea.Right - 250, ScreenManager.SafeArea.Bottom - 85), new Vector2(0.7f), Color.Transparent, XNTextAlignment.Left);

            base.Initialise();
        }

        public void Initialise(int score)
        {
            this.score = score;
            // Invariant culture with "#,0" groups thousands with commas, so 1234567 becomes
            // "1,234,567" and 0 stays "0".
            scoreText.Text = score.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture);
            // The entry is recorded inside this call, so each call adds one Mayhem entry.
            DataManager.AddLiveEntry(MultiplayerModeType.Mayhem, score);
        }

        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, screenHasFocus, coveredByOtherScreen);

            duration += gameTime.ElapsedGameTime;

            // The else-if chain reveals at most one text per frame, at 1, 1.5 and 2 seconds in
            // that order. If one long frame jumps past 2 seconds, the later texts still appear on
            // the frames that follow.
            if (duration.TotalSeconds >= 1 && finalScoreText.Colour.A == 0)
            {
                finalScoreText.Colour = Color.White;
            }
            else if (duration.TotalSeconds >= 1.5 && scoreText.Colour.A == 0)
            {
                scoreText.Colour = Color.White;
            }
            else if (duration.TotalSeconds >= 2 && continueText.Colour.A == 0)
            {
                continueText.Colour = Color.White;
            }
        }

        public override void HandleInput(XNInput input)
        {
            base.HandleInput(input);

            PlayerIndex playerIndex;

            if (input.IsNewButtonPress(Buttons.A, ControllingPlayer, out playerIndex))
            {
                // A press is ignored until the continue prompt has been revealed, two seconds in.
                if (continueText.Colour.A > 0)
                {
                    LoadingScreen.Load(
                    ScreenManager,
                    ControllingPlayer,
                    new HighScoresMenuScreen());
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Darkens whatever is drawn beneath by the transition alpha, capped at 200.
            ScreenManager.FadeBackBufferToBlack(MathHelper.Min(TransitionAlpha, 200));

            SpriteBatch batch = ScreenManager.SpriteBatch;

            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
            finalScoreText.Draw(batch);
            scoreText.Draw(batch);
            continueText.Draw(batch);
            batch.End();
        }
    }
}
