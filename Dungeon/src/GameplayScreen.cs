/*
 * Runs one play session: LoadContent sets up the player and the Area, loads HUD and splash art,
 * builds each popup screen once for reuse and calls area.First. Update counts down the Mayhem
 * timer, advances the area and steps the cinematic bar, shake and flash effects, while HandleInput
 * passes input to the area or pushes a pause menu. Effect state is set by public methods such as
 * Shake, Flash and ShowCinematicBars, and is read by Update and Draw. Draw renders light,
 * transition, scan and hidden masks into offscreen targets, draws the world, multiplies the masks
 * over it and finishes with the HUD. It needs the blend states from Initialise and the render
 * targets from LoadContent.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using XN;

namespace Dungeon
{
    class GameplayScreen : XNScreen
    {
        /// <summary>
        /// Public static handle set by the constructor, so it points at the most recently
        /// constructed GameplayScreen; nothing in this class clears it.
        /// </summary>
        public static GameplayScreen Instance;

        // Resources for drawing.
        ContentManager content;
        /// <summary>
        /// Safe area captured once in LoadContent; every HUD element in Draw is placed relative to
        /// it.
        /// </summary>
        Rectangle safeArea;
        GameTime gameTime;
        Texture2D livesSlotTexture;
        Texture2D livesTexture;
        Texture2D keySlotTexture;
        Texture2D goldKeyTexture;
        Texture2D[] abilityTextures;
        Texture2D abilityUnknownTexture;
        Texture2D blank;
        /// <summary>
        /// Current scale of the pulsing low-life heart; Draw changes it each frame and flips the
        /// sign of heartPulse at the scale limits.
        /// </summary>
        float heartScale;
        /// <summary>
        /// Scale change per second applied to heartScale; positive grows, negative shrinks.
        /// </summary>
        float heartPulse;
        /// <summary>
        /// Set while the bars are sliding in; cleared by UpdateCinematicBars once barTween reaches
        /// 1.
        /// </summary>
        bool showBars;
        /// <summary>
        /// Set while the bars are sliding out; cleared at the end of that tween together with
        /// barsVisible.
        /// </summary>
        bool hideBars;
        /// <summary>
        /// True from ShowCinematicBars until the hide tween ends; while true, Draw draws the bars
        /// instead of the HUD and the flash.
        /// </summary>
        bool barsVisible;
        /// <summary>
        /// Height in pixels of each black bar, eased between 0 and 100.
        /// </summary>
        float barHeight;
        /// <summary>
        /// Tween progress from 0 upward; each show or hide restarts it at 0 and the tween ends at
        /// 1.
        /// </summary>
        float barTween;
        /// <summary>
        /// While true, Draw jitters the camera matrix by up to shakeAmount pixels on each axis.
        /// </summary>
        bool shake;
        float shakeAmount;
        /// <summary>
        /// Time left on the current shake, counted down by UpdateShake.
        /// </summary>
        TimeSpan shakeTime;
        bool flash;
        /// <summary>
        /// Lerp progress from flashStartColour towards transparent; reset to 0 only when a flash
        /// finishes.
        /// </summary>
        float flashAmount;
        Color flashStartColour;
        /// <summary>
        /// Colour actually drawn over the screen on this frame of the flash.
        /// </summary>
        Color flashColour;
        Area area;
        /// <summary>
        /// Screen-sized target that Draw multiplies over the finished scene to darken everything
        /// outside light sources.
        /// </summary>
        RenderTarget2D lightMaskTarget;
        /// <summary>
        /// Screen-sized target for the area transition shape, multiplied over the scene while a
        /// transition runs.
        /// </summary>
        RenderTarget2D transitionMaskTarget;
        /// <summary>
        /// Holds the scan shape; its alpha decides where hidden objects are revealed.
        /// </summary>
        RenderTarget2D scanMaskTarget;
        /// <summary>
        /// Holds the hidden objects, later cut down to the scan shape and drawn into the world
        /// pass.
        /// </summary>
        RenderTarget2D hiddenMaskTarget;
        /// <summary>
        /// Multiplies the source by what is already on screen (see Initialise).
        /// </summary>
        BlendState lightBlendState;
        /// <summary>
        /// Keeps what is already on the target, scaled by the source alpha (see Initialise).
        /// </summary>
        BlendState scanBlendState;
        SpriteBatch hiddenBatch;
        XNTextE instruction;
        /// <summary>
        /// While true, the instruction text is drawn inside the camera-transformed world batch.
        /// </summary>
        public bool InstructionVisible;

        /// <summary>
        /// Selects the timed mode: a three-minute countdown, a score and a level counter replace
        /// the hearts and keys in the HUD.
        /// </summary>
        public bool Mayhem;
        /// <summary>
        /// The countdown runs only while this is true; nothing in this class sets it.
        /// </summary>
        public bool TimeActive;
        XNTextE minutesText, secondsText;
        /// <summary>
        /// Time left in Mayhem mode; starts at three minutes in LoadContent.
        /// </summary>
        TimeSpan time;
        XNText mayhemScore;
        XNText mayhemLevelText, levelText;

        // Popup screens
        public SplashScreen SplashScreen;
        /// <summary>
        /// Popup screens are built once in LoadContent. Each Show method adds the same instance
        /// again rather than creating a new one.
        /// </summary>
        WelcomeScreen welcomeScreen;
        public AreaTransitionScreen AreaTransitionScreen;
        BossTransitionScreen bossTransitionScreen;
        ChestSlotScreen slotScreen;
        TrapdoorGameScreen trapdoorGameScreen;
        GameOverScreen gameOverScreen;
        UrgentMessageScreen mayhemScreen;
        MayhemScoreScreen mayhemScoreScreen;
        MoralChoiceScreen moralChoiceScreen;
        ChampionScreen championScreen;
        MessageScreen messageScreen;

        // Splash screen textures.
        Texture2D swordSplash;
        Texture2D chestSplash;
        Texture2D weaponDroppedSplash;
        Texture2D fireSplash;
        Texture2D chestUpgradedSplash;
        Texture2D trapDoorSplash;
        Texture2D firstGoldKeySplash;
        Texture2D goldKeySplash;
        Texture2D championModeUnlockedSplash;
        Texture2D infestedUnlockedSplash;
        Texture2D championModeSplash;
        Texture2D[] abilitySplash;
        Texture2D[] bossSplash;

        SoundEffect alertSound;

        enum GameState
        {
            Playing,
            Finished   // player has either beaten the game or been killed
        }

        /// <summary>
        /// Seeded from the clock tick count truncated to int.
        /// </summary>
        readonly Random random = new Random((int)DateTime.Now.Ticks);
        /// <summary>
        /// When false, the tutorial-style popups (welcome, chest, weapon dropped, fire, chest
        /// upgraded, trapdoor, gold keys) return without showing. The ability, boss, Mayhem and
        /// other popups ignore it.
        /// </summary>
        public bool ShowPopups = true;

        /// <summary>
        /// Only registers the instance and stores the mode; content and the area are created later
        /// in LoadContent.
        /// </summary>
        public GameplayScreen(bool mayhem)
        {
            GameplayScreen.Instance = this;
            Mayhem = mayhem;
        }


        public override void Initialise()
        {
            shake = false;
            flash = false;

            // Light Blend state
            lightBlendState = new BlendState();
            // Colour and alpha both become source times destination, with nothing kept from the
            // destination alone. The result is a multiply: a mask pixel of 128 grey halves the
            // scene pixel under it.
            lightBlendState.AlphaSourceBlend = Blend.DestinationColor;
            lightBlendState.ColorSourceBlend = Blend.DestinationColor;
            lightBlendState.AlphaDestinationBlend = Blend.Zero;
            lightBlendState.ColorDestinationBlend = Blend.Zero;

            // Scan Blend state
            scanBlendState = new BlendState();
            // Source contributes nothing, and the destination is scaled by the source alpha.
            // Drawing the scan mask over the hidden target therefore keeps hidden pixels where the
            // scan is opaque, halves them at alpha 0.5 and erases them where the scan is
            // transparent.
            scanBlendState.ColorSourceBlend = Blend.Zero;
            scanBlendState.AlphaSourceBlend = Blend.Zero;
            scanBlendState.ColorDestinationBlend = Blend.SourceAlpha;
            scanBlendState.AlphaDestinationBlend = Blend.SourceAlpha;

            hiddenBatch = new SpriteBatch(ScreenManager.GraphicsDevice);

            // Initial pulse rate of 1 per second, so the heart starts growing.
            heartPulse = 1;

            base.Initialise();
        }



        public override void LoadContent()
        {
            content = ScreenManager.Game.Content;
            safeArea = ScreenManager.SafeArea;
            instruction = new XNTextE();

            // Player one
            Player.Initialise(content);
            // Player.Initialise(content) runs before this, so the area can use the player's static
            // content when it is built.
            area = new Area(content, Mayhem);

            // Victory is shown when live entry 0 exists and its score is above 1.
            bool showVictory = false;
            TopScoreEntry entry = DataManager.GetLiveEntry(0);
            if (entry != null)
            {
                // The progress file is created only when a live entry exists. As a result, the "no
                // progress file" flag passed below is true only when there is neither a live entry
                // nor a progress file.
                if (!DataManager.ProgressFileExists())
                {
                    DataManager.CreateProgressFile();
                }
                if (entry.Score > 1)
                {
                    showVictory = true;
                }
            }

            Player.PlayerOne.Initialise(ControllingPlayer.Value, !DataManager.ProgressFileExists(),
                showVictory, Mayhem);

            livesSlotTexture = content.Load<Texture2D>("HUD/heartslot");
            livesTexture = content.Load<Texture2D>("HUD/heart");
            keySlotTexture = content.Load<Texture2D>("HUD/keyslot");
            goldKeyTexture = content.Load<Texture2D>("HUD/goldkey");
            abilityUnknownTexture = content.Load<Texture2D>("HUD/abilityunknown");
            // Twelve HUD icons, named ability0 to ability11; Draw indexes them by the integer
            // value of each PlayerAbilities entry.
            abilityTextures = new Texture2D[12];
            for (int i = 0; i < 12; i++)
            {
                abilityTextures[i] = content.Load<Texture2D>("HUD/ability" + i);
            }

            blank = content.Load<Texture2D>("blank");

            // Create Render Target
            lightMaskTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, GlobalVariables.ScreenWidth, GlobalVariables.ScreenHeight);
            transitionMaskTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, GlobalVariables.ScreenWidth, GlobalVariables.ScreenHeight);
            scanMaskTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, GlobalVariables.ScreenWidth, GlobalVariables.ScreenHeight);
            hiddenMaskTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, GlobalVariables.ScreenWidth, GlobalVariables.ScreenHeight);


            // Splash screens.
            swordSplash = content.Load<Texture2D>("Splash/sword");
            chestSplash = content.Load<Texture2D>("Splash/chest");
            weaponDroppedSplash = content.Load<Texture2D>("Splash/weapondropped");
            fireSplash = content.Load<Texture2D>("Splash/fire");
            chestUpgradedSplash = content.Load<Texture2D>("Splash/chestupgraded");
            trapDoorSplash = content.Load<Texture2D>("Splash/trapdoor");
            firstGoldKeySplash = content.Load<Texture2D>("Splash/firstgoldkeyacquired");
            goldKeySplash = content.Load<Texture2D>("Splash/goldkeyacquired");
            championModeUnlockedSplash = content.Load<Texture2D>("Splash/championmodeunlocked");
            infestedUnlockedSplash = content.Load<Texture2D>("Splash/infestedunlocked");
            championModeSplash = content.Load<Texture2D>("Splash/championsreleased");

            // Indexed by ability - 1 in ShowAbilityAcquiredScreen, so abilities are numbered 1 to
            // 12 there.
            abilitySplash = new Texture2D[12];
            for (int i = 0; i < 12; i++)
            {
                abilitySplash[i] = content.Load<Texture2D>("Splash/ability" + i);
            }

            // Indexed directly by the boss number 0 to 5 in ShowBossScreen.
            bossSplash = new Texture2D[6];
            for (int i = 0; i < 6; i++)
            {
                bossSplash[i] = content.Load<Texture2D>("Splash/boss" + i);
            }


            // Popups
            SplashScreen = new SplashScreen();
            welcomeScreen = new WelcomeScreen();
            AreaTransitionScreen = new AreaTransitionScreen(content);
            bossTransitionScreen = new BossTransitionScreen(content);
            slotScreen = new ChestSlotScreen(content);
            trapdoorGameScreen = new TrapdoorGameScreen(content);
            gameOverScreen = new GameOverScreen();
            // Warning popup built from the mayhem splash, with a one-second duration.
            mayhemScreen = new UrgentMessageScreen(content.Load<Texture2D>("Splash/mayhem"), TimeSpan.FromSeconds(1));
            mayhemScoreScreen = new MayhemScoreScreen();
            moralChoiceScreen = new MoralChoiceScreen(content);
            championScreen = new ChampionScreen();
            messageScreen = new MessageScreen();

            alertSound = content.Load<SoundEffect>("Sounds/alert");

            SpriteFont timerFont = content.Load<SpriteFont>("Fonts/PixelSpriteFont");
            // ContentManager caches loaded assets, so this spacing change also applies to any
            // other user of the same font asset.
            timerFont.Spacing = 1;

            // Matches the initial "03:" and "00" timer texts below.
            time = TimeSpan.FromMinutes(3);

            // Minutes and seconds are drawn as separate centred texts, 70 px left and 80 px right
            // of the safe-area centre, at 2×3 scale in a faint translucent grey.
            minutesText = new XNTextE(timerFont, "03:", new Vector2(ScreenManager.SafeArea.Center.X - 70, 130), 0, new Vector2(2, 3), new Color(0.2f, 0.2f, 0.2f, 0.2f), XNTextAlignment.Centered);
            secondsText = new XNTextE(timerFont, "00", new Vector2(ScreenManager.SafeArea.Center.X + 80, 130), 0, new Vector2(2, 3), new Color(0.2f, 0.2f, 0.2f, 0.2f), XNTextAlignment.Centered);

            mayhemScore = new XNText("0", new Vector2(ScreenManager.SafeArea.Left + 100, ScreenManager.SafeArea.Top), ScreenManager.Fonts["menufont"]);
            mayhemLevelText = new XNText("level", new Vector2(ScreenManager.SafeArea.Left, ScreenManager.SafeArea.Top), ScreenManager.Fonts["menufont"])
            {
                Scale = new Vector2(0.5f),
                Colour = new Color(0.5f, 0.5f, 0.5f, 0.5f)
            };

            levelText = new XNText("1", new Vector2(ScreenManager.SafeArea.Left, ScreenManager.SafeArea.Top + 30), ScreenManager.Fonts["menufont"])
            {
                Scale = new Vector2(3)
            };

            // Runs after both the area and Player.PlayerOne have been initialised, which this call
            // relies on.
            area.First(Player.PlayerOne);

            base.LoadContent();

            // Forces a collection after the bulk load, before play begins.
            GC.Collect();
        }


        public override void UnloadContent()
        {
            // Saves live score entries and stops music before the four render targets and the
            // extra SpriteBatch are released.
            DataManager.SaveLiveEntries();
            MediaPlayer.Stop();

            lightMaskTarget.Dispose();
            transitionMaskTarget.Dispose();
            scanMaskTarget.Dispose();
            hiddenMaskTarget.Dispose();
            hiddenBatch.Dispose();
        }


        /// <summary>
        /// The base update runs first. Everything else, including the Mayhem timer, advances only
        /// while the screen is active, so the countdown pauses under popups and pause menus.
        /// </summary>
        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, screenHasFocus, coveredByOtherScreen);
            this.gameTime = gameTime;

            if (IsActive)
            {
                if (Mayhem && TimeActive)
                {
                    time -= gameTime.ElapsedGameTime;
                    // Clamped to zero so the display reads 00:00, and the score screen is shown
                    // with the chest score.
                    if (time.TotalSeconds <= 0)
                    {
                        time = TimeSpan.Zero;
                        ShowMayhemScoreScreen(Player.PlayerOne.Chest.Score);
                    }

                    // Pads to two digits: for example 2 min 5 s displays as "02:" and "05".
                    minutesText.Text = time.Minutes > 9 ? time.Minutes.ToString() + ":" : "0" + time.Minutes.ToString() + ":";
                    secondsText.Text = time.Seconds > 9 ? time.Seconds.ToString() : "0" + time.Seconds.ToString();
                }

                // The area gets real frame time here. Draw separately passes zero time whenever
                // popups are stacked.
                area.Update(gameTime.ElapsedGameTime);

                UpdateCinematicBars(gameTime);
                UpdateShake(gameTime);
                UpdateFlash(gameTime);
            }
        }


        public override void HandleInput(XNInput input)
        {
            // Player controller
            PlayerIndex playerIndex;
            // Pad state for the player's own controller index.
            GamePadState gamePadState = input.CurrentGamePadStates[(int)Player.PlayerOne.PlayerIndex];

            // Player has been disconnected?
            bool disconnected = false;
            if (Player.PlayerOne.State != Player.PlayerState.Dead)
            {
                // A disconnect is detected only on the frame the pad goes from connected to not
                // connected. The check is skipped once the player is dead.
                disconnected = !gamePadState.IsConnected && input.GamePadWasConnected[(int)Player.PlayerOne.PlayerIndex];
                if (disconnected)
                {
                    ScreenManager.AddScreen(new PauseMenuScreen(), Player.PlayerOne.PlayerIndex);
                }
            }

            // Don't allow key bindings if controller disconnected & can't be paused
            if (!disconnected)
            {
                // On a disconnect frame neither area input nor Start is processed; the pause menu
                // added above takes over.
                area.HandleInput(input);

                if (input.IsNewButtonPress(Buttons.Start, Player.PlayerOne.PlayerIndex, out playerIndex))
                {
                    ScreenManager.AddScreen(new PauseMenuScreen(), playerIndex);
                }
            }
        }



        /// <summary>
        /// barsVisible is set immediately, so the HUD disappears on the first frame while the bars
        /// are still growing from 0.
        /// </summary>
        public void ShowCinematicBars()
        {
            showBars = true;
            barsVisible = true;
            barTween = 0;
        }

        public void HideCinematicBars()
        {
            // Update tests showBars before hideBars, so a hide only starts animating once any show
            // tween has ended.
            hideBars = true;
            barTween = 0;
        }

        void UpdateCinematicBars(GameTime gameTime)
        {
            if (showBars)
            {
                // Progress rises 5 per second, so a tween lasts 0.2 s. For example, after 0.1 s
                // barTween is 0.5 and SmoothStep gives a bar height of 50 px.
                barTween += 5 * (float)gameTime.ElapsedGameTime.TotalSeconds;
                barHeight = MathHelper.SmoothStep(0, 100, barTween);
                if (barTween >= 1)
                {
                    showBars = false;
                }
            }
            else if (hideBars)
            {
                barTween += 5 * (float)gameTime.ElapsedGameTime.TotalSeconds;
                barHeight = MathHelper.SmoothStep(100, 0, barTween);
                if (barTween >= 1)
                {
                    hideBars = false;
                    barsVisible = false;
                }
            }
        }

        void UpdateShake(GameTime gameTime)
        {
            if (shake)
            {
                // Only counts the shake down; Draw applies the offset while shake stays true.
                shakeTime -= gameTime.ElapsedGameTime;
                if (shakeTime.TotalSeconds <= 0)
                {
                    shake = false;
                }
            }
        }

        /// <summary>
        /// amount is the maximum pixel offset in either direction on each axis. Controller rumble
        /// is started for the same duration, with 1 as its third argument.
        /// </summary>
        public void Shake(PlayerIndex player, float amount, TimeSpan duration)
        {
            shakeAmount = amount;
            shakeTime = duration;
            shake = true;
            XNInput.Rumble(player, duration, 1);
        }

        public void StopShake()
        {
            shake = false;
            // Also stops rumble, since a rumble started in Shake would otherwise run for its full
            // duration.
            XNInput.StopRumble();
        }

        void UpdateFlash(GameTime gameTime)
        {
            if (flash)
            {
                // The colour is computed before flashAmount advances, so the first flash frame
                // shows the full start colour. At 5 per second an opaque flash fades out in about
                // 0.2 s.
                flashColour = Color.Lerp(flashStartColour, Color.Transparent, flashAmount);
                flashAmount += 5 * (float)gameTime.ElapsedGameTime.TotalSeconds;
                // Ends once the faded alpha reaches 0. A start colour that already has alpha 0
                // ends on its first update.
                if (flashColour.A == 0)
                {
                    flash = false;
                    flashAmount = 0;
                }
            }
        }

        public void Flash(Color colour)
        {
            // flashAmount is not reset here, so calling Flash during a running flash changes its
            // colour but continues from the current fade progress.
            flashStartColour = colour;
            flash = true;
        }

        public void ShowInstruction(string text, Vector2 position)
        {
            // Reuses one text object at 0.75 scale, white and centred. It is drawn with the camera
            // matrix, so position is in world coordinates.
            instruction.Initialise(text, position, 0, new Vector2(0.75f), Color.White, XNTextAlignment.Centered);
            InstructionVisible = true;
        }

        public void HideInstruction()
        {
            InstructionVisible = false;
        }

        ///
        ///  Tutorial
        /// 
        public void ShowAbilityAcquiredScreen(int ability)
        {
            // ability is 1-based: 1 selects abilitySplash[0], and 0 would index -1 and throw. This
            // popup ignores ShowPopups.
            SplashScreen.Initialise(abilitySplash[ability - 1]);
            ScreenManager.AddScreen(SplashScreen, ControllingPlayer);
        }

        public void ShowWelcomeScreen()
        {
            if (!ShowPopups)
                return;

            ScreenManager.AddScreen(welcomeScreen, ControllingPlayer);
        }

        public void ShowMayhemScreen()
        {
            ScreenManager.AddScreen(mayhemScreen, ControllingPlayer);
        }

        public void ShowMayhemScoreScreen(int score)
        {
            ScreenManager.AddScreen(mayhemScoreScreen, ControllingPlayer);
            // The screen is added first, then given the score, and music is stopped.
            mayhemScoreScreen.Initialise(score);
            XNMusic.Instance.Stop(true);
        }

        public void ShowSwordControlsScreen()
        {
            SplashScreen.Initialise(swordSplash);
            ScreenManager.AddScreen(SplashScreen, ControllingPlayer);
        }

        public void ShowChampionModeScreen()
        {
            SplashScreen.Initialise(championModeSplash);
            ScreenManager.AddScreen(SplashScreen, ControllingPlayer);
            alertSound.Play();
        }

        public void ShowChestScreen()
        {
            if (!ShowPopups)
                return;

            SplashScreen.Initialise(chestSplash);
            ScreenManager.AddScreen(SplashScreen, ControllingPlayer);
        }

        public void ShowWeaponDroppedScreen()
        {
            if (!ShowPopups)
                return;

            SplashScreen.Initialise(weaponDroppedSplash);
            ScreenManager.AddScreen(SplashScreen, ControllingPlayer);
        }

        public void ShowFireScreen()
        {
            if (!ShowPopups)
                return;

            SplashScreen.Initialise(fireSplash);
            ScreenManager.AddScreen(SplashScreen, ControllingPlayer);
        }

        public void ShowChestUpgradedScreen()
        {
            if (!ShowPopups)
                return;

            SplashScreen.Initialise(chestUpgradedSplash);
            ScreenManager.AddScreen(SplashScreen, ControllingPlayer);
        }

        public void ShowTrapdoorScreen()
        {
            if (!ShowPopups)
                return;

            SplashScreen.Initialise(trapDoorSplash);
            ScreenManager.AddScreen(SplashScreen, ControllingPlayer);
        }

        public void ShowSlotScreen()
        {
            ScreenManager.AddScreen(slotScreen, ControllingPlayer);
            // Added first, then reset so each showing starts fresh. The other reusable popups
            // follow the same add-then-reset or add-then-initialise pattern.
            slotScreen.Reset();
        }

        public void ShowTrapdoorGameScreen(int difficulty)
        {
            ScreenManager.AddScreen(trapdoorGameScreen, ControllingPlayer);
            trapdoorGameScreen.Initialise(difficulty);
        }

        public void ShowFirstGoldKeyAcquiredScreen()
        {
            if (!ShowPopups)
                return;

            SplashScreen.Initialise(firstGoldKeySplash);
            ScreenManager.AddScreen(SplashScreen, ControllingPlayer);
        }

        public void ShowGoldKeyAcquiredScreen()
        {
            if (!ShowPopups)
                return;

            SplashScreen.Initialise(goldKeySplash);
            ScreenManager.AddScreen(SplashScreen, ControllingPlayer);
        }

        public void ShowAreaTransitionScreen(int level)
        {
            // Level is set before the screen is added and reset.
            AreaTransitionScreen.Level = level;
            ScreenManager.AddScreen(AreaTransitionScreen, ControllingPlayer);
            AreaTransitionScreen.Reset();
        }

        public void ShowBossTransitionScreen()
        {
            ScreenManager.AddScreen(bossTransitionScreen, ControllingPlayer);
            bossTransitionScreen.Reset();
        }

        public void ShowGameOverScreen(bool allowRestart)
        {
            ScreenManager.AddScreen(gameOverScreen, ControllingPlayer);
            gameOverScreen.Initialise(allowRestart);
        }

        public void ShowBossScreen(int boss)
        {
            SplashScreen.Initialise(bossSplash[boss]);
            ScreenManager.AddScreen(SplashScreen, ControllingPlayer);

            // Boss 0 plays boss1, bosses 1 and 3 play boss2, and every other boss (2, 4, 5) falls
            // through to boss3.
            if (boss == 0)
            {
                XNMusic.Instance.Play("boss1");
            }
            else if (boss == 1 || boss == 3)
            {
                XNMusic.Instance.Play("boss2");
            }
            else
            {
                XNMusic.Instance.Play("boss3");
            }
        }

        public void ShowMoralChoiceScreen()
        {
            ScreenManager.AddScreen(moralChoiceScreen, ControllingPlayer);
        }

        public void ShowChampionModeUnlockedScreen()
        {
            championScreen.Initialise(championModeUnlockedSplash);
            ScreenManager.AddScreen(championScreen, ControllingPlayer);
            alertSound.Play();
        }

        public void ShowMessageScreen(string msgPart1, string msgPart2)
        {
            messageScreen.Initialise(msgPart1, msgPart2);
            ScreenManager.AddScreen(messageScreen, ControllingPlayer);
        }

        public void ShowEndingScreen(int screen)
        {
            // 1 and 2 select their own ending; any other value, including 0, loads the third
            // ending. Each ending is loaded through LoadingScreen.
            if (screen == 1)
                LoadingScreen.Load(ScreenManager, ControllingPlayer, new EndingScreen1());
            else if (screen == 2)
                LoadingScreen.Load(ScreenManager, ControllingPlayer, new EndingScreen2());
            else
                LoadingScreen.Load(ScreenManager, ControllingPlayer, new EndingScreen3());
        }

        public void Retry()
        {
            // Clears the slot screen reels as well as restarting the area.
            slotScreen.ResetReels();
            area.Retry();
        }



        public override void Draw(GameTime gameTime)
        {
            // With more than this screen on the stack, area animation time is zeroed, so the world
            // is still drawn but frozen behind popups.
            TimeSpan delta = gameTime.ElapsedGameTime;
            if (ScreenManager.GetScreens().Length > 1)
            {
                delta = TimeSpan.Zero;
            }

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Matrix matrix = area.Camera.GetTransformation(ScreenManager.GraphicsDevice);

            // Draw transition mask
            if (area.TransitionIn || area.TransitionOut)
            {
                // Cleared to black and drawn additively, so only the shapes the area draws become
                // non-black. Black later multiplies the scene to black.
                ScreenManager.GraphicsDevice.SetRenderTarget(transitionMaskTarget);
                ScreenManager.GraphicsDevice.Clear(Color.Black);

                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, matrix);

                area.DrawTransitionMask(spriteBatch);

                spriteBatch.End();
            }

            // Shake?
            if (shake)
            {
                // Each axis moves by NextDouble × 2a − a, a value in [−a, a): with a = 4 and
                // NextDouble = 0.25 the offset is −2. The transition mask above was drawn before
                // this, so it does not shake.
                matrix.Translation += new Vector3(
                    (float)(XNMath.Random.NextDouble() * shakeAmount * 2 - shakeAmount),
                    (float)(XNMath.Random.NextDouble() * shakeAmount * 2 - shakeAmount), 0);
            }

            ScreenManager.GraphicsDevice.SetRenderTarget(lightMaskTarget);
            if (area.IsLit)
            {
                // The clear colour is the base light level before light shapes are added: 200
                // leaves about 78% brightness outside lights in lit areas, and 100 leaves about
                // 39% in dark ones.
                ScreenManager.GraphicsDevice.Clear(new Color(200, 200, 200));
            }
            else
            {
                ScreenManager.GraphicsDevice.Clear(new Color(100, 100, 100));
            }

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, matrix);

            area.DrawLightMasks(spriteBatch);

            spriteBatch.End();

            // Draw scan and hidden masks
            if (area.Seals.ActiveCount > 0)
            {
                // Scan and hidden targets are only rendered while at least one seal is active.
                ScreenManager.GraphicsDevice.SetRenderTarget(scanMaskTarget);
                ScreenManager.GraphicsDevice.Clear(Color.Transparent);

                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, matrix);

                area.DrawScanMask(spriteBatch);

                spriteBatch.End();

                ScreenManager.GraphicsDevice.SetRenderTarget(hiddenMaskTarget);
                ScreenManager.GraphicsDevice.Clear(Color.Transparent);

                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, matrix);

                area.DrawHidden(delta, spriteBatch);

                spriteBatch.End();

                // The hidden target is still the render target, so the scan mask cuts the hidden
                // objects down in place. No camera matrix is used, because both targets are
                // already in screen space.
                spriteBatch.Begin(SpriteSortMode.Immediate, scanBlendState, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

                // Draw the scan mask
                spriteBatch.Draw(scanMaskTarget, new Rectangle(0, 0, GlobalVariables.ScreenWidth, GlobalVariables.ScreenHeight), Color.White);

                spriteBatch.End();
            }

            ScreenManager.GraphicsDevice.SetRenderTarget(null);
            ScreenManager.GraphicsDevice.Clear(Color.Black);
            // The main world pass sorts back to front with the camera matrix; the hidden mask is
            // inserted at layer depth 0.7 among the area's sprites.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, matrix);

            XNSpriteBase.StartSortedDrawing();

            area.Draw(delta, spriteBatch);

            // Draw hidden objects
            if (area.Seals.ActiveCount > 0)
            {
                Vector3 scale, trans;
                Quaternion rot;
                // Recovers the camera's scale and translation so the screen-space hidden target
                // can be drawn through the world matrix.
                matrix.Decompose(out scale, out rot, out trans);

                // Hidden mask
                float inverseScale = scale.X / (scale.X * scale.X);
                spriteBatch.Draw(hiddenMaskTarget, new Vector2(-trans.X, -trans.Y) * inverseScale, null, Color.White, 0, Vector2.Zero, inverseScale, SpriteEffects.None, 0.7f);
            }

            XNSpriteBase.EndSortedDrawing();

            if (InstructionVisible)
            {
                instruction.Draw(spriteBatch);
            }

            spriteBatch.End();

            // Draw light masks
            spriteBatch.Begin(SpriteSortMode.Immediate, lightBlendState, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

            // With lightBlendState, each screen pixel is multiplied by the light mask. The
            // transition mask is then multiplied on top, blacking out everything outside its
            // shape.
            spriteBatch.Draw(lightMaskTarget, new Rectangle(0, 0, GlobalVariables.ScreenWidth, GlobalVariables.ScreenHeight), Color.White);

            if (area.TransitionIn || area.TransitionOut)
            {
                spriteBatch.Draw(transitionMaskTarget, new Rectangle(0, 0, GlobalVariables.ScreenWidth, GlobalVariables.ScreenHeight), Color.White);
            }

            spriteBatch.End();

            // HUD pass in screen space, without the camera matrix or shake.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

            // Barss visible?
            if (!barsVisible)
            {
                // Player sprites
                if (!Player.PlayerOne.Starting)
                {
                    // Lives
                    if (!Mayhem)
                    {
                        // One slot per heart ever collected. Remaining lives are drawn as hearts
                        // and lost ones as grey slots, ten to a row 32 px apart: index 12 lands at
                        // Left + 64, Top + 32.
                        for (int i = 0; i < Player.PlayerOne.LivesCollected; i++)
                        {
                            float scale = 1;
                            Color colour = Color.Red;
                            // On the last life heartScale pulses between 1 and 2.5 at 5 per second
                            // and turns the heart white from 2 up. It is stepped only on index 0,
                            // though the limits are checked on every index.
                            if (Player.PlayerOne.Lives == 1)
                            {
                                if (i == 0)
                                    heartScale += heartPulse * (float)gameTime.ElapsedGameTime.TotalSeconds;
                                if (heartScale >= 2.5f)
                                {
                                    heartPulse = -5;
                                }
                                else if (heartScale <= 1)
                                {
                                    heartPulse = 5;
                                }
                                scale = heartScale;
                                if (heartScale >= 2f)
                                {
                                    colour = Color.White;
                                }
                            }
                            else if (i == Player.PlayerOne.Lives - 1)
                            {
                                // With more lives, only the last remaining heart pulses, between 1
                                // and 1.5 at 1 per second. heartScale is shared with the
                                // single-life pulse, so a switch between modes starts from
                                // whatever scale was left.
                                heartScale += heartPulse * (float)gameTime.ElapsedGameTime.TotalSeconds;
                                if (heartScale >= 1.5f)
                                {
                                    heartPulse = -1;
                                }
                                else if (heartScale <= 1)
                                {
                                    heartPulse = 1;
                                }
                                scale = heartScale;
                            }

                            if (i < 10)
                            {
                                if (i < Player.PlayerOne.Lives)
                                {
                                    spriteBatch.Draw(livesTexture, new Vector2(safeArea.Left + i * 32, safeArea.Top), null, colour, 0, new Vector2(11, 10), scale, SpriteEffects.None, 0);
                                }
                                else
                                {
                                    spriteBatch.Draw(livesSlotTexture, new Vector2(safeArea.Left + i * 32, safeArea.Top), null, new Color(100, 100, 100, 100), 0, new Vector2(11, 10), 1, SpriteEffects.None, 0);
                                }
                            }
                            else
                            {
                                if (i < Player.PlayerOne.Lives)
                                {
                                    spriteBatch.Draw(livesTexture, new Vector2(safeArea.Left + ((i - 10) * 32), safeArea.Top + 32), null, colour, 0, new Vector2(11, 10), scale, SpriteEffects.None, 0);
                                }
                                else
                                {
                                    spriteBatch.Draw(livesSlotTexture, new Vector2(safeArea.Left + ((i - 10) * 32), safeArea.Top + 32), null, new Color(100, 100, 100, 100), 0, new Vector2(11, 10), 1, SpriteEffects.None, 0);
                                }
                            }
                        }

                        // Gold Keys
                        if (Player.PlayerOne.GoldKeys > 0)
                        {
                            // Shown once the first key is held: ten slots from the bottom-right
                            // corner leftwards, 25 px apart, filled up to the key count. Keys
                            // beyond ten are not drawn.
                            for (int i = 0; i < 10; i++)
                            {
                                if (i < Player.PlayerOne.GoldKeys)
                                {
                                    spriteBatch.Draw(goldKeyTexture, new Vector2(safeArea.Right - 15 - i * 25, safeArea.Bottom - 20), null, Color.White, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
                                }
                                else
                                {
                                    spriteBatch.Draw(keySlotTexture, new Vector2(safeArea.Right - 15 - i * 25, safeArea.Bottom - 20), null, Color.White, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The "#,0" format in invariant culture groups thousands, so 12345 shows
                        // as "12,345"; the level is shown 1-based.
                        mayhemScore.Text = Player.PlayerOne.Chest.Score.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture);
                        mayhemScore.Draw(spriteBatch);
                        mayhemLevelText.Draw(spriteBatch);
                        levelText.Text = (area.MayhemLevel + 1).ToString();
                        levelText.Draw(spriteBatch);
                    }

                    // Abilities
                    if (Player.PlayerOne.Abilities.Count > 0)
                    {
                        // Icons run left to right 55 px apart, aligned to the safe-area bottom by
                        // texture height. While fewer than ten are shown, an unknown-ability
                        // placeholder follows the last one.
                        int n = 0;
                        foreach (Player.PlayerAbilities ability in Player.PlayerOne.Abilities)
                        {
                            int abilityIndex = (int)ability;
                            spriteBatch.Draw(abilityTextures[abilityIndex], new Vector2(safeArea.Left - 10 + n * 55, safeArea.Bottom + 20 - abilityTextures[abilityIndex].Height), null, Color.White, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
                            n++;
                        }

                        if (n < 10)
                        {
                            spriteBatch.Draw(abilityUnknownTexture, new Vector2(safeArea.Left - 10 + n * 55, safeArea.Bottom + 20 - abilityUnknownTexture.Height), null, Color.White, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
                        }
                    }
                }

                // Flash
                if (flash)
                {
                    // The flash covers the whole screen, including the HUD drawn above, but only
                    // while the bars are hidden.
                    spriteBatch.Draw(blank, new Rectangle(0, 0, GlobalVariables.ScreenWidth, GlobalVariables.ScreenHeight), flashColour);
                }
            }
            else if (barsVisible)
            {
                // Top and bottom black bars, each barHeight pixels tall.
                spriteBatch.Draw(blank, new Rectangle(0, 0, GlobalVariables.ScreenWidth, (int)barHeight), Color.Black);
                spriteBatch.Draw(blank, new Rectangle(0, GlobalVariables.ScreenHeight - (int)barHeight, GlobalVariables.ScreenWidth, (int)barHeight), Color.Black);
            }

            if (Mayhem)
            {
                // The Mayhem timer is drawn last, whether or not the bars are showing.
                minutesText.Draw(spriteBatch);
                secondsText.Draw(spriteBatch);
            }

            spriteBatch.End();
        }
    }
}
