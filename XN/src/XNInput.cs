using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace XN
{
    /// <summary>
    /// The four pads' states, this frame's and last frame's, read once a frame by the XNScreenManager.
    /// A "new press" is a button down now and up last frame. A controlling player of null means any pad;
    /// the out PlayerIndex then says which pad pressed. Rumble is static: it stops by itself after its time
    /// (the screen manager ticks it each frame).
    /// </summary>
    public class XNInput
    {
        #region Fields

        /// <summary>
        /// One slot per PlayerIndex, One to Four. Every array here is indexed by (int)PlayerIndex.
        /// </summary>
        const int MaxInputs = 4;

        public readonly GamePadState[] CurrentGamePadStates;
        public readonly GamePadState[] LastGamePadStates;

        /// <summary>Whether each pad has ever been connected, so that unplugging it can be noticed.</summary>
        public readonly bool[] GamePadWasConnected;

        /// <summary>
        /// Static, shared by every XNInput: how much rumble time each pad has left.
        /// </summary>
        static TimeSpan[] rumbleTimes = new TimeSpan[MaxInputs];

        #endregion

        #region Initialisation

        public XNInput()
        {
            CurrentGamePadStates = new GamePadState[MaxInputs];
            LastGamePadStates = new GamePadState[MaxInputs];
            GamePadWasConnected = new bool[MaxInputs];
        }

        #endregion

        #region Reading

        /// <summary>Keeps this frame's states as last frame's and reads the pads anew.</summary>
        public void Read()
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                // Copied before reading, so last frame's state is the one this frame replaces.
                // Swapping these two lines would make no press ever look new.
                LastGamePadStates[i] = CurrentGamePadStates[i];
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);

                // Never set back to false, so a pad that was connected and now isn't can be told
                // from one never plugged in.
                if (CurrentGamePadStates[i].IsConnected)
                    GamePadWasConnected[i] = true;
            }
        }

        #endregion

        #region Buttons

        /// <summary>
        /// True if the button was newly pressed by controllingPlayer, or by any pad when it is null;
        /// playerIndex tells which pad.
        /// </summary>
        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // playerIndex is set before the test, so it names the pad even when the answer is
                // false.
                playerIndex = controllingPlayer.Value;
                int i = (int)playerIndex;

                return CurrentGamePadStates[i].IsButtonDown(button) && LastGamePadStates[i].IsButtonUp(button);
            }

            // Pads are tried One to Four and the first new press wins. If none pressed,
            // playerIndex ends as Four.
            return IsNewButtonPress(button, PlayerIndex.One, out playerIndex) ||
                   IsNewButtonPress(button, PlayerIndex.Two, out playerIndex) ||
                   IsNewButtonPress(button, PlayerIndex.Three, out playerIndex) ||
                   IsNewButtonPress(button, PlayerIndex.Four, out playerIndex);
        }

        /// <summary>A or Start.</summary>
        public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // A is checked first. When neither is pressed, playerIndex is what the Start check
            // left.
            return IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
        }

        /// <summary>B or Back.</summary>
        public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
        }

        /// <summary>D-pad up, or the left stick newly pushed up.</summary>
        public bool IsMenuUp(PlayerIndex? controllingPlayer)
        {
            // The pad that pressed isn't needed here; this variable only receives the out value.
            PlayerIndex playerIndex;

            return IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex);
        }

        /// <summary>D-pad down, or the left stick newly pushed down.</summary>
        public bool IsMenuDown(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;

            return IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex);
        }

        #endregion

        #region Rumble

        /// <summary>Vibrates the pad at strength (0 to 1) on both motors for the time given.</summary>
        public static void Rumble(PlayerIndex player, TimeSpan time, float strength)
        {
            // A new rumble replaces the pad's remaining time rather than adding to it.
            rumbleTimes[(int)player] = time;
            GamePad.SetVibration(player, strength, strength);
        }

        /// <summary>Stops every pad's rumble.</summary>
        public static void StopRumble()
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                rumbleTimes[i] = TimeSpan.Zero;
                GamePad.SetVibration((PlayerIndex)i, 0, 0);
            }
        }

        /// <summary>Counts the rumbles down, stopping each whose time is over.</summary>
        public static void UpdateRumble(TimeSpan elapsed)
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                // Only pads still rumbling count down, so idle pads aren't sent SetVibration every
                // frame.
                if (rumbleTimes[i] > TimeSpan.Zero)
                {
                    rumbleTimes[i] -= elapsed;

                    if (rumbleTimes[i] <= TimeSpan.Zero)
                    {
                        // Clamped so the time left never goes negative.
                        rumbleTimes[i] = TimeSpan.Zero;
                        GamePad.SetVibration((PlayerIndex)i, 0, 0);
                    }
                }
            }
        }

        #endregion
    }
}
