using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XN
{
    /// <summary>
    /// An animation on a sprite sheet: frames of one size laid one after another, across the sheet (RIGHT)
    /// or down it (DOWN), shown for FrameTime seconds each.
    /// </summary>
    public class XNAnimation
    {
        public Texture2D Texture;
        public string Name;
        public Vector2 FrameSize;
        public Vector2 FrameOrigin;
        public float FrameTime;
        /// <summary>
        /// One frame by default, so an animation made with the empty constructor still has a valid
        /// frame 0.
        /// </summary>
        public int FrameCount = 1;
        public XNAnimationFrameDirection FrameDirection;
        public bool Looping;
        public SpriteEffects SpriteEffect;

        public XNAnimation()
        {
        }

        public XNAnimation(Texture2D texture, Vector2 frameSize, string name, float frameTime)
            : this(texture, frameSize, name, frameTime, XNAnimationFrameDirection.RIGHT, true)
        {
        }

        public XNAnimation(Texture2D texture, Vector2 frameSize, string name, float frameTime, bool enableLooping)
            : this(texture, frameSize, name, frameTime, XNAnimationFrameDirection.RIGHT, enableLooping)
        {
        }

        public XNAnimation(Texture2D texture, Vector2 frameSize, string name, float frameTime, XNAnimationFrameDirection frameDirection, bool looping)
        {
            Initialise(texture, frameSize, name, frameTime, frameDirection, looping);
        }

        /// <summary>
        /// Sets the animation up afresh. It has as many frames as fit along the sheet in the frame direction
        /// (at least one), and turns about the centre of a frame.
        /// </summary>
        public void Initialise(Texture2D texture, Vector2 frameSize, string name, float frameTime, XNAnimationFrameDirection frameDirection, bool looping)
        {
            Texture = texture;
            FrameSize = frameSize;
            Name = name;
            FrameTime = frameTime;
            FrameDirection = frameDirection;
            Looping = looping;
            SpriteEffect = SpriteEffects.None;
            // The centre of a frame: a 32 by 48 frame turns about (16, 24).
            FrameOrigin = frameSize / 2f;

            // Partial frames are dropped: a 100-wide sheet of 32-wide frames holds 3.
            if (frameDirection == XNAnimationFrameDirection.RIGHT)
                FrameCount = (int)(texture.Width / frameSize.X);
            else
                FrameCount = (int)(texture.Height / frameSize.Y);
            // At least one frame even when the sheet is smaller than a frame, so FrameCount - 1 is
            // never negative.
            FrameCount = Math.Max(FrameCount, 1);
        }

        /// <summary>
        /// Where the frame lies on the sheet.
        /// </summary>
        internal Rectangle FrameRectangle(int frameIndex)
        {
            // Sizes are truncated to whole pixels. Frames run along the top row, or down the left
            // column.
            int width = (int)FrameSize.X;
            int height = (int)FrameSize.Y;

            if (FrameDirection == XNAnimationFrameDirection.RIGHT)
                return new Rectangle(frameIndex * width, 0, width, height);
            return new Rectangle(0, frameIndex * height, width, height);
        }
    }
}
