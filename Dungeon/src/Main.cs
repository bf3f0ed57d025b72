/*
 * Sets up the game: the graphics device manager, a content manager backed by a pak file, the
 * screen manager, gamer services and an online data sync component. It then loads music and sound
 * effects and starts with the company screen. Update offers a buy screen once after seven minutes
 * in trial mode, and Draw clears to black before the components draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using XN;
using EasyStorage;
using EasyPak;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace Dungeon
{
    public class Main : Game
    {
        GraphicsDeviceManager graphics;
        XNScreenManager screenManager;

        /// <summary>
        /// The back buffer size comes from the shared global screen dimensions, which
        /// Credits2Screen also uses for its full-screen image.
        /// </summary>
        int BackBufferWidth = GlobalVariables.ScreenWidth;
        int BackBufferHeight = GlobalVariables.ScreenHeight;

        int TargetFrameRate = 60;

        bool shownBuyScreen;

        public Main()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = BackBufferWidth;
            graphics.PreferredBackBufferHeight = BackBufferHeight;
            // Content reads assets from a single pak archive, with its root directory set after
            // construction.
            Content = new PakContentManager(Services, "Content/content.pak");
            Content.RootDirectory = "Content";
            // TargetElapsedTime works out to 1/60 second, but with IsFixedTimeStep false, Update
            // and Draw run once per frame with variable elapsed time.
            TargetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / TargetFrameRate);
            IsFixedTimeStep = false;

            screenManager = new XNScreenManager(new Rectangle(128, 72, 1024, 576), this);
            Components.Add(screenManager);
            Components.Add(new GamerServicesComponent(this));

            // The sync manager is published through DataManager so other code can reach it, and is
            // also registered as a component.
            DataManager.LiveManager = new OnlineDataSyncManager(0, this);
            Components.Add(DataManager.LiveManager);

            // Songs loop until another one is played.
            MediaPlayer.IsRepeating = true;
            shownBuyScreen = false;
        }

        protected override void Initialize()
        {
            // base.Initialize initialises the components and calls LoadContent, so music and
            // sounds are loaded before the XN static initialisers run and before the first screen
            // is added.
            base.Initialize();

            XNSpriteBase.Initialise();
            XNSprite.Initialise(Content);
            XNAnimatedSprite.Initialise(Content);
            XNTextE.Initialise(Content);

            screenManager.AddScreen(new CompanyScreen(), null);
        }

        protected override void LoadContent()
        {
            // Songs load through a separate plain ContentManager rooted at Content, not through
            // the pak-backed Content used for the sound effects.
            ContentManager content = new ContentManager(Services, "Content");

            // XNMusic is itself added as a component, and each song is registered under a string
            // key.
            XNMusic music = new XNMusic(this);
            music.Add("gameover", content.Load<Song>("Music/gameover"));
            music.Add("pressstart", content.Load<Song>("Music/pressstart"));
            music.Add("menu", content.Load<Song>("Music/menu"));
            music.Add("menumayhem", content.Load<Song>("Music/menumayhem"));
            music.Add("mayhem", content.Load<Song>("Music/mayhem"));
            music.Add("chest", content.Load<Song>("Music/chest"));
            music.Add("trapdoor", content.Load<Song>("Music/trapdoor"));
            music.Add("environment0", content.Load<Song>("Music/environment0"));
            music.Add("environment1", content.Load<Song>("Music/environment1"));
            music.Add("environment2", content.Load<Song>("Music/environment2"));
            music.Add("environment3", content.Load<Song>("Music/environment3"));
            music.Add("environment4", content.Load<Song>("Music/environment4"));
            music.Add("boss1", content.Load<Song>("Music/boss1"));
            music.Add("boss2", content.Load<Song>("Music/boss2"));
            music.Add("boss3", content.Load<Song>("Music/boss3"));
            music.Add("ending", content.Load<Song>("Music/ending"));

            Components.Add(music);

            XNSound.Initialise();
            // Each sound is registered with the same final argument of 5; the zombie2groan and
            // zombie2attack keys take arrays of variants loaded by numbered name, 0 to 2 and 0 to
            // 1.
            XNSound.AddInstance("coin", Content.Load<SoundEffect>("Player/Sounds/coin"), 5);
            XNSound.AddInstance("blob2hit", Content.Load<SoundEffect>("Enemies/Sounds/blob2hit"), 5);
            XNSound.AddInstance("zombie3hit", Content.Load<SoundEffect>("Enemies/Sounds/zombie3hit"), 5);
            XNSound.AddInstance("humanhit", Content.Load<SoundEffect>("Enemies/Sounds/humanhit"), 5);
            XNSound.AddInstance("cubehit", Content.Load<SoundEffect>("Enemies/Sounds/cubehit"), 5);
            XNSound.AddInstance("woodhit", Content.Load<SoundEffect>("Area/Containers/Sounds/woodhit"), 5);
            XNSound.AddInstance("swordclash", Content.Load<SoundEffect>("Enemies/Sounds/swordclash"), 5);
            XNSound.AddInstance("slothhit", Content.Load<SoundEffect>("Enemies/Sounds/slothhit"), 5);
            XNSound.AddInstance("toadstool", Content.Load<SoundEffect>("Enemies/Sounds/toadstool"), 5);
            XNSound.AddInstance("zombie2hit", Content.Load<SoundEffect>("Enemies/Sounds/zombie2hit"), 5);
            SoundEffect[] zombie2sounds = new SoundEffect[3];
            for (int i = 0; i < 3; i++)
                zombie2sounds[i] = Content.Load<SoundEffect>("Enemies/Sounds/zombie2groan" + i.ToString());
            XNSound.AddInstance("zombie2groan", zombie2sounds, 5);
            zombie2sounds = new SoundEffect[2];
            for (int i = 0; i < 2; i++)
                zombie2sounds[i] = Content.Load<SoundEffect>("Enemies/Sounds/zombie2attack" + i.ToString());
            XNSound.AddInstance("zombie2attack", zombie2sounds, 5);
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The check runs until total game time passes seven minutes; the flag is set even
            // outside trial mode, so the buy screen is considered only once per run.
            if (!shownBuyScreen)
            {
                if (gameTime.TotalGameTime.TotalMinutes > 7)
                {
                    if (Guide.IsTrialMode)
                        screenManager.AddScreen(new BuyScreen1(), null);

                    shownBuyScreen = true;
                }
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            // Clearing comes before base.Draw, which draws the components, the screen manager
            // among them.
            graphics.GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
        }
    }
}
