using System;

namespace XN
{
    /// <summary>
    /// Plays an animation: moves on a frame each time its FrameTime has passed, then loops to the first frame
    /// or, for an animation that doesn't loop, stays on the last and is finished.
    /// </summary>
    public class XNAnimationController
    {
        public int FrameIndex;

        /// <summary>
        /// Starts Playing, so a new controller moves on frames as soon as it is updated.
        /// </summary>
        XNAnimationState state = XNAnimationState.Playing;
        float time;

        public XNAnimation Animation { get; private set; }

        public bool IsFinished { get; private set; }

        /// <summary>
        /// Plays another animation. Restarting starts it from its first frame; otherwise it goes on from the
        /// frame and time it has reached (as a sprite turning to another view does).
        /// </summary>
        public void SetAnimation(XNAnimation animation, bool restart)
        {
            Animation = animation;

            if (restart)
                Rewind();
            else
                FrameIndex = Math.Min(FrameIndex, animation.FrameCount - 1);
        }

        /// <summary>
        /// Plays the animation, from its first frame when restarting, else from where it is.
        /// </summary>
        public void Play(bool restart)
        {
            if (restart)
                Rewind();
            state = XNAnimationState.Playing;
        }

        /// <summary>
        /// Stops the animation on its first frame.
        /// </summary>
        public void Stop()
        {
            Rewind();
            state = XNAnimationState.Stopped;
        }

        public void Update(TimeSpan elapsed)
        {
            // Stopped or finished animations hold their frame. Only a rewind (Play(true), Stop or
            // a restart) clears IsFinished.
            if (state != XNAnimationState.Playing || IsFinished)
                return;

            time += (float)elapsed.TotalSeconds;

            // A loop, not an if, so a long elapsed time can pass several frames. With FrameTime
            // 0.1, an elapsed 0.35 moves three frames and keeps 0.05.
            while (time >= Animation.FrameTime && !IsFinished)
            {
                time -= Animation.FrameTime;

                if (FrameIndex + 1 < Animation.FrameCount)
                    FrameIndex++;
                else if (Animation.Looping)
                    FrameIndex = 0;
                else
                    IsFinished = true;
            }
        }

        void Rewind()
        {
            FrameIndex = 0;
            time = 0f;
            IsFinished = false;
        }
    }
}
