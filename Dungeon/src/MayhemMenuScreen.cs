/*
 * Runs the Mayhem title menu. After a half-second pause the spikes rise, the logo drops and a
 * chest slides in, each as a smoothstep tween played one after another with sounds and shakes;
 * then music starts and menu input opens. Blobs from a pool of 30 drift down a scrolling sky the
 * whole time. In the full game, PLAY bursts every visible blob into pooled gibs, flashes white,
 * swaps in a spiked chest and zooms the camera toward it for two seconds before loading gameplay;
 * in trial mode it shows a locked splash instead. Update advances all of this state and Draw
 * renders it through the camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XN;

namespace Dungeon
{
    class MayhemMenuScreen : MenuScreen
    {
        XNScrollingLayer sky;
        XNSprite logo;
        XNSprite spikes;
        XNSprite chest;
        XNSprite chestSpikes;
        XNTextE back;
        XNTextE copyright;

        /// <summary>
        /// Each blob's texture and animation are set once in LoadContent; after that only positions
        /// change.
        /// </summary>
        XNPool<XNAnimatedSprite> blobs;
        /// <summary>
        /// Countdown to the next blob spawn. It starts at zero, so the first blob appears on the
        /// first frame.
        /// </summary>
        TimeSpan addBlobTime;

        List<Texture2D> gibTextures;
        XNPool<Gib> gibs;
        /// <summary>
        /// Set once the PLAY burst has turned the blobs into gibs, so the burst happens only once.
        /// </summary>
        bool gibsAdded;

        /// <summary>
        /// While shake is set, Draw offsets the whole scene by up to shakeAmount pixels each way
        /// until shakeTime runs out.
        /// </summary>
        bool shake;
        TimeSpan shakeTime;
        float shakeAmount;
        /// <summary>
        /// flashAmount climbs from 0 to 1, fading flashColour from white to transparent over a
        /// full-screen quad.
        /// </summary>
        bool flash;
        Color flashColour;
        float flashAmount;

        /// <summary>
        /// Set by PLAY. It blocks input, hides the menu and drives the zoom and the two-second
        /// countdown in fadeTime.
        /// </summary>
        bool play;
        TimeSpan fadeTime;
        PlayerIndex playerIndex;
        XNCamera2D camera;
        /// <summary>
        /// Extra zoom on top of 1 after PLAY.
        /// </summary>
        float zoom;

        Texture2D mayhemSplashTexture;
        Texture2D blank;

        /// <summary>
        /// True during the intro; menu input and menu drawing wait until it clears.
        /// </summary>
        bool appear;
        TimeSpan appearTime;

        /// <summary>
        /// Tween progress from 0 to 1 for each intro element; only one advances at a time, in the
        /// order spikes, logo, chest.
        /// </summary>
        float spikesTween;
        float chestTween;
        float logoTween;
        Vector2 spikesStart;
        Vector2 spikesEnd;

        Vector2 logoStart;
        Vector2 logoEnd;

        Vector2 chestStart;
        Vector2 chestEnd;

        SoundEffect slamSound;
        SoundEffect shingSound;
        SoundEffect playSound;
        SoundEffect hitSound;
        SplashScreen splashScreen;

        /// <summary>
        /// Screen-space gib used only by the PLAY burst. It flies straight, curves downward over
        /// time and stops only once it drops below Y 750.
        /// </summary>
        class Gib : XNSprite
        {
            Vector2 direction;
            float velocity;
            public bool Stopped;

            public void Initialise(Texture2D texture, Vector2 position, float minAngle, float maxAngle)
            {
                base.Initialise(texture);
                Position = position;
                Scale = new Vector2(XNMath.RandomBetween(5, 30));
                Colour = XNHelper.RandomColour(Color.Black, Color.White);
                direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(minAngle, maxAngle)); direction.Normalize();

                // Half the gibs get the fast range of 30 to 50 and half the slow range of 10 to
                // 30. These are pixels per frame, since Update steps by direction times velocity.
                if (XNMath.Random.Next(2) == 1)
                    velocity = XNMath.RandomBetween(30, 50);
                else
                    velocity = XNMath.RandomBetween(10, 30);

                Stopped = false;
            }

            public void Update(TimeSpan elapsed)
            {
                if (!Stopped)
                {
                    Position += (direction * velocity);
                    // Direction is not renormalised, so its Y part grows by 2 per second and the
                    // path bends down like gravity. A gib thrown straight up has Y of -1, which
                    // reaches 0 after half a second; then it falls.
                    direction = new Vector2(direction.X, direction.Y + 2 * (float)elapsed.TotalSeconds);
                    Rotation += velocity * 0.01f;
                    // Speed drops by 5 per second but never below 5, so a gib never stalls in
                    // mid-air and always reaches the stop line.
                    velocity = MathHelper.Max((velocity - 0.005f * elapsed.Milliseconds), 5);

                    if (Position.Y > 750)
                    {
                        Stopped = true;
                    }
                }
            
            }
        }

        /// <summary>
        /// Passes an empty title to MenuScreen and zeroes the transitions so the screen shows at
        /// once.
        /// </summary>
        public MayhemMenuScreen()
            : base("")
        {
            TransitionOnTime = TimeSpan.Zero;
            TransitionOffTime = TimeSpan.Zero;
        }

        /// <summary>
        /// Builds the three entries with PLAY larger than the others, places the prompts against
        /// the safe area, centres the camera and arms the intro. It also stops any music, which
        /// starts again only when the intro ends.
        /// </summary>
        public override void Initialise()
        {
            back = new XNTextE("[B] Back", new Vector2(0), new Vector2(0.7f), Color.White, XNTextAlignment.Left);
            copyright = new XNTextE("(C)2012 valvonia. All rights reserved.", new Vector2(0), new Vector2(0.5f), Color.Gray, XNTextAlignment.Centered);
            // Entries start 30 pixels below the safe area's centre, under the logo's final spot.
            MenuEntriesStartPosition = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y + 30);

            MenuEntry playMenuEntry = new MenuEntry("PLAY", this);
            MenuEntry highScoresMenuEntry = new MenuEntry("Champions", this);
            MenuEntry helpMenuEntry = new MenuEntry("Help", this);
            playMenuEntry.Scale = new Vector2(1);
            highScoresMenuEntry.Scale = helpMenuEntry.Scale = new Vector2(0.7f);
            playMenuEntry.Selected += PlayMenuEntrySelected;
            highScoresMenuEntry.Selected += HighScoresMenuEntrySelected;
            helpMenuEntry.Selected += HelpMenuEntrySelected;
            MenuEntries.Add(playMenuEntry);
            MenuEntries.Add(highScoresMenuEntry);
            MenuEntries.Add(helpMenuEntry);

            back.Position = new Vector2(ScreenManager.SafeArea.Right - 205, ScreenManager.SafeArea.Bottom - 65);
            copyright.Position = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Bottom - 5);

            camera = new XNCamera2D();
            camera.Position = GlobalVariables.ScreenCentre;
            appear = true;

            spikesTween = 0;
            logoTween = 0;
            chestTween = 0;

            XNMusic.Instance.Stop(true);

            base.Initialise();
        }

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;

            sky = new XNScrollingLayer(ScreenManager.GraphicsDevice.Viewport);
            sky.AddSprite(new XNSprite(content.Load<Texture2D>("Menu/sky"), Vector2.Zero, 0f, Vector2.One, Color.SkyBlue));
            sky.AddSprite(new XNSprite(content.Load<Texture2D>("Menu/sky"), Vector2.Zero, 0f, Vector2.One, Color.SkyBlue));
            sky.Initialise(XNScrollingLayer.ScrollDirection.Down, true);

            // The spikes start 500 pixels below their centred end point and the logo starts above
            // the screen at Y -150, so both tween into view.
            spikesStart = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y + 500);
            spikesEnd = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y);
            spikes = new XNSprite(content.Load<Texture2D>("Menu/bg2"), spikesStart);

            logoStart = new Vector2(ScreenManager.SafeArea.Center.X, -150);
            logoEnd = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Top + 135);
            logo = new XNSprite(content.Load<Texture2D>("Logos/titlemayhem"));
            logo.Position = logoStart;

            chest = new XNSprite(content.Load<Texture2D>("Menu/chest"));
            chestSpikes = new XNSprite(content.Load<Texture2D>("Menu/chestspikes"));
            // The chest slides from X -700 to X 200 along Y 550. The spiked chest is placed at
            // that end point from the start, because it only replaces the chest after PLAY.
            chestStart = new Vector2(-700, 550);
            chestEnd = new Vector2(200, 550);
            chest.Position = chestStart;
            chestSpikes.Position = chestEnd;
            chest.Scale = new Vector2(8);
            chestSpikes.Scale = new Vector2(8);

            blobs = new XNPool<XNAnimatedSprite>(30);

            // Each pooled blob gets one of two textures at random, each with its own frame size.
            foreach (var node in blobs.AllNodes)
            {
                if (XNMath.Random.Next(2) == 1)
                    node.Item.CurrentAnimation.Initialise(content.Load<Texture2D>("Enemies/Textures/blob"), new Vector2(51, 55), "blob", 0.1f, XNAnimationFrameDirection.RIGHT, true);
                else
                    node.Item.CurrentAnimation.Initialise(content.Load<Texture2D>("Enemies/Textures/blob2"), new Vector2(59, 63), "blob", 0.1f, XNAnimationFrameDirection.RIGHT, true);

                node.Item.Colour = Color.SkyBlue;
            }

            gibTextures = new List<Texture2D>();
            // Loads red gib textures 1 to 4.
            for (int i = 1; i < 5; i++)
            {
                gibTextures.Add(content.Load<Texture2D>("Gibs/Red/red" + i.ToString()));
            }

            // Up to 100 gibs can be live; three per blob across at most 30 blobs needs at most 90.
            gibs = new XNPool<Gib>(100);
            splashScreen = new SplashScreen();

            mayhemSplashTexture = content.Load<Texture2D>("Splash/mayhemlocked");
            blank = content.Load<Texture2D>("blank");

            slamSound = content.Load<SoundEffect>("Sounds/slam");
            shingSound = content.Load<SoundEffect>("Sounds/shing");
            playSound = content.Load<SoundEffect>("Enemies/Sounds/profgoldappear");
            hitSound = content.Load<SoundEffect>("Enemies/Sounds/profgoldhit");

            base.LoadContent();
        }

        /// <summary>
        /// Outside trial mode this only records the player and starts the burst: a 0.2 second, 10
        /// pixel shake, a white flash and a sound. Update sees play and does the rest.
        /// </summary>
        void PlayMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            if (Guide.IsTrialMode)
            {
                splashScreen.Initialise(mayhemSplashTexture, true);
                ScreenManager.AddScreen(splashScreen, e.PlayerIndex);
            }
            else
            {
                playerIndex = e.PlayerIndex;
                play = true;
                shake = true;
                shakeTime = TimeSpan.FromSeconds(0.2);
                shakeAmount = 10;
                flashColour = Color.White;
                flash = true;
                playSound.Play();
                XNMusic.Instance.Stop(true);
            }
        }

        void HighScoresMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new HighScoresMenuScreen(), e.PlayerIndex);
        }

        void HelpMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new MayhemHelpMenuScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// Cancelling goes back through a loading screen to the main menu.
        /// </summary>
        protected override void  OnCancel(PlayerIndex playerIndex)
        {
            LoadingScreen.Load(ScreenManager, playerIndex, new MainMenuScreen());
        }

        public override void HandleInput(XNInput input)
        {
            // Menu input is ignored during the intro and after PLAY, so no selection fires
            // mid-animation or twice.
            if (!play && !appear)
                base.HandleInput(input);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            TimeSpan elapsed = gameTime.ElapsedGameTime;
            float seconds = (float)elapsed.TotalSeconds;

            sky.Update(gameTime, 50, -1);

            // The title appears: the spikes rise, the logo drops, the chest slides in
            if (appear)
            {
                appearTime += elapsed;

                // Nothing moves for the first half second. After that each frame advances only the
                // first unfinished tween, so the three elements play in turn.
                if (appearTime.TotalSeconds >= 0.5)
                {
                    if (spikesTween < 1)
                    {
                        // At 3 per second each tween lasts about a third of a second. Advance
                        // returns true only on the frame it reaches 1, and later frames skip this
                        // branch, so the slam and shake happen once.
                        if (Advance(ref spikesTween, 3 * seconds))
                        {
                            slamSound.Play();
                            Shake(0.2f, 10);
                        }
                        spikes.Position = Vector2.SmoothStep(spikesStart, spikesEnd, spikesTween);
                    }
                    else if (logoTween < 1)
                    {
                        if (Advance(ref logoTween, 3 * seconds))
                        {
                            slamSound.Play();
                            Shake(0.2f, 10);
                        }
                        logo.Position = Vector2.SmoothStep(logoStart, logoEnd, logoTween);
                    }
                    else if (chestTween < 1)
                    {
                        if (Advance(ref chestTween, 3 * seconds))
                        {
                            shingSound.Play();
                        }
                        chest.Position = Vector2.SmoothStep(chestStart, chestEnd, chestTween);
                    }
                    else
                    {
                        // Once all three tweens are at 1, the intro ends, input opens and the menu
                        // music starts.
                        appear = false;
                        XNMusic.Instance.Play("menumayhem");
                    }
                }
            }

            // Blobs fall through the sky until PLAY bursts them
            if (!play)
            {
                addBlobTime -= elapsed;
                // A blob spawns every 0.3 seconds at a random X just above the top while the pool
                // has room. At 150 pixels per second it takes 5.6 seconds to fall from -60 to 780,
                // so about 19 are live at once, within the pool of 30.
                if (addBlobTime.TotalSeconds <= 0 && blobs.AvailableCount > 0)
                {
                    blobs.Get().Item.Position = new Vector2(XNMath.RandomBetween(0, GlobalVariables.ScreenWidth), -60);
                    addBlobTime = TimeSpan.FromSeconds(0.3);
                }
            }
            else if (!gibsAdded)
            {
                // On the first frame after PLAY, each visible blob spawns up to three gibs at its
                // position, thrown in any direction. The pool is then cleared so the blobs vanish.
                foreach (var node in blobs.ActiveNodes)
                {
                    for (int i = 0; i < 3 && gibs.AvailableCount > 0; i++)
                    {
                        gibs.Get().Item.Initialise(gibTextures[XNMath.Random.Next(gibTextures.Count)], node.Item.Position, 0, MathHelper.TwoPi);
                    }
                }
                blobs.Clear();
                hitSound.Play();
                gibsAdded = true;
            }

            // Blobs below Y 780 are off-screen. They are flagged during the loop and returned
            // together afterwards.
            foreach (var node in blobs.ActiveNodes)
            {
                node.Item.Position = new Vector2(node.Item.Position.X, node.Item.Position.Y + 150 * seconds);
                if (node.Item.Position.Y > 780)
                {
                    blobs.FlagForReturn(node);
                }
            }
            blobs.ReturnAllFlagged();

            // Gibs are returned the same way once they have stopped.
            foreach (var node in gibs.ActiveNodes)
            {
                node.Item.Update(elapsed);
                if (node.Item.Stopped)
                {
                    gibs.FlagForReturn(node);
                }
            }
            gibs.ReturnAllFlagged();

            if (shake)
            {
                shakeTime -= elapsed;
                if (shakeTime.TotalSeconds <= 0)
                {
                    shake = false;
                }
            }

            if (flash)
            {
                // At 4 per second the flash fades in a quarter second, then resets for the next
                // use.
                flashAmount += 4 * seconds;
                flashColour = Color.Lerp(Color.White, Color.Transparent, flashAmount);
                if (flashAmount >= 1)
                {
                    flash = false;
                    flashAmount = 0;
                }
            }

            // After PLAY the camera closes in on the spiked chest, then the Mayhem game is loaded
            if (play)
            {
                // Zoom grows 0.2 per second, reaching about 1.4 by the time gameplay loads. Each
                // frame the camera also closes a fraction (2 times seconds) of the gap to the
                // spiked chest.
                zoom += 0.2f * seconds;
                camera.Zoom = 1 + zoom;
                camera.Position = Vector2.Lerp(camera.Position, chestSpikes.Position, 2 * seconds);

                fadeTime += elapsed;
                // Gameplay is loaded once two seconds have passed since PLAY.
                if (fadeTime.TotalSeconds >= 2)
                {
                    LoadingScreen.Load(ScreenManager, playerIndex, new GameplayScreen(true));
                }
            }
        }

        /// <summary>
        /// Moves a tween towards 1; true on the step that reaches it.
        /// </summary>
        static bool Advance(ref float tween, float step)
        {
            // Clamping at 1 makes the equality test exact on the step that would overshoot: 0.95
            // plus any step of at least 0.05 gives exactly 1.
            tween = MathHelper.Min(tween + step, 1);
            return tween == 1;
        }

        /// <summary>
        /// Restarts the shake with a new length and strength, replacing any shake still running.
        /// </summary>
        void Shake(float seconds, float amount)
        {
            shake = true;
            shakeTime = TimeSpan.FromSeconds(seconds);
            shakeAmount = amount;
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            if (shake)
            {
                // Each frame picks a fresh offset between -shakeAmount and shakeAmount on each
                // axis (-10 to 10 for the shakes used here), applied after the camera transform.
                Matrix translate = Matrix.CreateTranslation(new Vector3((float)(XNMath.Random.NextDouble() * shakeAmount * 2 - shakeAmount)
                , (float)(XNMath.Random.NextDouble() * shakeAmount * 2 - shakeAmount), 0));
                spriteBatch.Begin(SpriteSortMode.Immediate,
                BlendState.AlphaBlend,
                SamplerState.PointClamp, DepthStencilState.None,
                RasterizerState.CullNone, null, camera.GetTransformation(
                    ScreenManager.GraphicsDevice) * translate);
            }
            else
            {
                // Immediate sorting draws in call order, so the order below sets the layering:
                // sky, spikes, blobs, logo and chest, then gibs on top.
                spriteBatch.Begin(SpriteSortMode.Immediate,
                BlendState.AlphaBlend,
                SamplerState.PointClamp, DepthStencilState.None,
                RasterizerState.CullNone, null, camera.GetTransformation(
                    ScreenManager.GraphicsDevice));
            }

            sky.Draw(spriteBatch);

            //draw spikes
            spikes.Draw(spriteBatch);

            //blobs
            foreach (var node in blobs.ActiveNodes)
            {
                node.Item.Draw(gameTime.ElapsedGameTime, spriteBatch);
            }
            
            // Before PLAY the logo and chest show, plus the prompts once the intro is over. After
            // PLAY only the spiked chest remains for the camera to close in on.
            if (!play)
            {
                //draw logo
                logo.Draw(spriteBatch);

                if (!appear)
                {
                    //draw exit text
                    back.Draw(spriteBatch);
                    copyright.Draw(spriteBatch);
                }

                //draw chest
                chest.Draw(spriteBatch);
                
                
            }
            else
            {
                chestSpikes.Draw(spriteBatch);
            }

            foreach (var node in gibs.ActiveNodes)
            {
                node.Item.Draw(spriteBatch);
            }

            spriteBatch.End();

            // The menu entries come from the base draw. It runs only when the menu is usable and
            // this is the only screen, so overlays such as the splash or high scores hide the
            // entries.
            if (!play && !appear && (ScreenManager.GetScreens().Length == 1))
                base.Draw(gameTime);

            if (flash)
            {
                // The flash uses a second batch without the camera transform, so it covers the
                // whole screen whatever the zoom or shake.
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend,
                SamplerState.PointClamp, DepthStencilState.None,
                RasterizerState.CullNone);
                spriteBatch.Draw(blank, new Rectangle(0, 0, GlobalVariables.ScreenWidth, GlobalVariables.ScreenHeight), flashColour);
                spriteBatch.End();
            }
        }
    }
}
