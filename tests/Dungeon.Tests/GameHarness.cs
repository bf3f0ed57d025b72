using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using XN;
using Xunit;

// The game's state is static (DataManager, Player.PlayerOne, the trial answer): no two tests at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dungeon.Tests
{
    /// <summary>Tests that run a MonoGame Game share one display and one SDL: never in parallel.</summary>
    [CollectionDefinition("Game", DisableParallelization = true)]
    public class GameCollection
    {
    }

    /// <summary>
    /// Runs the real game in this process: Program's Main class, stepped frame by frame on a clock the
    /// test controls, read by a virtual SDL game controller on pad one, as a player's pad would be.
    /// </summary>
    public sealed class GameHarness : Main
    {
        /// <summary>
        /// The Linux name of the SDL2 library, so the harness runs only where it resolves.
        /// </summary>
        const string Sdl = "libSDL2-2.0.so.0";
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        // SDL_GameControllerButton order, which SDL's virtual controllers map their buttons to.
        static readonly Buttons[] SdlButtons = { Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton,
            Buttons.Start, Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };

        /// <summary>
        /// Step(int) and StepUntil advance game time by exactly 1/30 s a frame, however long the
        /// frame really takes.
        /// </summary>
        public static readonly TimeSpan Frame = TimeSpan.FromSeconds(1.0 / 30);

        readonly MethodInfo pumpEvents;
        readonly MethodInfo runUiThreadWork;
        readonly object platform;
        IntPtr pad;
        TimeSpan total;
        readonly string saveFolder = Path.Combine(Path.GetTempPath(), "dungeon-saves-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Kept so that Dispose can restore the variable.
        /// </summary>
        readonly string oldSaveFolder = Environment.GetEnvironmentVariable("DUNGEON_SAVE_DIR");

        public GameHarness()
        {
            // As when the program starts: no save device chosen, nobody playing, no LIVE sharing; saves go to a folder of this game's own
            Environment.SetEnvironmentVariable("DUNGEON_SAVE_DIR", saveFolder);
            DataManager.SaveDevice = null;
            DataManager.ActiveGamer = null;
            DataManager.AllowLiveSharing = false;

            // MonoGame's private members are reached by name; if they are renamed the harness
            // fails when it is built.
            platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            pumpEvents = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
            // what the platform's own loop does each frame: graphics work queued by loading threads runs here
            runUiThreadWork = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            RunOneFrame();
            // Attached after the first frame has started SDL. Type 1 is a game controller, with 6
            // axes, one button per entry of SdlButtons and no hats.
            pad = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, SdlButtons.Length, 0));
            // Axes 4 and 5 are the triggers; at their least value they read as released.
            SDL_JoystickSetVirtualAxis(pad, 4, short.MinValue);
            SDL_JoystickSetVirtualAxis(pad, 5, short.MinValue);
            // Three frames let the game see the new pad.
            Step(3);
        }

        public XNScreenManager ScreenManager
        {
            get { return Components.OfType<XNScreenManager>().Single(); }
        }

        public XNScreen[] Screens
        {
            get { return ScreenManager.GetScreens(); }
        }

        public T Screen<T>() where T : XNScreen
        {
            return Screens.OfType<T>().LastOrDefault();
        }

        /// <summary>True once the game has called Exit.</summary>
        public bool Exited
        {
            get { return (bool)typeof(Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this); }
        }

        public TimeSpan Time
        {
            get { return total; }
        }

        /// <summary>Runs one frame of the game (Update and Draw) of the given length.</summary>
        public void Step(TimeSpan elapsed)
        {
            // SDL events are pumped so that the virtual pad's state reaches the game's input.
            pumpEvents.Invoke(platform, null);
            runUiThreadWork.Invoke(null, null);
            // a loading thread gets one piece of graphics work done a frame: give it a few milliseconds more
            for (Stopwatch wait = Stopwatch.StartNew(); wait.ElapsedMilliseconds < 5 && Screen<LoadingScreen>() != null; )
                runUiThreadWork.Invoke(null, null);
            total += elapsed;
            GameTime gameTime = new GameTime(total, elapsed);
            Update(gameTime);
            // Draws only when BeginDraw allows it, as the game's own frame does.
            if (BeginDraw())
            {
                Draw(gameTime);
                EndDraw();
            }
        }

        public void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
                Step(Frame);
        }

        /// <summary>Steps until the condition holds; fails after the given game time.</summary>
        public void StepUntil(Func<bool> condition, double seconds = 30)
        {
            // The limit is in game time; the 30 s default is 900 frames.
            TimeSpan end = total + TimeSpan.FromSeconds(seconds);
            while (!condition())
            {
                // The condition is tested before this check, so a condition that holds on the last
                // frame still passes.
                Assert.True(total < end, "timed out after " + seconds + " s of game time; screens: " +
                    string.Join(", ", Screens.Select(s => s.GetType().Name)));
                Step(Frame);
            }
        }

        public void StepUntilScreen<T>(double seconds = 30) where T : XNScreen
        {
            // The screen must be on top of its kind and Active, not still transitioning.
            StepUntil(() => Screen<T>() != null && Screen<T>().ScreenState == XNScreenState.Active, seconds);
        }

        public void Hold(Buttons button, bool down)
        {
            // A button missing from SdlButtons gives index -1.
            SDL_JoystickSetVirtualButton(pad, Array.IndexOf(SdlButtons, button), (byte)(down ? 1 : 0));
        }

        /// <summary>Presses and releases a button, a few frames each, as a player does.</summary>
        public void Press(Buttons button)
        {
            Hold(button, true);
            Step(3);
            Hold(button, false);
            Step(3);
        }

        /// <summary>Sets the left stick (XNA axes: +Y is up); zero centres it.</summary>
        public void LeftStick(Vector2 value)
        {
            SDL_JoystickSetVirtualAxis(pad, 0, (short)(value.X * short.MaxValue));
            // SDL's Y axis points down. Full up (0, 1) sets axis 1 to -32767, so short.MinValue is
            // never reached.
            SDL_JoystickSetVirtualAxis(pad, 1, (short)(-value.Y * short.MaxValue));
        }

        protected override void Dispose(bool disposing)
        {
            Hold(Buttons.A, false);
            base.Dispose(disposing);
            // Restored only after the game has been disposed, and then its saves are deleted.
            Environment.SetEnvironmentVariable("DUNGEON_SAVE_DIR", oldSaveFolder);
            if (Directory.Exists(saveFolder))
                Directory.Delete(saveFolder, true);
        }
    }
}
