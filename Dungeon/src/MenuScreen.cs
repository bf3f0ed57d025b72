/*
 * MenuScreen is a base for vertical menus. Subclasses fill MenuEntries, and HandleInput moves a
 * wrapping selection with up and down. Select and cancel go to virtual hooks, and Update and Draw
 * lay the entries downward from a start point under a centred title. MainMenuScreen adds an
 * animated title sequence driven by three phase flags. While appear is set, the spikes, logo and
 * player slide in; delayPlay covers the gunshot after PLAY; while play is set, the player is hit,
 * blood and gibs fly and the camera zooms before gameplay loads. Update advances the shake, flash,
 * gun, gib and particle state that Draw reads, and menu input and drawing are held back while any
 * phase runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using XN;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;

namespace Dungeon
{
    abstract class MenuScreen : XNScreen
    {
        #region Menu Entries
        /// <summary>
        /// Exposed as an IList so subclasses can add entries; selectedEntry indexes into the same
        /// list.
        /// </summary>
        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }
        List<MenuEntry> menuEntries = new List<MenuEntry>();

        /// <summary>
        /// Index of the highlighted entry, kept within 0 to Count - 1 by the wrapping in
        /// HandleInput.
        /// </summary>
        int selectedEntry = 0;
        #endregion
        #region Sounds
        SoundEffect highlightSound;
        SoundEffect selectSound;
        SoundEffect exitSound;
        #endregion
        #region Graphics
        private string menuTitle;
        private XNSprite highlight;
        #endregion
        #region Positions
        /// <summary>
        /// Default pixel positions; subclasses can move them through the properties below, as
        /// MainMenuScreen does for the entries.
        /// </summary>
        Vector2 titlePosition = new Vector2(1050, 80);
        Vector2 menuEntriesStartPosition = new Vector2(1050, 150);

        public Vector2 TitlePosition
        {
            get { return titlePosition; }
            set { titlePosition = value; }
        }

        public Vector2 MenuEntriesStartPosition
        {
            get { return menuEntriesStartPosition; }
            set { menuEntriesStartPosition = value; }
        }
        #endregion

        /// <summary>
        /// Both transitions take half a second.
        /// </summary>
        public MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// The sounds and highlight sprite loaded here are used by HandleInput and Draw, so
        /// LoadContent must run before either.
        /// </summary>
        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            highlightSound = content.Load<SoundEffect>("Sounds/MenuHighlight");
            selectSound = content.Load<SoundEffect>("Sounds/MenuSelect");
            exitSound = content.Load<SoundEffect>("Sounds/MenuExit");
            highlight = new XNSprite(content.Load<Texture2D>("Menu/selection"));

            base.LoadContent();
        }
        public override void HandleInput(XNInput input)
        {
            // No input is handled unless the screen is Active.
            if (ScreenState == XNScreenState.Active)
            {
                PlayerIndex playerIndex;
                // Selecting needs at least one entry, and moving needs two, while cancel below
                // works even on an empty menu.
                if (menuEntries.Count > 0)
                {
                    // Move to the previous menu entry?
                    if (menuEntries.Count > 1)
                    {
                        if (input.IsMenuUp(ControllingPlayer))
                        {
                            selectedEntry--;

                            // Wraps around: with three entries, up from 0 gives -1 and becomes 2,
                            // and down from 2 gives 3 and becomes 0.
                            if (selectedEntry < 0)
                                selectedEntry = menuEntries.Count - 1;

                            OnHighlightEntry(selectedEntry);
                            // Plays at volume 0.4, pitched slightly up when moving up and slightly
                            // down when moving down.
                            highlightSound.Play(0.4f, 0.1f, 0.0f);
                        }

                        // Move to the next menu entry?
                        if (input.IsMenuDown(ControllingPlayer))
                        {
                            selectedEntry++;

                            if (selectedEntry >= menuEntries.Count)
                                selectedEntry = 0;

                            OnHighlightEntry(selectedEntry);
                            highlightSound.Play(0.4f, -0.1f, 0.0f);
                        }
                    }

                    // Accept or cancel the menu?
                    if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
                    {
                        OnSelectEntry(selectedEntry, playerIndex);
                    }
                }

                if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
                    OnCancel(playerIndex);
            }
        }

        /// <summary>
        /// The base version forwards the highlight to the entry at selectedEntry; overrides can
        /// change this.
        /// </summary>
        protected virtual void OnHighlightEntry(int entryIndex)
        {
            if (menuEntries.Count > 0)
                menuEntries[selectedEntry].OnHighlightEntry();
        }

        /// <summary>
        /// The select sound plays before the entry count is checked.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            selectSound.Play(0.4f, 0.0f, 0.0f);

            if (menuEntries.Count > 0)
                menuEntries[selectedEntry].OnSelectEntry(playerIndex);
        }

        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            exitSound.Play(0.4f, 0.0f, 0.0f);

            ExitScreen();
        }

        /// <summary>
        /// Has the (object, PlayerIndexEventArgs) shape of the Selected handlers wired below, so
        /// cancel can be attached to a menu entry's event.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }

        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, screenHasFocus, coveredByOtherScreen);

            for (int i = 0; i < menuEntries.Count; i++)
            {
                // An entry counts as selected only while IsActive is true, so an inactive screen
                // shows no selection.
                bool isSelected = IsActive && (i == selectedEntry);
                menuEntries[i].Update(this, isSelected, gameTime);
            }
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Fonts["menufont"];
            Vector2 position = menuEntriesStartPosition;

            // PointClamp samples the nearest texel, which keeps scaled pixel art sharp.
            spriteBatch.Begin(SpriteSortMode.Deferred,
                              BlendState.AlphaBlend,
                              SamplerState.PointClamp,
                              DepthStencilState.None,
                              RasterizerState.CullNone);

            // Draw each menu entry in turn.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                bool isSelected = IsActive && (i == selectedEntry);

                // The highlight goes behind the selected entry only when there is more than one
                // entry to choose between.
                if (isSelected && menuEntries.Count > 1)
                {
                    highlight.Position = position;
                    highlight.Draw(spriteBatch);
                }

                menuEntry.Position = position;
                menuEntry.Draw(isSelected, gameTime);

                // Each entry steps down by 1.3 times its height; for example, a 40-pixel entry
                // puts the next one 52 pixels lower.
                position.Y += menuEntry.Height() * 1.3f;
            }

            // Half the measured size as origin centres the title on titlePosition.
            Vector2 origin = font.MeasureString(menuTitle) / 2;

            // The title fades in and out with the screen's transition.
            Color colour = new Color((int)TransitionAlpha, (int)TransitionAlpha, (int)TransitionAlpha, (int)TransitionAlpha);

            float scale = 1f;

            // Draw the menu title.

            spriteBatch.DrawString(font, menuTitle, titlePosition, colour, 0,
                                   origin, scale, SpriteEffects.None, 0);

            spriteBatch.End();
        }
    }

    /// <summary>
    /// The main menu screen is the first thing displayed when the game starts up.
    /// </summary>
    class MainMenuScreen : MenuScreen
    {
        #region Graphics
        XNScrollingLayer sky;
        XNSprite spikes;
        XNSprite logo;
        XNTextE buy;
        XNTextE back;
        XNTextE copyright;
        XNSprite torso;
        XNSprite torsoFlinch;
        XNSprite armGun;
        XNSprite head;
        XNSprite torsoHit;
        XNSprite blast;
        XNSprite arrow;
        List<Texture2D> gibTextures;
        /// <summary>
        /// A fixed pool of 100 gibs, reused rather than allocated during the sequence.
        /// </summary>
        XNPool<Gib> gibs;
        Vector2 defaultGun;
        Vector2 shootGun;
        /// <summary>
        /// shoot starts the countdown to the hit; shot switches the torso to its flinch pose.
        /// </summary>
        bool shoot;
        bool shot;
        Vector2 fromPoint;
        Vector2 toPoint;
        /// <summary>
        /// Progress of the head's flight, from 0 to 1.
        /// </summary>
        float amount;
        TimeSpan shootTime;
        TimeSpan shootPause;
        bool shake;
        TimeSpan shakeTime;
        float shakeAmount;
        bool flash;
        Color flashColour;
        float flashAmount;
        float blastAmount;
        XNParticleSystem blood;
        /// <summary>
        /// Phase flags read by HandleInput and Draw: appear, then delayPlay after PLAY, then play
        /// until gameplay loads.
        /// </summary>
        bool play;
        bool delayPlay;
        TimeSpan delayTime;
        TimeSpan fadeTime;
        PlayerIndex playerIndex;
        XNCamera2D camera;
        float zoom;

        Texture2D blank;
        #endregion
        #region Transition
        bool appear;
        TimeSpan appearTime;

        /// <summary>
        /// Each tween runs from 0 to 1 and drives one SmoothStep slide in Update.
        /// </summary>
        float spikesTween;
        float playerTween;
        float logoTween;
        Vector2 spikesStart;
        Vector2 spikesEnd;
        Vector2 logoStart;
        Vector2 logoEnd;
        Vector2 playerStart;
        Vector2 playerEnd;
        #endregion
        #region Sounds
        SoundEffect gunshotSound;
        SoundEffect slamSound;
        SoundEffect shingSound;
        SoundEffect shotSound;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public MainMenuScreen()
            : base("")
        {
            // No screen transition; the intro animation takes its place.
            TransitionOnTime = TimeSpan.Zero;
            TransitionOffTime = TimeSpan.Zero;
        }
        public override void Initialise()
        {
            buy = new XNTextE("[Y] BUY", new Vector2(0), new Vector2(0.7f), Color.White, XNTextAlignment.Left);

            back = new XNTextE("[B] Back", new Vector2(0), new Vector2(0.7f), Color.White, XNTextAlignment.Left);

            copyright = new XNTextE("(C)2012 valvonia. All rights reserved.", new Vector2(0), new Vector2(0.5f), Color.Gray, XNTextAlignment.Centered);

            // The entries start 5 pixels above the safe area's centre.
            MenuEntriesStartPosition = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y - 5);

            MenuEntry play = new MenuEntry("PLAY", this);
            MenuEntry mayhem = new MenuEntry("Mayhem", this);
            MenuEntry credits = new MenuEntry("Info", this);

            play.Scale = new Vector2(1);
            mayhem.Scale = new Vector2(0.7f);
            credits.Scale = new Vector2(0.7f);

            // Hook up menu event handlers.
            play.Selected += PlayMenuEntrySelected;
            mayhem.Selected += MayhemMenuEntrySelected;
            credits.Selected += CreditsMenuEntrySelected;

            // Add entries to the menu.
            MenuEntries.Add(play);
            MenuEntries.Add(mayhem);
            MenuEntries.Add(credits);

            buy.Position = new Vector2(ScreenManager.SafeArea.Right - 380, ScreenManager.SafeArea.Bottom - 65);
            back.Position = new Vector2(ScreenManager.SafeArea.Right - 205, ScreenManager.SafeArea.Bottom - 65);
            copyright.Position = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Bottom -5);

            camera = new XNCamera2D();
            camera.Position = GlobalVariables.ScreenCentre;

            // Resetting appear and the tweens replays the intro each time Initialise runs, and
            // input stays blocked until it ends.
            appear = true;
            spikesTween = 0;
            logoTween = 0;
            playerTween = 0;

            XNMusic.Instance.Stop(true);

            base.Initialise();
        }

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;

            // The same sky texture is added twice to the layer, which scrolls downward.
            sky = new XNScrollingLayer(ScreenManager.GraphicsDevice.Viewport);
            sky.AddSprite(new XNSprite(content.Load<Texture2D>("Menu/sky")));
            sky.AddSprite(new XNSprite(content.Load<Texture2D>("Menu/sky")));
            sky.Initialise(XNScrollingLayer.ScrollDirection.Down, true);

            // The spikes rise from 500 pixels below the centre to the centre.
            spikesStart = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y + 500);
            spikesEnd = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Center.Y);
            spikes = new XNSprite(content.Load<Texture2D>("Menu/bg2"), spikesStart);

            // The logo drops from y = -150, above the screen, to 135 pixels below the safe area's
            // top.
            logoStart = new Vector2(ScreenManager.SafeArea.Center.X, -150);
            logoEnd = new Vector2(ScreenManager.SafeArea.Center.X, ScreenManager.SafeArea.Top + 135);
            logo = new XNSprite(content.Load<Texture2D>("Logos/title"));
            logo.Position = logoStart;

            // The player: a torso (three poses), an arm with the gun and a head, layered on one spot
            playerStart = new Vector2(-700, 550);
            playerEnd = new Vector2(200, 550);
            torso = new XNSprite(content.Load<Texture2D>("Menu/torso"));
            torsoFlinch = new XNSprite(content.Load<Texture2D>("Menu/torsoflinch"));
            torsoHit = new XNSprite(content.Load<Texture2D>("Menu/torsohit"));
            armGun = new XNSprite(content.Load<Texture2D>("Menu/armgun"));
            head = new XNSprite(content.Load<Texture2D>("Menu/head"));
            arrow = new XNSprite(content.Load<Texture2D>("Menu/arrow"));
            blast = new XNSprite(content.Load<Texture2D>("Menu/blast"));
            // All player parts share one position and an 8x scale; the blast stays transparent
            // until the gun fires.
            foreach (XNSprite sprite in new XNSprite[] { torso, torsoFlinch, torsoHit, armGun, head, arrow, blast })
            {
                sprite.Position = playerStart;
                sprite.Scale = new Vector2(8);
            }
            blast.Colour = Color.Transparent;

            // The gun rests on the player and kicks back when it fires
            defaultGun = playerEnd;
            // The kicked-back gun sits at playerEnd plus (-30, -15), so with playerEnd at (200,
            // 550) it is at (170, 535).
            shootGun = playerEnd + new Vector2(-30, -15);

            gibTextures = new List<Texture2D>();
            // i runs from 1 to 4, loading four gib textures.
            for (int i = 1; i < 5; i++)
            {
                gibTextures.Add(content.Load<Texture2D>("Gibs/Red/red" + i.ToString()));
            }
            gibs = new XNPool<Gib>(100);

            blood = new ParticleMenuBlood(content.Load<Texture2D>("Particles/trail"), 100);

            blank = content.Load<Texture2D>("blank");

            gunshotSound = content.Load<SoundEffect>("Player/Sounds/gunshot");
            slamSound = content.Load<SoundEffect>("Sounds/slam");
            shingSound = content.Load<SoundEffect>("Sounds/shing");
            shotSound = content.Load<SoundEffect>("Sounds/menushot");

            // Gap between the gunshot and the hit.
            shootPause = TimeSpan.FromSeconds(0.6);

            base.LoadContent();
        }

        /// <summary>
        /// Event handler for when the Play Game menu entry is selected.
        /// </summary>
        void PlayMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Stored for the rumble calls and the gameplay load later in the sequence.
            playerIndex = e.PlayerIndex;
            Play();
        }

        /// <summary>
        /// Event handler for when the Mayhem menu entry is selected.
        /// </summary>
        void MayhemMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, e.PlayerIndex, new MayhemMenuScreen());
        }

        /// <summary>
        /// Event handler for when the Credits menu entry is selected.
        /// </summary>
        void CreditsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new Credits1Screen(), e.PlayerIndex);
        }

        /// <summary>
        /// When the user cancels the main menu, go back to the press start screen.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Loads the press-start screen with no controlling player.
            LoadingScreen.Load(ScreenManager, null, new PressStartMenuScreen());
        }
        public override void HandleInput(XNInput input)
        {
            // Menu input, including cancel and buy, is ignored while any phase of the animation
            // runs.
            if (!play && !delayPlay && !appear)
            {
                base.HandleInput(input);

                PlayerIndex index;

                // Y opens the buy screen only in trial mode.
                if (input.IsNewButtonPress(Buttons.Y, ControllingPlayer, out index))
                {
                    if (Guide.IsTrialMode)
                        LoadingScreen.Load(ScreenManager, ControllingPlayer, new BuyScreen1());
                }
            }
        }
        /// <summary>
        /// Only starts the sequence; Update drives the rest from delayPlay.
        /// </summary>
        void Play()
        {
            delayPlay = true;
            shingSound.Play(1, -0.5f, -1);
            XNMusic.Instance.Stop(true);
        }
        /// <summary>
        /// The title appears (spikes, logo and player slide in), then the menu waits. After PLAY the player
        /// fires the gun, is hit (head, arrow, blood and gibs fly) and the story game is loaded.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            TimeSpan elapsed = gameTime.ElapsedGameTime;
            float seconds = (float)elapsed.TotalSeconds;

            sky.Update(gameTime, 50, -1);

            // After a 0.5 s wait, the three slides run one after another at 3 per second, about a
            // third of a second each; at 60 updates a second a step is about 0.05, so 20 updates
            // per slide.
            if (appear)
            {
                appearTime += elapsed;

                if (appearTime.TotalSeconds >= 0.5)
                {
                    if (spikesTween < 1)
                    {
                        // Advance is true only on the step that reaches 1, so each slam sound and
                        // shake happens once.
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
                    else if (playerTween < 1)
                    {
                        if (Advance(ref playerTween, 3 * seconds))
                        {
                            shingSound.Play();
                        }
                        Vector2 position = Vector2.SmoothStep(playerStart, playerEnd, playerTween);
                        // Only the torso poses, arm and head follow the slide; the arrow is placed
                        // later from the head, and the blast from the arm.
                        torso.Position = torsoFlinch.Position = torsoHit.Position = armGun.Position = head.Position = position;
                    }
                    else
                    {
                        // When all three slides are done, the menu music starts and HandleInput
                        // starts taking input.
                        appear = false;
                        XNMusic.Instance.Play("menu");
                    }
                }
            }
            else if (delayPlay)
            {
                // The gun fires 0.5 s after PLAY, then the hit comes shootPause later.
                if (!shoot)
                {
                    // A moment after PLAY, the gun fires
                    delayTime += elapsed;
                    if (delayTime.TotalSeconds >= 0.5)
                    {
                        shoot = true;
                        shot = true;
                        shootTime = TimeSpan.Zero;
                        gunshotSound.Play();
                        armGun.Position = shootGun;
                        blastAmount = 1;
                        Shake(0.3f, 10);
                        flash = true;
                        flashAmount = 0;
                        XNInput.Rumble(playerIndex, TimeSpan.FromSeconds(0.3), 1);
                    }
                }
                else
                {
                    // Then the player is hit
                    shootTime += elapsed;
                    // The hit ends delayPlay and starts play, and the head flies from the torso
                    // towards a point 300 left and 700 up.
                    if (shootTime >= shootPause)
                    {
                        delayPlay = false;
                        play = true;
                        shotSound.Play();
                        Shake(0.5f, 15);
                        XNInput.Rumble(playerIndex, TimeSpan.FromSeconds(0.5), 1);

                        fromPoint = torso.Position;
                        toPoint = torso.Position + new Vector2(-300, -700);
                        amount = 0;

                        // Up to 30 gibs, fewer if the pool runs out, thrown at angles between
                        // -pi/2 and pi/2.
                        for (int i = 0; i < 30 && gibs.AvailableCount > 0; i++)
                        {
                            gibs.Get().Item.Initialise(gibTextures[XNMath.Random.Next(gibTextures.Count)], fromPoint, -MathHelper.PiOver2, MathHelper.PiOver2);
                        }
                    }
                }
            }
            else if (play)
            {
                // The head flies off with the arrow in it, the neck bleeds and the camera closes in
                amount = MathHelper.Min(amount + 1.5f * seconds, 1);
                // At 1.5 per second, amount reaches 1 after about 0.67 s, and the head keeps
                // spinning at 10 radians per second after landing.
                head.Position = Vector2.Lerp(fromPoint, toPoint, amount);
                head.Rotation -= 10 * seconds;
                arrow.Position = head.Position;
                arrow.Rotation = head.Rotation;

                // Blood sprays from the neck only while the head is still in flight.
                if (amount < 1)
                {
                    blood.Add(fromPoint, -MathHelper.PiOver4, MathHelper.PiOver4);
                }

                // Zoom grows 0.2 per second, so the camera reaches about 1.5 when the load starts
                // at 2.5 s.
                zoom += 0.2f * seconds;
                camera.Zoom = 1 + zoom;
                // Moves 2 × seconds of the remaining distance towards the torso each update,
                // easing in.
                camera.Position = Vector2.Lerp(camera.Position, torso.Position, 2 * seconds);

                fadeTime += elapsed;
                // Returns at once after starting the load, so nothing else is updated in that
                // frame.
                if (fadeTime.TotalSeconds >= 2.5)
                {
                    LoadingScreen.Load(ScreenManager, playerIndex, new GameplayScreen(false));
                    return;
                }
            }

            // The gun settles back after its kick, and the blast fades
            if (!appear)
            {
                // Skipped during appear so it doesn't fight the slide; afterwards the gun moves 10
                // × seconds of the way back to rest each update, capped at the full distance.
                armGun.Position = Vector2.Lerp(armGun.Position, defaultGun, MathHelper.Min(10 * seconds, 1));
            }
            // Fades the blast from 1 to 0 in a quarter second.
            blastAmount = MathHelper.Max(blastAmount - 4 * seconds, 0);
            blast.Colour = Color.White * blastAmount;
            // Keeps the blast at the arm's x plus half the arm's width.
            blast.Position = new Vector2(armGun.Position.X + armGun.Width / 2, armGun.Position.Y);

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
                // Goes from white to transparent over a quarter second.
                flashAmount += 4 * seconds;
                flashColour = Color.Lerp(Color.White, Color.Transparent, flashAmount);
                if (flashAmount >= 1)
                {
                    flash = false;
                }
            }

            // Stopped gibs are only flagged here, then returned in one pass after the loop rather
            // than while ActiveNodes is being walked.
            foreach (XNPool<Gib>.Node node in gibs.ActiveNodes)
            {
                node.Item.Update(elapsed);
                if (node.Item.Stopped)
                {
                    gibs.FlagForReturn(node);
                }
            }
            gibs.ReturnAllFlagged();

            blood.Update(elapsed);
        }

        /// <summary>
        /// Moves a tween towards 1; true on the step that reaches it.
        /// </summary>
        static bool Advance(ref float tween, float step)
        {
            // Min returns exactly 1 once the sum passes it, so the equality test below holds on
            // that step.
            tween = MathHelper.Min(tween + step, 1);
            return tween == 1;
        }

        /// <summary>
        /// A new call replaces any shake already running.
        /// </summary>
        void Shake(float seconds, float amount)
        {
            shake = true;
            shakeTime = TimeSpan.FromSeconds(seconds);
            shakeAmount = amount;
        }
        public override void UnloadContent()
        {
            // Saves the live entries before the screen's content is unloaded.
            DataManager.SaveLiveEntries();

            base.UnloadContent();
        }
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // While shaking, each frame adds a random offset between -shakeAmount and shakeAmount
            // on both axes after the camera transform.
            if (shake)
            {
                Matrix m = Matrix.CreateTranslation(new Vector3((float)(XNMath.Random.NextDouble() * shakeAmount * 2 - shakeAmount), (float)(XNMath.Random.NextDouble() * shakeAmount * 2 - shakeAmount), 0));
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, camera.GetTransformation(ScreenManager.GraphicsDevice) * m);
            }
            else
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, camera.GetTransformation(ScreenManager.GraphicsDevice));
            }

            sky.Draw(spriteBatch);

            spikes.Draw(spriteBatch);

            blood.Draw(spriteBatch);

            // Before the hit, the torso shows the flinch pose once the gun has fired.
            if (!play)
            {
                if (shot) torsoFlinch.Draw(spriteBatch);

                else torso.Draw(spriteBatch);

                // The logo and prompts show only when this is the only screen and PLAY hasn't been
                // pressed, so a screen added on top, such as the credits, hides them.
                if (ScreenManager.GetScreens().Length == 1 && !delayPlay)
                {
                    logo.Draw(spriteBatch);

                    if (!appear)
                    {
                        if (Guide.IsTrialMode)
                            buy.Draw(spriteBatch);

                        back.Draw(spriteBatch);
                        copyright.Draw(spriteBatch);
                    }
                }
            }
            else
            {
                // After the hit, the arrow, flying head and hit torso replace the standing pose.
                arrow.Draw(spriteBatch);

                head.Draw(spriteBatch);

                torsoHit.Draw(spriteBatch);
            }

            armGun.Draw(spriteBatch);

            blast.Draw(spriteBatch);

            foreach (XNPool<Gib>.Node node in gibs.ActiveNodes)
            {
                node.Item.Draw(spriteBatch);
            }

            spriteBatch.End();

            // The base menu draws only while no phase runs and no other screen is open.
            if (!play && !appear && !delayPlay && ScreenManager.GetScreens().Length == 1)
                base.Draw(gameTime);

            if (flash)
            {
                // A separate batch without the camera transform lets the flash cover the whole
                // screen whatever the zoom or shake.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

                spriteBatch.Draw(blank, new Rectangle(0, 0, GlobalVariables.ScreenWidth, GlobalVariables.ScreenHeight), flashColour);

                spriteBatch.End();
            }
        }

        /// <summary>
        /// A sprite thrown with random size, colour, angle and speed that falls until it passes
        /// below y = 750.
        /// </summary>
        private class Gib : XNSprite
        {
            Vector2 direction;
            float velocity;
            public bool Stopped = false;

            public void Initialise(Texture2D texture, Vector2 position, float minAngle, float maxAngle)
            {
                base.Initialise(texture);

                Position = position;
                // Random scale between 5 and 30.
                Scale = new Vector2(XNMath.RandomBetween(5, 30));
                Colour = XNHelper.RandomColour(Color.Black, Color.White);

                direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(minAngle, maxAngle));

                // Even odds of a fast throw (30–50) or a slow one (10–30).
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
                    // Moves by direction × velocity each update; the direction's Y grows by 2 ×
                    // seconds, bending the path downward.
                    Position += direction * velocity;

                    direction = new Vector2(direction.X, direction.Y + 2 * (float)elapsed.TotalSeconds);

                    Rotation += velocity * 0.01f;

                    // Speed drops each update but never below 5.
                    velocity = MathHelper.Max(velocity - 0.005f * elapsed.Milliseconds, 5);

                    // Once marked Stopped, the gib is returned to the pool by
                    // MainMenuScreen.Update.
                    if (Position.Y > 750)
                    {
                        Stopped = true;
                    }
                }
            }
        }
    }
}
