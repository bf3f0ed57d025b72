/*
 * Shows a texture as a popup that shakes around the centre of the safe area over a dimmed
 * backdrop, then closes itself. The constructor stores a countdown, Update subtracts each frame's
 * elapsed time from it and moves the sprite, and Draw fades the back buffer before drawing the
 * sprite.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using XN;

namespace Dungeon
{
    public class UrgentMessageScreen : XNScreen
    {
        private XNSprite sprite;
        private TimeSpan duration;

        public UrgentMessageScreen(Texture2D texture, TimeSpan duration)
        {
            IsPopup = true;
            sprite = new XNSprite(texture);
            this.duration = duration;
        }

        public override void Initialise()
        {
            sprite.Position = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y);
        }

        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, screenHasFocus, coveredByOtherScreen);

            duration -= gameTime.ElapsedGameTime;
            // Returning right after ExitScreen keeps the sprite from being moved on the frame it
            // leaves. A zero or negative duration exits on the first update.
            if (duration.TotalSeconds <= 0) { ExitScreen(); return; }

            // A fresh random offset of up to 10 on each axis is taken from the centre every frame,
            // so the image jitters in place instead of drifting away.
            sprite.Position = new Vector2(ScreenManager.SafeArea.Center.X + XNMath.RandomBetween(-10, 10), ScreenManager.SafeArea.Center.Y + XNMath.RandomBetween(-10, 10));
        }


        public override void Draw(GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack(MathHelper.Min(TransitionAlpha, 50));

            var batch = ScreenManager.SpriteBatch;

            batch.Begin();
            sprite.Draw(batch);
            batch.End();
        }
    }
}
