/*
 * Runs a three-reel slot-machine bonus as a popup screen. Reset slides the dimmed reels into
 * place, then a highlight cycles over the chance counts 0 to 3 until the player presses A, and
 * that many spins are played one after another. Update is a phase machine driven by the flags
 * announce, selectSpins and spinsSelected plus the spins counter, with one shared time field
 * serving as the delay timer of whichever phase is running. Three matching icons award the player
 * and may push a splash screen, and the screen exits once the spins run out. Initialise must run
 * before Reset, which recolours the labels it creates, and Reset must run before the screen plays,
 * since it sets announce and the reel timers.
 */
namespace Dungeon
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    /// <summary>
    /// Popup screen holding the reels, their per-spin stop timers, the award textures and the phase
    /// flags that Update steps through.
    /// </summary>
    internal class ChestSlotScreen : XN.XNScreen
    {
        /// <summary>
        /// Reel1 stops first and chooses freely; reel2 and reel3 may be stopped on reel1's icon, so
        /// reel1 drives the win odds.
        /// </summary>
        private ChestSlotReel reel1;
        private ChestSlotReel reel2;
        private ChestSlotReel reel3;

        /// <summary>
        /// Countdown to each reel's stop, set to 500, 1000 and 1500 ms by Reset and SpinReels, so
        /// the reels stop left to right half a second apart.
        /// </summary>
        private TimeSpan reel1Time;
        private TimeSpan reel2Time;
        private TimeSpan reel3Time;

        /// <summary>
        /// Slide-in path for the announce phase: reel1 enters from the left, reel2 from below and
        /// reel3 from the right, all ending on y = 300.
        /// </summary>
        private Vector2 start1;
        private Vector2 start2;
        private Vector2 start3;

        private Vector2 end1;
        private Vector2 end2;
        private Vector2 end3;

        /// <summary>
        /// SmoothStep progress from 0 to 1 for the slide-in; it grows by 5 per second, so the slide
        /// takes about 0.2 s.
        /// </summary>
        private float amount;

        private XN.XNTextE title;
        private XN.XNTextE spinsText;
        private XN.XNTextE stopText;

        /// <summary>
        /// Selector labels "0" to "3"; index s stands for s chances, and while the selector cycles
        /// the entry painted white is spinText[spins - 1].
        /// </summary>
        private XN.XNTextE[] spinText;

        /// <summary>
        /// Phase flags checked in order by Update: announce (slide-in), selectSpins (selector
        /// cycling), spinsSelected (short pause before the first spin). With all three false, spins
        /// == 0 means waiting to exit and any other value means the reels are spinning.
        /// </summary>
        private bool announce = false;
        private bool selectSpins = false;
        private bool spinsSelected = false;
        private bool firstSpin;
        /// <summary>
        /// While selecting, this runs 1 to 4 as one more than the highlighted label; HandleInput
        /// decrements it to the chosen count, and each finished spin decrements it again.
        /// </summary>
        private int spins;

        /// <summary>
        /// Shared delay accumulator for the selector step, the pre-spin pause, the exit wait and
        /// the post-spin pause; each phase sets it back to zero when its delay fires.
        /// </summary>
        private TimeSpan time;

        private Texture2D winGoldTexture;
        private Texture2D winTreasureTexture;
        private Texture2D winHeartTexture;
        private Texture2D winHeartX2Texture;
        private Texture2D winInstaKillsTexture;
        private Texture2D winLuckyTexture;
        private Texture2D emptyTexture;

        /// <summary>
        /// One splash instance is reused for every award popup; splashShown stops a win from being
        /// paid and shown again on each frame the stopped reels still match.
        /// </summary>
        private SplashScreen splash;
        private bool splashShown = false;

        public ChestSlotScreen(ContentManager content)
        {
            this.IsPopup = true;

            this.LoadContent(content);
        }

        /// <summary>
        /// Loads the reels and award textures once at construction; the splash screen is created
        /// here and only given a texture later through its Initialise call.
        /// </summary>
        private void LoadContent(ContentManager content)
        {
            reel1 = new ChestSlotReel(content);
            reel2 = new ChestSlotReel(content);
            reel3 = new ChestSlotReel(content);

            winGoldTexture = content.Load<Texture2D>("Splash/winnergold");
            winTreasureTexture = content.Load<Texture2D>("Splash/winnertreasure");
            winHeartTexture = content.Load<Texture2D>("Splash/winnerheart");
            winHeartX2Texture = content.Load<Texture2D>("Splash/winnerheartx2");
            winInstaKillsTexture = content.Load<Texture2D>("Splash/winnerinstakills");
            winLuckyTexture = content.Load<Texture2D>("Splash/winnerlucky");
            emptyTexture = content.Load<Texture2D>("Splash/empty");

            splash = new SplashScreen();
        }

        /// <summary>
        /// Builds the text elements around the safe-area centre; these must exist before Reset,
        /// which recolours spinText.
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();

            title = new XN.XNTextE("Chest Bonus", new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y - 250), Vector2.One, Color.White, XN.XNTextAlignment.Centered);
            spinsText = new XN.XNTextE("Chances", new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y - 150), Vector2.One, Color.White, XN.XNTextAlignment.Centered);
            stopText = new XN.XNTextE("[A] Stop", new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y + 100), Vector2.One, Color.White, XN.XNTextAlignment.Centered);

            // Labels sit 100 px apart starting at centre - 150, so "0" to "3" land at x offsets
            // -150, -50, 50 and 150; "0" is red and the rest gray.
            spinText = new XN.XNTextE[4];
            for (int s = 0; s < 4; s++)
            {
                Color colour = s == 0 ? Color.Red : Color.Gray;
                spinText[s] = new XN.XNTextE(s.ToString(), new Vector2(ScreenManager.SafeArea.Center.X - 150 + (s * 100), ScreenManager.SafeArea.Center.Y), new Vector2(2, 4), colour, XN.XNTextAlignment.Centered);
            }
        }

        public void Reset()
        {
            start1 = new Vector2(-100, 300);
            start2 = new Vector2(620, 820);
            start3 = new Vector2(1380, 300);
            end1 = new Vector2(300, 300);
            end2 = new Vector2(620, 300);
            end3 = new Vector2(940, 300);

            reel1.Initialise();
            reel2.Initialise();
            reel3.Initialise();

            reel1.Position = start1;
            reel2.Position = start2;
            reel3.Position = start3;

            // Dimmed until a spin starts; if zero chances are chosen they stay dim.
            reel1.Colour = new Color(50, 50, 50);
            reel2.Colour = new Color(50, 50, 50);
            reel3.Colour = new Color(50, 50, 50);

            amount = 0.0f;

            announce = true;
            selectSpins = false;
            spinsSelected = false;
            // Starts at 1 so the first selector step moves the highlight from index 0 to index 1.
            spins = 1;

            splashShown = false;
            firstSpin = true;

            for (int s = 0; s < 4; s++)
            {
                spinText[s].Colour = s == 0 ? Color.Red : Color.Gray;
            }

            reel1Time = new TimeSpan(0, 0, 0, 0, 500);
            reel2Time = new TimeSpan(0, 0, 0, 0, 1000);
            reel3Time = new TimeSpan(0, 0, 0, 0, 1500);

            // Icons is reached through the type and is not cleared here, so the Contains check on
            // Toasty stops these three icons being added again on later resets; only a player with
            // Betty who lacks Toasty gets them.
            if (Player.PlayerOne.Abilities.Contains(Player.PlayerAbilities.Betty) && !Player.PlayerOne.Abilities.Contains(Player.PlayerAbilities.Toasty) && !ChestSlotReel.Icons.Contains(ChestSlotIcon.Toasty))
            {
                ChestSlotReel.Icons.Add(ChestSlotIcon.Toasty);
                ChestSlotReel.Icons.Add(ChestSlotIcon.Kaboom);
                ChestSlotReel.Icons.Add(ChestSlotIcon.Scatter);
            }

            // Same pattern for Dash, for a player with Houdini who lacks Dash.
            if (Player.PlayerOne.Abilities.Contains(Player.PlayerAbilities.Houdini) && !Player.PlayerOne.Abilities.Contains(Player.PlayerAbilities.Dash) && !ChestSlotReel.Icons.Contains(ChestSlotIcon.Dash))
            {
                ChestSlotReel.Icons.Add(ChestSlotIcon.Dash);
            }
        }

        /// <summary>
        /// Resets each reel without touching this screen's phase state.
        /// </summary>
        public void ResetReels()
        {
            reel1.Reset();
            reel2.Reset();
            reel3.Reset();
        }

        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            // The caller's coveredByOtherScreen is replaced with false, so the base never sees
            // this screen as covered while a splash sits above it.
            base.Update(gameTime, screenHasFocus, false);

            if (ScreenState == XN.XNScreenState.Active)
            {
                if (announce)
                {
                    // Frame-rate independent: at 60 fps each frame adds about 0.083, reaching 1
                    // after about 12 frames.
                    amount += 5.0f * (float)gameTime.ElapsedGameTime.TotalSeconds;

                    reel1.Position = Vector2.SmoothStep(start1, end1, amount);
                    reel2.Position = Vector2.SmoothStep(start2, end2, amount);
                    reel3.Position = Vector2.SmoothStep(start3, end3, amount);

                    if (amount >= 1.0f)
                    {
                        announce = false;
                        selectSpins = true;
                    }
                }
                else if (selectSpins)
                {
                    time += gameTime.ElapsedGameTime;
                    // Steps the highlight every 50 ms, so one pass over the four labels takes
                    // about 200 ms.
                    if (time.Milliseconds >= 50)
                    {
                        // Returns the entry being left to its resting colour: red for "0", gray
                        // otherwise.
                        spinText[spins - 1].Colour = spins == 1 ? Color.Red : Color.Gray;

                        ++spins;
                        // Wraps 4 back to 1, so after "3" the highlight returns to "0".
                        if (spins == 5)
                        {
                            spins = 1;
                        }

                        spinText[spins - 1].Colour = Color.White;
                        time = TimeSpan.Zero;
                    }
                }
                else if (spinsSelected)
                {
                    time += gameTime.ElapsedGameTime;
                    // Half-second pause with the chosen label shown in gold before the spin
                    // starts.
                    if (time.TotalSeconds >= 0.5)
                    {
                        if (spins > 0)
                        {
                            reel1.Colour = Color.White;
                            reel2.Colour = Color.White;
                            reel3.Colour = Color.White;

                            SpinReels();
                        }
                        else
                        {
                            // Zero chances chosen: only the empty splash is shown, and the spins
                            // == 0 branch handles the exit once it closes.
                            splash.Initialise(emptyTexture, true);

                            ScreenManager.AddScreen(splash, ControllingPlayer);
                        }

                        spinsSelected = false;
                        time = TimeSpan.Zero;
                    }
                }
                else if (spins == 0)
                {
                    // After choosing zero chances, this waits until the splash is no longer
                    // active, then half a second more before exiting.
                    if (!splash.IsActive)
                    {
                        time += gameTime.ElapsedGameTime;
                        if (time.TotalSeconds >= 0.5)
                        {
                            time = TimeSpan.Zero;

                            ExitScreen();

                            return;
                        }
                    }
                }
                else
                {
                    // Spinning phase: each reel counts down its own timer and is stopped when it
                    // reaches zero; reel2 and reel3 read reel1.Icon, which reel1 was stopped on
                    // 500 ms earlier.
                    reel1.Update(gameTime);
                    reel2.Update(gameTime);
                    reel3.Update(gameTime);

                    if (!reel1.Stopped)
                    {
                        reel1Time -= gameTime.ElapsedGameTime;
                        if (reel1Time.TotalMilliseconds <= 0)
                        {
                            reel1.Stop(ChestSlotIcon.Random);
                        }
                    }

                    if (!reel2.Stopped)
                    {
                        reel2Time -= gameTime.ElapsedGameTime;
                        if (reel2Time.TotalMilliseconds <= 0)
                        {
                            // The first spin forces roll to 1, so reel2 is stopped on reel1's
                            // icon; later spins use Next(4), a 1 in 4 forced match.
                            int roll = firstSpin ? 1 : XN.XNMath.Random.Next(4);

                            if (roll == 1)
                            {
                                reel2.Stop(reel1.Icon);
                            }
                            else
                            {
                                reel2.Stop(ChestSlotIcon.Random);
                            }
                        }
                    }

                    if (!reel3.Stopped)
                    {
                        reel3Time -= gameTime.ElapsedGameTime;
                        if (reel3Time.TotalMilliseconds <= 0)
                        {
                            // Reel3 takes reel1's icon with chance 1 in 2 on the first spin and 1
                            // in 4 after. A first spin is therefore forced into a three-way match
                            // at least half the time, and later spins 1 in 16 (1/4 × 1/4).
                            int roll = firstSpin ? XN.XNMath.Random.Next(2) : XN.XNMath.Random.Next(4);

                            if (roll == 1)
                            {
                                reel3.Stop(reel1.Icon);
                            }
                            else
                            {
                                reel3.Stop(ChestSlotIcon.Random);
                            }
                        }
                    }

                    // Acts only once every reel has fully settled, so awards and the next spin
                    // wait for the wobble to end.
                    if (reel1.StoppedNoWobble && reel2.StoppedNoWobble && reel3.StoppedNoWobble)
                    {
                        if (!splashShown && reel1.Icon == reel2.Icon && reel2.Icon == reel3.Icon)
                        {
                            // Six icons pay out with a splash. The other seven listed icons grant
                            // a pickup with no splash and are removed from the shared Icons list
                            // once won. Any other icon pays nothing but still marks the win as
                            // handled.
                            switch (reel1.Icon)
                            {
                                case ChestSlotIcon.Life:
                                    splash.Initialise(winHeartTexture, true);
                                    Player.PlayerOne.Collect(PickupType.Heart);
                                    ScreenManager.AddScreen(splash, ControllingPlayer);
                                    break;
                                case ChestSlotIcon.Gold:
                                    splash.Initialise(winGoldTexture, true);
                                    Player.PlayerOne.Collect(TreasureItem.ItemRarity.Rare, 25);
                                    ScreenManager.AddScreen(splash, ControllingPlayer);
                                    break;
                                case ChestSlotIcon.Treasure:
                                    splash.Initialise(winTreasureTexture, true);
                                    Player.PlayerOne.Collect(TreasureItem.ItemRarity.Rare, 100);
                                    ScreenManager.AddScreen(splash, ControllingPlayer);
                                    break;
                                case ChestSlotIcon.LifeX2:
                                    splash.Initialise(winHeartX2Texture, true);
                                    Player.PlayerOne.Collect(PickupType.Heart);
                                    Player.PlayerOne.Collect(PickupType.Heart);
                                    ScreenManager.AddScreen(splash, ControllingPlayer);
                                    break;
                                case ChestSlotIcon.InstaKills:
                                    splash.Initialise(winInstaKillsTexture, true);
                                    Player.PlayerOne.EnableRage();
                                    ScreenManager.AddScreen(splash, ControllingPlayer);
                                    break;
                                case ChestSlotIcon.Lucky:
                                    splash.Initialise(winLuckyTexture, true);
                                    Player.PlayerOne.EnableLucky();
                                    ScreenManager.AddScreen(splash, ControllingPlayer);
                                    break;
                                case ChestSlotIcon.Heartbreaker:
                                    Player.PlayerOne.Collect(PickupType.Heartbreaker);
                                    ChestSlotReel.Icons.Remove(ChestSlotIcon.Heartbreaker);
                                    break;
                                case ChestSlotIcon.Toasty:
                                    Player.PlayerOne.Collect(PickupType.Toasty);
                                    ChestSlotReel.Icons.Remove(ChestSlotIcon.Toasty);
                                    break;
                                case ChestSlotIcon.Kaboom:
                                    Player.PlayerOne.Collect(PickupType.Kaboom);
                                    ChestSlotReel.Icons.Remove(ChestSlotIcon.Kaboom);
                                    break;
                                case ChestSlotIcon.Scatter:
                                    Player.PlayerOne.Collect(PickupType.Scatter);
                                    ChestSlotReel.Icons.Remove(ChestSlotIcon.Scatter);
                                    break;
                                case ChestSlotIcon.Dash:
                                    Player.PlayerOne.Collect(PickupType.Dash);
                                    ChestSlotReel.Icons.Remove(ChestSlotIcon.Dash);
                                    break;
                                case ChestSlotIcon.Fireproof:
                                    Player.PlayerOne.Collect(PickupType.Fireproof);
                                    ChestSlotReel.Icons.Remove(ChestSlotIcon.Fireproof);
                                    break;
                                case ChestSlotIcon.IronGrip:
                                    Player.PlayerOne.Collect(PickupType.IronGrip);
                                    ChestSlotReel.Icons.Remove(ChestSlotIcon.IronGrip);
                                    break;
                            }

                            // Set after any three-way match so the payout happens once per spin;
                            // it is cleared when the next spin starts.
                            splashShown = true;
                        }

                        // Proceeds only when the manager holds exactly two screens; pushing the
                        // splash raises the count, so the next step waits until the splash has
                        // gone.
                        if (ScreenManager.GetScreens().Length == 2)
                        {
                            time += gameTime.ElapsedGameTime;
                            if (time.TotalSeconds >= 0.5)
                            {
                                time = TimeSpan.Zero;

                                // Counts off the finished spin: with 2 chances, the first spin
                                // leaves 1 and spins again, and the second leaves 0 and exits.
                                --spins;
                                if (spins > 0)
                                {
                                    firstSpin = false;
                                    this.SpinReels();
                                    this.splashShown = false;
                                }
                                else
                                {
                                    ExitScreen();
                                }
                            }
                        }
                    }
                }
            }
        }

        public override void HandleInput(XN.XNInput input)
        {
            PlayerIndex playerIndex;
            // Accepts A only during the selector phase.
            if (!announce && selectSpins && input.IsNewButtonPress(Buttons.A, Player.PlayerOne.PlayerIndex, out playerIndex))
            {
                selectSpins = false;
                // Drops spins from one above the highlighted label to the label's value, so a
                // highlighted "2" (spins 3) gives 2 spins, and the same index now marks the chosen
                // label in gold.
                --spins;
                spinText[spins].Colour = Color.Gold;
                spinsSelected = true;
            }
        }

        /// <summary>
        /// Restarts the staggered 500/1000/1500 ms stop timers along with the reels; the first spin
        /// and each repeat both go through here.
        /// </summary>
        private void SpinReels()
        {
            reel1Time = new TimeSpan(0, 0, 0, 0, 500);
            reel2Time = new TimeSpan(0, 0, 0, 0, 1000);
            reel3Time = new TimeSpan(0, 0, 0, 0, 1500);

            reel1.Spin();
            reel2.Spin();
            reel3.Spin();
        }

        public override void Draw(GameTime gameTime)
        {
            // Darkens the screens beneath, with the fade amount capped at 175 however far
            // TransitionAlpha rises.
            ScreenManager.FadeBackBufferToBlack((int)MathHelper.Min(TransitionAlpha, 175f));

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // PointClamp sampling keeps scaled sprites, such as the 2x4 selector labels,
            // sharp-edged.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

            // The title fades with the transition because TransitionAlpha is used for every
            // channel.
            title.Colour = new Color((int)TransitionAlpha, (int)TransitionAlpha, (int)TransitionAlpha, (int)TransitionAlpha);
            title.Draw(spriteBatch);

            reel1.Draw(gameTime.ElapsedGameTime, spriteBatch);
            reel2.Draw(gameTime.ElapsedGameTime, spriteBatch);
            reel3.Draw(gameTime.ElapsedGameTime, spriteBatch);

            // The selector and its prompt show only while choosing and during the gold pause.
            if (selectSpins || spinsSelected)
            {
                spinsText.Draw(spriteBatch);

                for (int s = 0; s < 4; s++)
                {
                    spinText[s].Draw(spriteBatch);
                }
                stopText.Draw(spriteBatch);
            }

            spriteBatch.End();
        }
    }
}
