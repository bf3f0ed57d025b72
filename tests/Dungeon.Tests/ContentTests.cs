/*
 * Checks that game content loads through PakContentManager, using a shared Game fixture that only
 * exists to supply a GraphicsDevice. One test extracts two assets from the game's pak, repacks
 * them with PakFile, and checks what loads back, including asset names and the error for a missing
 * asset. The other walks the content manifest and loads every asset it lists, checking texture
 * sizes, a font measurement and song lengths. It then checks that the pak holds exactly the assets
 * that are not songs.
 */
using System;
using System.IO;
using System.Linq;
using EasyPak;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Dungeon.Tests
{
    /// <summary>
    /// Joins the "Game" collection defined beside GameHarness, so this never runs alongside another
    /// test that owns a Game and SDL.
    /// </summary>
    [Collection("Game")]
    public class ContentTests : IClassFixture<ContentTests.GameFixture>
    {
        /// <summary>The least game that gives content managers a GraphicsDevice.</summary>
        public sealed class GameFixture : IDisposable
        {
            /// <summary>
            /// One Game is shared by both tests through IClassFixture, so the display is opened
            /// only once.
            /// </summary>
            public readonly Game Game = new Game();

            public GameFixture()
            {
                new GraphicsDeviceManager(Game);
                // Creating the GraphicsDeviceManager registers it with the Game, and one frame
                // creates the GraphicsDevice that content managers look up through game.Services.
                Game.RunOneFrame();
            }

            public void Dispose()
            {
                Game.Dispose();
            }
        }

        readonly Game game;

        public ContentTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        [Fact]
        public void PakWrittenWithPakFileLoadsThroughPakContentManager()
        {
            // Take a texture and a sound out of the game's pak, and pack them again from a work folder as the content build does
            PakContentManager gameContent = new PakContentManager(game.Services, "Content/content.pak");
            // A fresh folder per run, so files from earlier runs cannot end up in the new pak.
            string work = Path.Combine(Path.GetTempPath(), "pak" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(work, "Menu"));
            using (Stream logo = File.Create(Path.Combine(work, "Menu", "Logo.xnb")))
            {
                gameContent.GetFileStream("Player/frontwalk.xnb").CopyTo(logo);
            }
            using (Stream blip = File.Create(Path.Combine(work, "blip.xnb")))
            {
                gameContent.GetFileStream("sounds\\type.xnb").CopyTo(blip);
            }
            string pakName = "t" + Guid.NewGuid().ToString("N") + ".pak";
            string current = Directory.GetCurrentDirectory();
            try
            {
                // PakFile.AddFile takes paths relative to the current directory, and those paths
                // become the entry names, such as "Menu/Logo.xnb". The finally block restores the
                // directory even if saving throws, because later tests resolve relative paths.
                Directory.SetCurrentDirectory(work);
                PakFile pak = new PakFile(Path.Combine(AppContext.BaseDirectory, pakName));
                pak.AddFile("Menu/Logo.xnb");
                pak.AddFile("blip.xnb");
                // A source open elsewhere (here read by another stream) is read all the same
                using (File.OpenRead("blip.xnb"))
                    pak.Save();
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }

            PakContentManager content = new PakContentManager(game.Services, pakName);
            Texture2D texture = content.Load<Texture2D>("Menu/Logo");
            Assert.Equal(new Point(156, 50), new Point(texture.Width, texture.Height));
            Assert.Equal(TimeSpan.FromMilliseconds(250), content.Load<SoundEffect>("blip").Duration);
            // Names come back lower-cased with backslashes and without ".xnb", so "Menu/Logo.xnb"
            // is listed as "menu\\logo". The directory filter still accepts a forward-slash
            // prefix.
            Assert.Equal(new[] { "blip", "menu\\logo" }, content.GetAssetNames().OrderBy(n => n));
            Assert.Equal(new[] { "menu\\logo" }, content.GetAssetNamesFromDirectory("menu/"));
            // A missing asset throws a plain Exception with this exact message, not
            // ContentLoadException.
            Exception missing = Assert.Throws<Exception>(() => content.Load<Texture2D>("Menu/Missing"));
            Assert.Equal("Failed to find asset 'Menu/Missing' in pak file.", missing.Message);
            content.Unload();
            File.Delete(Path.Combine(AppContext.BaseDirectory, pakName));
            Directory.Delete(work, true);
        }

        [Fact]
        public void GameContentHoldsEveryAssetOfTheManifest()
        {
            // The game's managers: Game.Content over the pak, and a plain ContentManager over Content for the songs
            PakContentManager content = new PakContentManager(game.Services, "Content/content.pak");
            ContentManager music = new ContentManager(game.Services, "Content");
            // Reaches from the test output folder back to the game project's own manifest.
            string manifest = Path.Combine(AppContext.BaseDirectory, "../../../../../Dungeon/Content/assets.txt");
            int packed = 0;
            // Each non-comment line is split on spaces into type, asset name and, for textures, a
            // "WxH" size such as "156x50".
            foreach (string[] asset in File.ReadAllLines(manifest).Where(l => !l.StartsWith("#")).Select(l => l.Split(' ')))
            {
                switch (asset[0])
                {
                    case "Texture2D":
                        Texture2D texture = content.Load<Texture2D>(asset[1]);
                        Assert.Equal(asset[2], texture.Width + "x" + texture.Height);
                        break;
                    case "SoundEffect":
                        content.Load<SoundEffect>(asset[1]);
                        break;
                    case "SpriteFont":
                        Assert.Equal(new Vector2(20, 16), content.Load<SpriteFont>(asset[1]).MeasureString("A?"));
                        break;
                    case "Song":
                        Assert.Equal(TimeSpan.FromSeconds(1), music.Load<Song>(asset[1]).Duration);
                        // Songs load from loose files under Content, not from the pak, so the
                        // decrement cancels the count for this line. Every other line adds one to
                        // the expected pak size.
                        packed--;
                        break;
                }
                packed++;
            }
            // Checks that the pak holds exactly the non-song assets of the manifest, with none
            // missing and none extra.
            Assert.Equal(packed, content.GetAssetNames().Length);
            content.Unload();
            music.Unload();
        }
    }
}
