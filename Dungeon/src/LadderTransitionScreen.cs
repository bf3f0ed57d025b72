/*
 * Shows a full-screen transition in which a large ladder image climbs upward in steps over a black
 * backdrop. Reset must be called before the screen is shown, since it sets the one-second lifetime
 * and the sprite's starting point. Update moves the sprite 200 units up per step, using 0.1 s of
 * eased motion and then a 0.2 s pause, and exits the screen after a second in the Active state.
 * Draw tints the sprite by the transition alpha so it fades in and out.
 */
using System;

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
    class LadderTransitionScreen : XNScreen
    {
        private Texture2D background;
        private XNSprite sprite;
        private TimeSpan duration,
                         pause;
        private Vector2 start,
                        end;
        private float amount;
        private bool paused;

        public LadderTransitionScreen(ContentManager content)
        {
            TransitionOnTime = TimeSpan.FromSeconds(2);
            TransitionOffTime = TimeSpan.FromSeconds(1);

            background = content.Load<Texture2D>("blank");
            sprite = new XNSprite(content.Load<Texture2D>("Area/ladder"));
            sprite.Scale = new Vector2(6);
        }

        public void Reset()
        {
            duration = TimeSpan.FromSeconds(1.0f);
            sprite.Position = new Vector2(GlobalVariables.ScreenCentre.X, 1000);
            start = sprite.Position;
            end = new Vector2(GlobalVariables.ScreenCentre.X, 800);
            amount = 0.0f;
            paused = false;
            pause = TimeSpan.Zero;
        }

        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            // Always passes false for coveredByOtherScreen, whatever the real value is.
            base.Update(gameTime, screenHasFocus, false);

            // The one-second lifetime counts down only while the screen state is Active.
            if (ScreenState == XNScreenState.Active)
            {
                duration -= gameTime.ElapsedGameTime;

                if (duration.TotalSeconds <= 0)
                {
                    ScreenManager.Game.ResetElapsedTime();
                    base.ExitScreen();
                }
            }

            if (!paused)
            {
                // amount rises 10 per second, so each step lasts 0.1 s: at 16 ms frames it goes
                // 0.16, 0.32 and so on, reaching 1 after about 7 frames, while SmoothStep eases
                // the move from start to end.
                amount += 10f * (float)gameTime.ElapsedGameTime.TotalSeconds;
                sprite.Position = Vector2.SmoothStep(start, end, amount);

                if (amount >= 1.0f)
                {
                    amount = 0.0f;

                    start = end;
                    end = new Vector2(end.X, end.Y - 200);

                    paused = true;
                }
            }
            else
            {
                pause += gameTime.ElapsedGameTime;

                if (pause.TotalSeconds >= 0.2f)
                {
                    pause = TimeSpan.Zero;
                    paused = false;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch batch = ScreenManager.SpriteBatch;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Rectangle bounds = new Rectangle(0, 0, viewport.Width, viewport.Height);

            byte fadeAlpha = TransitionAlpha;
            // Clamping into the range 0 to 0 always gives 0, so the blank texture draws as solid
            // black behind the ladder.
            byte alpha = (byte)MathHelper.Clamp(fadeAlpha, 0, 0);

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

            batch.Draw(background, bounds, new Color(alpha, alpha, alpha));

            // The sprite's brightness follows the transition alpha, so it fades in from black over
            // two seconds and back out over one.
            sprite.Colour = new Color(fadeAlpha, fadeAlpha, fadeAlpha);
            sprite.Draw(batch);

            batch.End();
        }
    }
}
