/*
 * A popup screen that asks the player to pick between two marks and stores the choice on
 * PlayerOne. It opens with an announce phase in which both images pulse with a shrinking range,
 * and input is ignored until that phase ends. After that, left or right highlights one choice by
 * scaling it to 1 and whitening it, while the other is dimmed to 0.8 and grey. Pressing A records
 * the choice, plays a sound and closes the screen.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XN;

namespace Dungeon
{
    public class MoralChoiceScreen : XNScreen
    {
        protected XNSprite choice1;
        protected XNSprite choice2;
        /// <summary>
        /// While true, the screen runs the pulse and ignores input.
        /// </summary>
        protected bool announce;
        /// <summary>
        /// `direction`, `amount`, `min` and `max` drive the announce pulse together. `amount` moves
        /// between 0 and 1, and `min`/`max` bound the scale.
        /// </summary>
        float direction;
        float amount;
        float min;
        float max;
        XNTextE description;
        XNTextE select;
        /// <summary>
        /// 0 is the first choice and 1 is the second.
        /// </summary>
        int selected;
        SoundEffect sound;

        public MoralChoiceScreen(ContentManager content)
        {
            this.IsPopup = true;
            choice1 = new XNSprite(content.Load<Texture2D>("Menu/moralchoicegood"));
            choice2 = new XNSprite(content.Load<Texture2D>("Menu/moralchoiceevil"));
            description = new XNTextE("Choose the mark you wish to leave for\n\nothers that dare to enter the dungeon", new Vector2(0), new Vector2(0.7f), Color.White, XNTextAlignment.Centered);
            select = new XNTextE("[A] Choose", new Vector2(0), new Vector2(1), Color.White, XNTextAlignment.Centered);
            sound = content.Load<SoundEffect>("Sounds/mark");
        }

        public override void Initialise()
        {
            choice1.Position = new Vector2(ScreenManager.SafeArea.Center.X - 300, ScreenManager.SafeArea.Center.Y + 100);
            choice2.Position = new Vector2(ScreenManager.SafeArea.Center.X + 300, ScreenManager.SafeArea.Center.Y + 100);
            choice2.Scale = new Vector2(0.8f);
            // The second choice starts dimmed to match `selected` = 0. Its scale is overwritten by
            // the pulse until announce ends.
            choice2.Colour = new Color(60, 60, 60);

            description.Position = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y - 200);

            // The prompt is drawn only after announce ends.
            select.Position = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y + 100);

            direction = 1;
            amount = 0;
            min = 0.9f;
            max = 1.1f;
            announce = true;

            selected = 0;
        }

        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, screenHasFocus, coveredByOtherScreen);

            if (announce)
            {
                // `amount` moves at 5 per second, so each sweep between 0 and 1 takes 0.2 seconds.
                amount += direction * 5 * (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (amount <= 0)
                {
                    amount = 0;
                    direction = 1;
                    // Each trough lowers `max` by 0.05 and each peak raises `min` by 0.05, so the
                    // pulse narrows. Starting from 0.9 to 1.1, the sequence is peak (min 0.95),
                    // trough (max 1.05), peak (min 1.0), trough (max 1.0). That ends the pulse
                    // after about 0.8 seconds.
                    max -= 0.05f;
                }
                else if (amount >= 1)
                {
                    amount = 1;
                    direction = -1;
                    min += 0.05f;
                }

                choice1.Scale = new Vector2(MathHelper.SmoothStep(min, max, amount));
                choice2.Scale = new Vector2(MathHelper.SmoothStep(min, max, amount));

                // The 1.01 threshold stops the pulse once `max` has fallen to about 1. Scales are
                // then snapped to match the default selection of the first choice.
                if (max <= 1.01f)
                {
                    choice1.Scale = Vector2.One;
                    choice2.Scale = new Vector2(0.8f);
                    announce = false;
                }
            }
        }

        public override void HandleInput(XNInput input)
        {
            if (announce) return;

            PlayerIndex index;
            // This reads ControllingPlayer.Value, so the screen must be opened with a controlling
            // player set. Holding the D-pad or any stick tilt re-applies the highlight every
            // frame.
            GamePadState state = input.CurrentGamePadStates[(int)ControllingPlayer.Value];
            if (state.DPad.Left == ButtonState.Pressed || state.ThumbSticks.Left.X < 0)
            {
                choice1.Scale = Vector2.One;
                choice1.Colour = Color.White;
                choice2.Scale = new Vector2(0.8f);
                choice2.Colour = new Color(60, 60, 60);

                selected = 0;
            }
            else if (state.DPad.Right == ButtonState.Pressed || state.ThumbSticks.Left.X > 0)
            {
                choice2.Scale = Vector2.One;
                choice2.Colour = Color.White;
                choice1.Scale = new Vector2(0.8f);
                choice1.Colour = new Color(60, 60, 60);

                selected = 1;
            }

            if (input.IsNewButtonPress(Buttons.A, ControllingPlayer, out index))
            {
                // The first choice stores 2 and the second stores 3.
                Player.PlayerOne.GoldChestChoice = selected == 0 ? 2 : 3;

                sound.Play();
                ExitScreen();

            }
        }

        public override void Draw(GameTime gameTime)
        {
            // The darkening behind the popup is capped at 175, so the game underneath stays
            // visible.
            ScreenManager.FadeBackBufferToBlack(MathHelper.Min(TransitionAlpha, 175));

            SpriteBatch sBatch = ScreenManager.SpriteBatch;

            // Point sampling keeps the scaled images unsmoothed.
            sBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

            choice1.Draw(sBatch);
            choice2.Draw(sBatch);
            description.Draw(sBatch);

            if (!announce)
                select.Draw(sBatch);

            sBatch.End();
        }
    }
}
