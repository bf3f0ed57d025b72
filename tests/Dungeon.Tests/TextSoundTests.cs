/*
 * Checks text alignment, sound replay and music fading against a shared ScreenTestGame fixture.
 * The text test renders into an off-screen target and reads the pixels back to find where glyphs
 * landed. The sound test plays a silent effect and polls its state. The music test plays a song
 * twice, then steps a fade-out through explicit Update calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using XN;
using Xunit;

namespace Dungeon.Tests
{
    /// <summary>
    /// xUnit runs classes in the same collection one after another, which keeps these tests from
    /// overlapping on the static MediaPlayer and on the game's device.
    /// </summary>
    [Collection("Game")]
    public class TextSoundTests : IClassFixture<ScreenTestGame>
    {
        readonly ScreenTestGame game;

        public TextSoundTests(ScreenTestGame game)
        {
            this.game = game;
        }

        /// <summary>Draws the text into a target and returns the left column and top row it lit.</summary>
        Point DrawnTopLeft(XNTextE text)
        {
            GraphicsDevice device = game.GraphicsDevice;
            using var target = new RenderTarget2D(device, 256, 64);
            device.SetRenderTarget(target);
            device.Clear(Color.Black);
            game.Manager.SpriteBatch.Begin();
            text.Draw(game.Manager.SpriteBatch);
            game.Manager.SpriteBatch.End();
            // Unbinds the target so later drawing goes back to the back buffer.
            device.SetRenderTarget(null);

            Color[] pixels = new Color[256 * 64];
            target.GetData(pixels);
            // The first bright pixel in row-major order gives the top row, e.g. index 7268 / 256 =
            // row 28. If nothing is lit, -1 / 256 truncates to 0 and left stays 256.
            int top = Array.FindIndex(pixels, p => p.R > 128) / 256;
            int left = 256;
            // The whole image is scanned because the first lit pixel need not be the leftmost one.
            for (int i = 0; i < pixels.Length; i++)
                if (pixels[i].R > 128) left = Math.Min(left, i % 256);
            return new Point(left, top);
        }

        [Fact]
        public void TextIsAlignedOnItsPosition()
        {
            // "WW" is 16 wide and 8 high in the test font: vertically centred on y = 32
            SpriteFont font = game.Manager.Fonts["menufont"];
            Vector2 at = new Vector2(100, 32);

            // Left keeps x at 100, Centered subtracts half the 16-pixel width (92), and Right
            // subtracts all of it (84). The top is 32 - 4 = 28 in every case.
            Assert.Equal(new Point(100, 28), DrawnTopLeft(new XNTextE(font, "WW", at, 0, Vector2.One, Color.White, XNTextAlignment.Left)));
            Assert.Equal(new Point(92, 28), DrawnTopLeft(new XNTextE(font, "WW", at, 0, Vector2.One, Color.White, XNTextAlignment.Centered)));
            Assert.Equal(new Point(84, 28), DrawnTopLeft(new XNTextE(font, "WW", at, 0, Vector2.One, Color.White, XNTextAlignment.Right)));
        }

        [Fact]
        public void PlayIfFinishedWaitsForTheSoundPlaying()
        {
            // 0.2 s of silence
            var effect = new SoundEffect(new byte[8820], 22050, AudioChannels.Mono);
            XNSound.Initialise();
            XNSound.AddInstance("beep", effect, 2);

            SoundEffectInstance first = XNSound.PlayIfFinished(null, "beep", 1, 0, Vector2.Zero, Vector2.Zero);
            Assert.Equal(SoundState.Playing, first.State);
            // Passing an instance that is still playing returns that same instance instead of
            // starting another.
            Assert.Same(first, XNSound.PlayIfFinished(first, "beep", 1, 0, Vector2.Zero, Vector2.Zero));

            var clock = Stopwatch.StartNew();
            // Polling is capped at 5 s, so a stalled audio device fails the assertion below
            // instead of hanging the run.
            while (first.State != SoundState.Stopped && clock.Elapsed.TotalSeconds < 5)
                Thread.Sleep(10);
            Assert.Equal(SoundState.Stopped, first.State);

            // Once the first instance has stopped, a new one plays. A source 2000 units to the
            // right of a listener at the origin is expected to pan fully right.
            SoundEffectInstance next = XNSound.PlayIfFinished(first, "beep", 1, 0, new Vector2(2000, 0), Vector2.Zero);
            Assert.Equal(SoundState.Playing, next.State);
            Assert.Equal(1f, next.Pan);
        }

        [Fact]
        public void MusicDoesNotRestartThePlayingSongAndFadesOut()
        {
            // the silent song the game's placeholder content ships
            string ogg = Path.Combine(AppContext.BaseDirectory, "Content", "Music", "menu.ogg");

            var music = new XNMusic(game);
            Song song = Song.FromUri("quiet", new Uri(ogg));
            music.Add("quiet", song);
            // Repeating keeps the short song from ending by itself before the state checks.
            MediaPlayer.IsRepeating = true;
            try
            {
                // (MonoGame itself never restarts a playing song; this checks it stays on)
                music.Play("quiet");
                music.Play("quiet");
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                Assert.Same(song, MediaPlayer.Queue.ActiveSong);
                Assert.Equal("quiet", music.SongName);

                music.Stop(true);
                // The asserts expect each 0.5 s Update to cut the volume by half of full: after
                // the first it is 0.5 and still playing, after the second it is 0 and stopped.
                music.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5)));
                Assert.Equal(0.5f, MediaPlayer.Volume, 3);
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                music.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5)));
                Assert.Equal(0f, MediaPlayer.Volume);
                Assert.Equal(MediaState.Stopped, MediaPlayer.State);
            }
            finally
            {
                // Stopping in finally leaves no song playing if an assertion fails.
                MediaPlayer.Stop();
            }
        }
    }
}
