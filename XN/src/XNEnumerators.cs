/*
 * Declares the enumerations for screen states, text alignment, animation frame layout and playback
 * state, and the shapes and directions of transition curves.
 */
namespace XN
{
    public enum XNScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
        Inactive
    }

    public enum XNTextAlignment
    {
        Left,
        Centered,
        Right
    }

    public enum XNAnimationFrameDirection
    {
        RIGHT,
        DOWN
    }

    public enum XNAnimationState
    {
        Stopped,
        Paused,
        Playing
    }

    public enum XNTransitionCurve
    {
        Linear,
        SmoothStep,
        Exponential,
        Sqrt
    }

    public enum XNTransitionDirection
    {
        Ascending,
        Descending
    }

}
