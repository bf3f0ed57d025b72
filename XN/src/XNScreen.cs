using System;
using Microsoft.Xna.Framework;

namespace XN
{
    /// <summary>
    /// A layer of the game (a menu, the gameplay, a popup) run by the XNScreenManager.
    /// A screen transitions on when added, is active until it exits or another screen covers it, then
    /// transitions off; once off after ExitScreen it is removed. TransitionPosition runs from 1 (off) to
    /// 0 (fully on).
    /// </summary>
    public class XNScreen
    {
        #region Fields

        bool otherScreenHasFocus;

        #endregion

        #region Properties

        /// <summary>The manager running this screen.</summary>
        public XNScreenManager ScreenManager { get; set; }

        /// <summary>The player this screen takes input from, or null for any player.</summary>
        public PlayerIndex? ControllingPlayer { get; set; }

        /// <summary>A popup leaves the screens under it drawn (they are not covered), but takes their input.</summary>
        public bool IsPopup { get; set; }

        public TimeSpan TransitionOnTime { get; set; }

        public TimeSpan TransitionOffTime { get; set; }

        /// <summary>1 when the screen is off, 0 when it is fully on.</summary>
        public float TransitionPosition { get; set; }

        /// <summary>255 when fully on, 0 when off.</summary>
        public byte TransitionAlpha
        {
            get { return (byte)(255 - TransitionPosition * 255); }
        }

        public XNScreenState ScreenState { get; set; }

        /// <summary>True once ExitScreen was called: the screen transitions off, then is removed.</summary>
        public bool IsExiting { get; set; }

        /// <summary>True while the screen is on or transitioning on, and no other screen has the focus.</summary>
        public bool IsActive
        {
            get
            {
                return !otherScreenHasFocus &&
                       (ScreenState == XNScreenState.TransitionOn || ScreenState == XNScreenState.Active);
            }
        }

        /// <summary>Set by Initialise (and by the manager when it initialises the screen).</summary>
        public bool Initialised { get; set; }

        /// <summary>Set by LoadContent (and by the manager when it loads the screen's content).</summary>
        public bool ContentLoaded { get; set; }

        #endregion

        #region Initialisation

        public XNScreen()
        {
            TransitionOnTime = TimeSpan.Zero;
            TransitionOffTime = TimeSpan.Zero;
            TransitionPosition = 1;
            ScreenState = XNScreenState.TransitionOn;
        }

        public virtual void Initialise()
        {
            Initialised = true;
        }

        public virtual void LoadContent()
        {
            ContentLoaded = true;
        }

        public virtual void UnloadContent()
        {
            ContentLoaded = false;
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Moves the transition on or off. otherScreenHasFocus: a screen above has the input;
        /// coveredByOtherScreen: a screen above that is not a popup hides this one.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (IsExiting)
            {
                ScreenState = XNScreenState.TransitionOff;

                if (!UpdateTransition(gameTime, TransitionOffTime, 1))
                    ScreenManager.RemoveScreen(this);
            }
            else if (coveredByOtherScreen)
            {
                if (UpdateTransition(gameTime, TransitionOffTime, 1))
                    ScreenState = XNScreenState.TransitionOff;
                else
                    ScreenState = XNScreenState.Hidden;
            }
            else
            {
                if (UpdateTransition(gameTime, TransitionOnTime, -1))
                    ScreenState = XNScreenState.TransitionOn;
                else
                    ScreenState = XNScreenState.Active;
            }
        }

        /// <summary>Moves TransitionPosition towards its end; false once it is there.</summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float delta;
            if (time == TimeSpan.Zero)
                delta = 1;
            else
                delta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            TransitionPosition += delta * direction;

            if ((direction < 0 && TransitionPosition <= 0) || (direction > 0 && TransitionPosition >= 1))
            {
                TransitionPosition = MathHelper.Clamp(TransitionPosition, 0, 1);
                return false;
            }

            return true;
        }

        /// <summary>Called only for the top active screen.</summary>
        public virtual void HandleInput(XNInput input)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>Transitions the screen off, then removes it; at once when TransitionOffTime is zero.</summary>
        public void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
                ScreenManager.RemoveScreen(this);
            else
                IsExiting = true;
        }

        #endregion
    }
}
