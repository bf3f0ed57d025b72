/*
 * Shows the Mayhem high-score table ten entries per page over a scrolling sky, letting the player
 * page through up to 100 pages, filter to friends, return to the top or jump to their own entry.
 * page holds the shown entries and pageIndex the current page. Every input that changes either
 * refills page from DataManager.Scores, using the filtered list when friendsOnly is set, and Draw
 * reads only these fields. Initialise fills the first page and records whether the active gamer
 * has an entry, which decides whether [X] is shown and works.
 */
#region Using Statements
using System;
using XN;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using System.Globalization;
#endregion

namespace Dungeon
{
    class HighScoresMenuScreen : MenuScreen
    {
        #region Fields

        ContentManager content;

        Texture2D background;
        XNScrollingLayer sky;

        XNAnimatedSprite upArrow, downArrow;
        XNSprite line, highlight;

        XNTextE mine, friends, top, back;
        XNTextE rank, tag, score;

        /// <summary>
        /// Ten slots filled by DataManager.Scores for the current page; a null slot is drawn as a
        /// numbered row with no name or score.
        /// </summary>
        private TopScoreEntry[] page;
        /// <summary>
        /// Zero-based page number, kept between 0 and 99 by the up and down handlers.
        /// </summary>
        private int pageIndex;

        /// <summary>
        /// Set once in Initialise from the full list only; it is not recomputed when the friends
        /// filter changes.
        /// </summary>
        bool gamerHasEntry;
        /// <summary>
        /// While set, every refill uses the filtered list with the active gamer.
        /// </summary>
        bool friendsOnly;

        #endregion

        #region Initialisation

        /// <summary>
        /// Constructs the high scores screen.
        /// </summary>
        public HighScoresMenuScreen()
            : base("Mayhem Champions")
        {
            TransitionOnTime = TimeSpan.Zero;
            TransitionOffTime = TimeSpan.Zero;
        }

        public override void Initialise()
        {
            // Create texts.
            mine = new XNTextE("[X] My Score", new Vector2(ScreenManager.SafeArea.Right - 950, ScreenManager.SafeArea.Bottom - 15), new Vector2(0.8f), Color.White);
            friends = new XNTextE("[A] Friends", new Vector2(ScreenManager.SafeArea.Right - 670, ScreenManager.SafeArea.Bottom - 15), new Vector2(0.8f), Color.White);
            top = new XNTextE("[Y] Top", new Vector2(ScreenManager.SafeArea.Right - 430, ScreenManager.SafeArea.Bottom - 15), new Vector2(0.8f), Color.White);
            back = new XNTextE("[B] Back", new Vector2(ScreenManager.SafeArea.Right - 250, ScreenManager.SafeArea.Bottom - 15), new Vector2(0.8f), Color.White);

            rank = new XNTextE("", Vector2.Zero, new Vector2(0.7f), Color.White);
            tag = new XNTextE("", Vector2.Zero, new Vector2(1f), Color.White);
            score = new XNTextE("", Vector2.Zero, new Vector2(1f), Color.White);

            TitlePosition = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width / 2, ScreenManager.SafeArea.Top + 20);

            page = new TopScoreEntry[10];
            DataManager.Scores.fillPageFromFullList(MultiplayerModeType.Mayhem, pageIndex, page);

            if (DataManager.ActiveGamer != null)
                gamerHasEntry = DataManager.Scores.containsEntryForGamertag(MultiplayerModeType.Mayhem, DataManager.ActiveGamer.Gamertag);

            base.Initialise();
        }

        /// <summary>
        /// Load graphics content for the game screen.
        /// </summary>
        public override void LoadContent()
        {
            content = ScreenManager.Game.Content;

            background = content.Load<Texture2D>("Menu/bg");
            sky = new XNScrollingLayer(ScreenManager.GraphicsDevice.Viewport);
            sky.AddSprite(new XNSprite(content.Load<Texture2D>("Menu/sky"), Vector2.Zero, 0f, Vector2.One, Color.SkyBlue), false, false);
            sky.AddSprite(new XNSprite(content.Load<Texture2D>("Menu/sky"), Vector2.Zero, 0f, Vector2.One, Color.SkyBlue), false, false);
            sky.Initialise(XNScrollingLayer.ScrollDirection.Right, true);

            line = new XNSprite(content.Load<Texture2D>("blank"));
            // The blank texture stretched to 200 by 0.5 gives a thin translucent grey divider
            // line.
            line.Scale = new Vector2(200, 0.5f);
            line.Colour = Color.FromNonPremultiplied(112, 128, 144, 150);

            highlight = new XNSprite(content.Load<Texture2D>("blank"));
            highlight.Scale = new Vector2(230, 8);

            upArrow = new XNAnimatedSprite();
            upArrow.CurrentAnimation.Initialise(content.Load<Texture2D>("Menu/Pointer"), new Vector2(27.0f, 109.0f), "Idle", 0.5f, XNAnimationFrameDirection.RIGHT, true);
            upArrow.Position = new Vector2(ScreenManager.SafeArea.Right - 50, ScreenManager.SafeArea.Top + 145);
            // Rotating by pi turns the same pointer texture upside down, so one asset serves as
            // both arrows.
            upArrow.Rotation = MathHelper.Pi;

            downArrow = new XNAnimatedSprite();
            downArrow.CurrentAnimation.Initialise(content.Load<Texture2D>("Menu/Pointer"), new Vector2(27.0f, 109.0f), "Idle", 0.5f, XNAnimationFrameDirection.RIGHT, true);
            downArrow.Position = new Vector2(ScreenManager.SafeArea.Right - 50, ScreenManager.SafeArea.Bottom - 120);

            base.LoadContent();
        }

        #endregion

        #region Handle Input
        /// <summary>
        /// Respond to user input, changing menu selection.
        /// </summary>
        public override void HandleInput(XNInput input)
        {
            PlayerIndex playerIndex;

            // [Y] resets the leader board scroll back to the top
            if (input.IsNewButtonPress(Buttons.Y, ControllingPlayer, out playerIndex))
            {
                // [Y] returns to page 0 of whichever list is active.
                pageIndex = 0;
                if (friendsOnly)
                    DataManager.Scores.fillPageFromFilteredList(MultiplayerModeType.Mayhem, pageIndex, page, DataManager.ActiveGamer);
                else
                    DataManager.Scores.fillPageFromFullList(MultiplayerModeType.Mayhem, pageIndex, page);
            }

            if (DataManager.ActiveGamer != null)
            {
                // [X] jumps to this player's score (only when gamerHasEntry == true)
                if (gamerHasEntry && input.IsNewButtonPress(Buttons.X, ControllingPlayer, out playerIndex))
                {
                    // The page index comes back from the fill call, which picks the page holding
                    // the gamer's entry.
                    if (friendsOnly)
                        pageIndex = DataManager.Scores.fillPageThatContainsGamertagFromFilteredList(MultiplayerModeType.Mayhem, page, DataManager.ActiveGamer);
                    else
                        pageIndex = DataManager.Scores.fillPageThatContainsGamertagFromFullList(MultiplayerModeType.Mayhem, page, DataManager.ActiveGamer.Gamertag);
                }

                // [A] allows us to filter on friends only
                if (input.IsNewButtonPress(Buttons.A, ControllingPlayer, out playerIndex))
                {
                    // Toggling the filter resets to the first page and relabels the prompt to
                    // offer the other list.
                    friendsOnly = !friendsOnly;
                    pageIndex = 0;
                    if (friendsOnly)
                    {
                        DataManager.Scores.fillPageFromFilteredList(MultiplayerModeType.Mayhem, pageIndex, page, DataManager.ActiveGamer);
                        friends.Text = "[A] All";
                    }
                    else
                    {
                        DataManager.Scores.fillPageFromFullList(MultiplayerModeType.Mayhem, pageIndex, page);
                        friends.Text = "[A] Friends";
                    }
                }
            }

            // up/down changes page
            if (input.IsMenuUp(ControllingPlayer))
            {
                // Up and down step the page, clamp at 0 and 99, and refill even when the index did
                // not change.
                pageIndex = (pageIndex > 0 ? pageIndex - 1 : 0);
                if (friendsOnly)
                    DataManager.Scores.fillPageFromFilteredList(MultiplayerModeType.Mayhem, pageIndex, page, DataManager.ActiveGamer);
                else
                    DataManager.Scores.fillPageFromFullList(MultiplayerModeType.Mayhem, pageIndex, page);
            }
            if (input.IsMenuDown(ControllingPlayer))
            {
                pageIndex = (pageIndex < 99 ? pageIndex + 1 : 99);
                if (friendsOnly)
                    DataManager.Scores.fillPageFromFilteredList(MultiplayerModeType.Mayhem, pageIndex, page, DataManager.ActiveGamer);
                else
                    DataManager.Scores.fillPageFromFullList(MultiplayerModeType.Mayhem, pageIndex, page);
            }

            // back to menu
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                // With other screens beneath, cancel closes this one; when it is the only screen,
                // a fresh Mayhem menu is loaded instead.
                if (ScreenManager.GetScreens().Length > 1)
                {
                    OnCancel(playerIndex);
                }
                else
                {
                    LoadingScreen.Load(ScreenManager, ControllingPlayer, new MayhemMenuScreen());
                }
            }
        }
        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the high scores screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool screenHasFocus, bool coveredByOtherScreen)
        {
            // coveredByOtherScreen is passed as false, so the base update always sees this screen
            // as uncovered.
            base.Update(gameTime, screenHasFocus, false);

            sky.Update(gameTime, 100f, -1f);
        }

        /// <summary>
        /// Draws the high scores screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch batch = ScreenManager.SpriteBatch;

            // draw sprites
            batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

            sky.Draw(batch);

            batch.Draw(background, new Rectangle(0, 0, GlobalVariables.ScreenWidth, GlobalVariables.ScreenHeight), Color.White);

            if (DataManager.ActiveGamer != null)
            {
                if (gamerHasEntry)
                    mine.Draw(batch);

                friends.Draw(batch);
            }

            top.Draw(batch);
            back.Draw(batch);

            // Each arrow turns transparent at its end page, 0 or 99, so only the directions that
            // can still move are shown.
            upArrow.Colour = (pageIndex != 0 ? Color.White : Color.Transparent);
            downArrow.Colour = (pageIndex != 99 ? Color.White : Color.Transparent);
            upArrow.Draw(gameTime.ElapsedGameTime, batch);
            downArrow.Draw(gameTime.ElapsedGameTime, batch);


            // The shared line sprite is drawn first under the title and then moved under each row.
            line.Position = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width / 2, ScreenManager.SafeArea.Top + 75);
            line.Draw(batch);
            // Draw text.
            for(int i = 0; i < 10; i++)
            {
                // Rank counts across pages: pageIndex 2 and row 3 give rpos 23, shown as "24".
                // Rows sit 45 px apart, starting 105 px below the top of the safe area.
                int rpos = (pageIndex * 10) + i;
                rank.Text = (rpos + 1).ToString();
                rank.Position = new Vector2(ScreenManager.SafeArea.Left + 90, ScreenManager.SafeArea.Top + 105 + (i * 45));
                line.Position = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width / 2, rank.Position.Y + 15);

                if (page[i] != null)
                {
                    tag.Text = page[i].Gamertag;
                    tag.Position = new Vector2(rank.Position.X + 80, rank.Position.Y);

                    // "#,0" with the invariant culture groups thousands with commas, e.g. 1234567
                    // becomes "1,234,567".
                    score.Text = page[i].Score.ToString("#,0", CultureInfo.InvariantCulture);
                    score.Position = new Vector2(tag.Position.X + 500, rank.Position.Y);

                    // Only overall first place, rpos 0, is gold; the shared text objects are
                    // recoloured on every row so a colour does not carry over.
                    if (rpos == 0)
                        tag.Colour = Color.Gold;
                    else
                        tag.Colour = Color.White;

                    tag.Draw(batch);
                    score.Draw(batch);
                }

                if (rpos == 0)
                    rank.Colour = Color.Gold;
                else
                    rank.Colour = Color.White;

                rank.Draw(batch);

                line.Draw(batch);
            }


            batch.End();

            // The base menu draw runs after this batch has ended.
            base.Draw(gameTime);
        }
        #endregion
    }
}
