/*
 * ScreenTestGame is a real game with a window, shared as a class fixture. Its XNScreenManager is
 * driven directly: Step calls Update with a chosen elapsed time, and Draw is called by hand, with
 * no game loop running. The ScreenTests constructor empties the manager before each test.
 * CountingScreen counts calls to HandleInput, Draw and UnloadContent, and the tests use those
 * counts to check transitions, removal, input routing to popups and hiding. XNInput is checked on
 * its own, with pad states written straight into its arrays.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XN;
using Xunit;

namespace Dungeon.Tests
{
    /// <summary>A window-backed game with an XNScreenManager; its content gives a font made in code.</summary>
    public class ScreenTestGame : Game
    {
        public XNScreenManager Manager;

        public ScreenTestGame()
        {
            new GraphicsDeviceManager(this);
            // Every Load through this content manager returns the font made in code, so screens
            // that load a font need no content files.
            Content = new FontContent(Services);
            Manager = new XNScreenManager(new Rectangle(128, 72, 1024, 576), this);
            Components.Add(Manager);
            // One frame is run here so the graphics device exists before any test or MakeFont
            // needs it.
            RunOneFrame();
        }

        /// <summary>A font of one 8x8 solid glyph 'W' (also the default character), line spacing 8.</summary>
        public static SpriteFont MakeFont(GraphicsDevice device)
        {
            Texture2D texture = new Texture2D(device, 8, 8);
            // 64 texels fill the 8 by 8 texture, all white.
            Color[] white = new Color[64];
            Array.Fill(white, Color.White);
            texture.SetData(white);
            // The arguments give glyph bounds and cropping of the whole texture, the single
            // character 'W', line spacing 8, spacing 0, and kerning (0, 8, 0): no left bearing,
            // width 8, no right bearing. With 'W' as the default character, any other character
            // draws as the same block.
            return new SpriteFont(texture, new List<Rectangle> { new Rectangle(0, 0, 8, 8) },
                new List<Rectangle> { new Rectangle(0, 0, 8, 8) }, new List<char> { 'W' }, 8, 0,
                new List<Vector3> { new Vector3(0, 8, 0) }, 'W');
        }

        class FontContent : ContentManager
        {
            public FontContent(IServiceProvider services) : base(services) { }

            /// <summary>
            /// The asset name is ignored. The cast goes through object, so it throws if T is
            /// anything other than SpriteFont.
            /// </summary>
            public override T Load<T>(string assetName)
            {
                // The GraphicsDeviceManager created in the constructor supplies this service.
                var graphics = (IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService));
                return (T)(object)MakeFont(graphics.GraphicsDevice);
            }
        }
    }

    [Collection("Game")]
    public class ScreenTests : IClassFixture<ScreenTestGame>
    {
        readonly XNScreenManager manager;

        /// <summary>
        /// xUnit builds a new instance for each test but shares the fixture, so this clears screens
        /// left over from earlier tests.
        /// </summary>
        public ScreenTests(ScreenTestGame game)
        {
            manager = game.Manager;
            foreach (XNScreen screen in manager.GetScreens())
                manager.RemoveScreen(screen);
        }

        class CountingScreen : XNScreen
        {
            public int Inputs, Draws, Unloads;

            public CountingScreen(double onSeconds, double offSeconds, bool popup)
            {
                TransitionOnTime = TimeSpan.FromSeconds(onSeconds);
                TransitionOffTime = TimeSpan.FromSeconds(offSeconds);
                IsPopup = popup;
            }

            public override void HandleInput(XNInput input) { Inputs++; }
            public override void Draw(GameTime gameTime) { Draws++; }
            public override void UnloadContent() { Unloads++; }
        }

        void Step(double seconds)
        {
            // Total time is always zero; only the elapsed time moves the transitions along.
            manager.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)));
        }

        [Fact]
        public void ScreenTransitionsOnThenOffAndIsRemoved()
        {
            var screen = new CountingScreen(0.5, 0.5, false);
            // AddScreen initialises the screen and loads its content at once, before any Update.
            manager.AddScreen(screen, null);
            Assert.True(screen.Initialised && screen.ContentLoaded);

            Step(0.25);
            Assert.Equal(XNScreenState.TransitionOn, screen.ScreenState);
            // A quarter of a second into a half-second transition is halfway; half of 255 is
            // 127.5, and the test expects 127.
            Assert.Equal(127, screen.TransitionAlpha);
            Step(0.25);
            Assert.Equal(XNScreenState.Active, screen.ScreenState);
            Assert.Equal(255, screen.TransitionAlpha);

            screen.ExitScreen();
            Step(0.25);
            Assert.Equal(XNScreenState.TransitionOff, screen.ScreenState);
            // During the off transition the screen stays in the list. It goes, and is unloaded
            // once, only after the full off time has passed.
            Assert.Single(manager.GetScreens());
            Step(0.25);
            Assert.Empty(manager.GetScreens());
            Assert.Equal(1, screen.Unloads);

            // Without an off time it goes at once
            var quick = new CountingScreen(0, 0, false);
            manager.AddScreen(quick, null);
            quick.ExitScreen();
            Assert.Empty(manager.GetScreens());
        }

        [Fact]
        public void PopupTakesInputButLeavesTheScreenUnderItDrawn()
        {
            var under = new CountingScreen(0, 0, false);
            var popup = new CountingScreen(0, 0, true);
            manager.AddScreen(under, null);
            Step(0.1);
            manager.AddScreen(popup, null);
            Step(0.1);
            manager.Draw(new GameTime());

            // During the second step only the popup receives input. The screen under it keeps its
            // Active state, but IsActive is false, and it is still drawn.
            Assert.Equal(1, under.Inputs);      // before the popup came
            Assert.Equal(1, popup.Inputs);
            Assert.Equal(XNScreenState.Active, under.ScreenState);
            Assert.False(under.IsActive);
            Assert.Equal(1, under.Draws);
            Assert.Equal(1, popup.Draws);

            // A screen that is not a popup hides it
            var cover = new CountingScreen(0, 0, false);
            manager.AddScreen(cover, null);
            Step(0.1);
            manager.Draw(new GameTime());
            // Once the covering screen is added, the screen under it becomes Hidden, and the
            // following Draw skips it, so its count stays at 1.
            Assert.Equal(XNScreenState.Hidden, under.ScreenState);
            Assert.Equal(1, under.Draws);
        }

        [Fact]
        public void NewButtonPressFromTheControllingPlayerOrAnyPad()
        {
            var input = new XNInput();
            // Index 1 is player two, pressing A. The last states keep their defaults, so the press
            // counts as new.
            input.CurrentGamePadStates[1] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A);
            PlayerIndex index;

            Assert.False(input.IsNewButtonPress(Buttons.A, PlayerIndex.One, out index));
            Assert.True(input.IsNewButtonPress(Buttons.A, PlayerIndex.Two, out index));
            Assert.Equal(PlayerIndex.Two, index);
            // With a null controlling player, a press on any pad counts, and the index reports
            // which pad it came from.
            Assert.True(input.IsNewButtonPress(Buttons.A, null, out index));
            Assert.Equal(PlayerIndex.Two, index);
            Assert.True(input.IsMenuSelect(null, out index));
            Assert.False(input.IsNewButtonPress(Buttons.B, null, out index));

            // Held since last frame: not new
            input.LastGamePadStates[1] = input.CurrentGamePadStates[1];
            Assert.False(input.IsNewButtonPress(Buttons.A, null, out index));
        }
    }
}
