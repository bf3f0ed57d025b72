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
        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }
        List<MenuEntry> menuEntries = new List<MenuEntry>();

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

        public MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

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
            if (ScreenState == XNScreenState.Active)
            {
                PlayerIndex playerIndex;
                if (menuEntries.Count > 0)
                {
                    // Move to the previous menu entry?
                    if (menuEntries.Count > 1)
                    {
                        if (input.IsMenuUp(ControllingPlayer))
                        {
                            selectedEntry--;

                            if (selectedEntry < 0)
                                selectedEntry = menuEntries.Count - 1;

                            OnHighlightEntry(selectedEntry);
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

        protected virtual void OnHighlightEntry(int entryIndex)
        {
            if (menuEntries.Count > 0)
                menuEntries[selectedEntry].OnHighlightEntry();
        }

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

                if (isSelected && menuEntries.Count > 1)
                {
                    highlight.Position = position;
                    highlight.Draw(spriteBatch);
                }

                menuEntry.Position = position;
                menuEntry.Draw(isSelected, gameTime);

                position.Y += menuEntry.Height() * 1.3f;
            }

            Vector2 origin = font.MeasureString(menuTitle) / 2;

            Color colour = new Color((int)TransitionAlpha, (int)TransitionAlpha, (int)TransitionAlpha, (int)TransitionAlpha);

            float scale = 1f;

            Vector2 position2 = titlePosition;

            // Draw the menu title.

            spriteBatch.DrawString(font, menuTitle, position2, colour, 0,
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
        XNPool<Gib> gibs;
        Vector2 defaultGun;
        Vector2 shootGun;
        bool shoot;
        bool shot;
        Vector2 fromPoint;
        Vector2 toPoint;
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
            TransitionOnTime = TimeSpan.Zero;
            TransitionOffTime = TimeSpan.Zero;
        }
        public override void Initialise()
        {
            buy = new XNTextE("[Y] BUY", new Vector2(0), new Vector2(0.7f), Color.White, XNTextAlignment.Left);

            back = new XNTextE("[B] Back", new Vector2(0), new Vector2(0.7f), Color.White, XNTextAlignment.Left);

            copyright = new XNTextE("(C)2012 valvonia. All rights reserved.", new Vector2(0), new Vector2(0.5f), Color.Gray, XNTextAlignment.Centered);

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
            camera.Position = new Vector2(640, 360);

            appear = true;
            spikesTween = 0;
            logoTween = 0;
            playerTween = 0;

            XNMusic.Instance.Stop(true);

            base.Initialise();
        }

        /// <summary>
        /// Event handler for when the Play Game menu entry is selected.
        /// </summary>
        void PlayMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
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
            LoadingScreen.Load(ScreenManager, null, new PressStartMenuScreen());
        }
        public override void HandleInput(XNInput input)
        {
            if (!play && !delayPlay && !appear)
            {
                base.HandleInput(input);

                PlayerIndex index;

                if (input.IsNewButtonPress(Buttons.Y, ControllingPlayer, out index))
                {
                    if (Guide.IsTrialMode)
                        LoadingScreen.Load(ScreenManager, ControllingPlayer, new BuyScreen1());
                }
            }
        }
        void Play()
        {
            delayPlay = true;
            shingSound.Play(1, -0.5f, -1);
            XNMusic.Instance.Stop(true);
        }
        public override void UnloadContent()
        {
            DataManager.SaveLiveEntries();

            base.UnloadContent();
        }
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            if (shake)
            {
                Matrix m = Matrix.CreateTranslation(new Vector3((float)(XNMath.Random.NextDouble() * shakeAmount * 2 - 5), (float)(XNMath.Random.NextDouble() * shakeAmount * 2 - 5), 0));
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, camera.GetTransformation(ScreenManager.GraphicsDevice) + m);
            }
            else
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, camera.GetTransformation(ScreenManager.GraphicsDevice));
            }

            sky.Draw(spriteBatch);

            spikes.Draw(spriteBatch);

            blood.Draw(spriteBatch);

            if (!play)
            {
                if (shot) torsoFlinch.Draw(spriteBatch);

                else torso.Draw(spriteBatch);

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

            if (!play && !appear && !delayPlay && ScreenManager.GetScreens().Length == 1)
                base.Draw(gameTime);

            if (flash)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

                spriteBatch.Draw(blank, new Rectangle(0, 0, 1280, 720), flashColour);

                spriteBatch.End();
            }
        }

        private class Gib : XNSprite
        {
            Vector2 direction;
            float velocity;
            public bool Stopped = false;

            public void Initialise(Texture2D texture, Vector2 position, float minAngle, float maxAngle)
            {
                base.Initialise(texture);

                Position = position;
                Scale = new Vector2(XNMath.RandomBetween(5, 30));
                Colour = XNHelper.RandomColour(Color.Black, Color.White);

                direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(minAngle, maxAngle));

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
                    Position += direction * velocity;

                    direction = new Vector2(direction.X, direction.Y + 2 * (float)elapsed.TotalSeconds);

                    Rotation += velocity * 0.01f;

                    velocity = MathHelper.Max(velocity - 0.005f * elapsed.Milliseconds, 5);

                    if (Position.Y > 750)
                    {
                        Stopped = true;
                    }
                }
            }
        }
    }
}
