using System.Collections.Generic;

namespace XN
{
    /// <summary>
    /// An animated sprite seen from four sides. Each view has its own list of animations, added in the same
    /// order, so an index names the same action in every view: SetAnimation picks the action, SetView the side,
    /// and turning keeps the frame the action has reached.
    /// </summary>
    public class XN4DirectionSprite : XNAnimatedSprite
    {
        public enum SpriteView
        {
            Front,
            Left,
            Back,
            Right
        }

        /// <summary>
        /// One list per SpriteView, indexed by its value (Front 0 to Right 3). An action index must
        /// exist in every view's list or turning to that view throws.
        /// </summary>
        List<XNAnimation>[] views;
        /// <summary>
        /// The current action is kept apart from the view, so SetView can find the same action on
        /// another side.
        /// </summary>
        int animationIndex;

        public XN4DirectionSprite()
        {
            views = new List<XNAnimation>[4];
            for (int i = 0; i < views.Length; i++)
                views[i] = new List<XNAnimation>();
        }

        public SpriteView View { get; private set; }

        public void AddAnimation(SpriteView view, XNAnimation animation)
        {
            AddAnimation((int)view, animation);
        }

        public void AddAnimation(int view, XNAnimation animation)
        {
            views[view].Add(animation);
        }

        /// <summary>
        /// The view's animation for the current action.
        /// </summary>
        public XNAnimation GetAnimation(SpriteView view)
        {
            return GetAnimation((int)view, animationIndex);
        }

        public XNAnimation GetAnimation(SpriteView view, int index)
        {
            return GetAnimation((int)view, index);
        }

        public XNAnimation GetAnimation(int view, int index)
        {
            return views[view][index];
        }

        /// <summary>
        /// Turns to another view, going on with the frame the current action has reached.
        /// </summary>
        public void SetView(SpriteView view)
        {
            View = view;
            // This does not restart the animation. The controller keeps its frame and time, with
            // the frame clamped to the new animation's last frame.
            AnimationController.SetAnimation(GetAnimation(view), false);
        }

        /// <summary>
        /// Shows another action in the current view, from its first frame; the current one goes on unchanged.
        /// </summary>
        public override void SetAnimation(int index)
        {
            // The index is kept even when the animation is unchanged, so a later SetView picks
            // this action.
            animationIndex = index;
            XNAnimation animation = GetAnimation(View);
            // Skipping a matching animation keeps it from restarting when the current action is
            // set again.
            if (animation != CurrentAnimation)
                AnimationController.SetAnimation(animation, true);
        }
    }
}
