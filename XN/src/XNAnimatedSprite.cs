using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XN
{
    /// <summary>
    /// A sprite that shows one of its animations. It starts with one blank animation, current and playing,
    /// for callers to Initialise. Frames move on as it is drawn with Draw(elapsed, batch): drawing with
    /// TimeSpan.Zero holds the frame. Width and Height are the current frame's size, scaled.
    /// </summary>
    public class XNAnimatedSprite : XNSprite
    {
        public List<XNAnimation> Animations;
        public XNAnimationController AnimationController;

        public XNAnimatedSprite()
        {
            Animations = new List<XNAnimation>();
            AnimationController = new XNAnimationController();

            // The blank animation keeps CurrentAnimation non-null, so Width and Height can be read
            // before any real animation is added.
            AddAnimation(new XNAnimation());
            AnimationController.SetAnimation(Animations[0], true);
        }

        /// <summary>
        /// Keeps the content manager animated sprites may load from.
        /// </summary>
        public static new void Initialise(ContentManager contentManager)
        {
            // Static, so one content manager is shared by every animated sprite. It is marked
            // 'new' because a static Initialise with this signature is inherited.
            content = contentManager;
        }

        /// <summary>
        /// Starts the sprite afresh on its first animation, playing from the first frame.
        /// </summary>
        public void Initialise()
        {
            // Always the first animation in Animations, whichever is current.
            AnimationController.SetAnimation(Animations[0], true);
            AnimationController.Play(true);
        }

        public XNAnimation CurrentAnimation
        {
            get { return AnimationController.Animation; }
        }

        public override int Width
        {
            // FrameSize times Scale, truncated: a 32-wide frame is 48 at scale 1.5, and 41 at
            // scale 1.3 (41.6).
            get { return (int)(CurrentAnimation.FrameSize.X * Scale.X); }
        }

        public override int Height
        {
            get { return (int)(CurrentAnimation.FrameSize.Y * Scale.Y); }
        }

        public void AddAnimation(XNAnimation animation)
        {
            Animations.Add(animation);
        }

        /// <summary>
        /// Shows another animation from its first frame; the current one goes on unchanged.
        /// </summary>
        public virtual void SetAnimation(int index)
        {
            // This is a reference comparison. Setting the current animation again leaves its frame
            // alone rather than restarting it.
            if (Animations[index] != CurrentAnimation)
                AnimationController.SetAnimation(Animations[index], true);
        }

        public void Play()
        {
            AnimationController.Play(false);
        }

        public void Play(bool restart)
        {
            AnimationController.Play(restart);
        }

        public void Stop()
        {
            AnimationController.Stop();
        }

        /// <summary>
        /// Moves the animation on by the time elapsed, then draws the current frame.
        /// </summary>
        public virtual void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            // Update comes before drawing, so the frame drawn is the one reached after this
            // elapsed time.
            AnimationController.Update(elapsed);
            Draw(batch);
        }

        /// <summary>
        /// Draws the current frame, turned about the animation's frame origin.
        /// </summary>
        public override void Draw(SpriteBatch batch)
        {
            XNAnimation animation = CurrentAnimation;
            // The two effects are XORed, so an animation flipped horizontally and drawn with a
            // horizontal Effect shows unflipped. Depth comes from Position.Y, so sprites sort by
            // how far down they stand.
            batch.Draw(animation.Texture, Position, animation.FrameRectangle(AnimationController.FrameIndex), Colour, Rotation,
                animation.FrameOrigin, Scale, animation.SpriteEffect ^ Effect, LayerDepth(Position.Y));
        }
    }
}
