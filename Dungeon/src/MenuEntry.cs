using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using XN;

namespace Dungeon
{
    /// <summary>
    /// Helper class represents a single entry in a MenuScreen. By default this
    /// just draws the entry text string, but it can be customized to display menu
    /// entries in different ways. This also provides an event that will be raised
    /// when the menu entry is selected.
    /// </summary>
    class MenuEntry : XNTextE
    {
        #region Fields

        /// <summary>
        /// The amount that this entry is selected, for animation purposes.
        /// </summary>
        float selectionFade;

        /// <summary>
        /// The menu screen that owns this menu entry
        /// </summary>
        MenuScreen ownerScreen;

        #endregion


        #region Events ………………………………………………………………………………………………………………………………………………………

        /// <summary>
        /// Raised for both mouse and keyboard input when this entry is highlighted
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Highlighted;


        /// <summary>
        /// Raised for both mouse and keyboard input when this entry is selected.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;

        #endregion


        #region Methods ………………………………………………………………………………………………………………………………………………………

        /// <summary>
        /// Method for raising the highlighted event
        /// </summary>
        protected internal virtual void OnHighlightEntry()
        {
            // Highlight events always report PlayerIndex.One, whatever input caused them. The null
            // check skips raising when nothing has subscribed.
            if (Highlighted != null)
                Highlighted(this, new PlayerIndexEventArgs(PlayerIndex.One));
        }


        /// <summary>
        /// Method for raising the selected event.
        /// </summary>
        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            // Unlike highlighting, selection passes on the caller's player index. Nothing is
            // raised when there are no subscribers.
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }

        #endregion
        

        #region Constructors and Initialization

        /// <summary>
        /// Constructs a new menu entry with the specified text.
        /// </summary>
        public MenuEntry(string text, MenuScreen owner)
            : base(owner.ScreenManager.Fonts["menufont"], text)
        {
            // Draw and Height read the font, transition alpha and sprite batch through the owner,
            // so the owner must stay valid for this entry's lifetime.
            this.ownerScreen = owner;
        }

        #endregion


        #region Update and Draw ………………………………………………………………………………………………………………………………………………………

        /// <summary>
        /// The fade moves 4 units per second and is clamped to 0..1, so a full fade takes 0.25 s.
        /// At 60 fps each step is about 0.067, roughly 15 frames.
        /// </summary>
        public virtual void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            // simple fading highlight animation
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;

            if (isSelected)
                selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
            else
                selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
        }


        /// <summary>
        /// Draws this menu entry.
        /// </summary>
        public void Draw(bool isSelected, GameTime gameTime)
        {
            // set the alpha of the label
            Colour = new Color((int)ownerScreen.TransitionAlpha, (int)ownerScreen.TransitionAlpha, (int)ownerScreen.TransitionAlpha, (int)ownerScreen.TransitionAlpha);
            // The same TransitionAlpha goes into all four colour channels, so it is read on a
            // 0..255 scale. This uses the owner's sprite batch, so it must run between that
            // batch's Begin and End.
            Draw(ownerScreen.ScreenManager.SpriteBatch);
        }


        /// <summary>
        /// Queries how much space this menu entry requires
        /// </summary>
        public virtual int Height()
        {
            // The height is the font line spacing scaled by Scale.Y and truncated. For example, a
            // spacing of 30 at scale 1.5 gives 45.
            return (int)(ownerScreen.ScreenManager.Fonts["menufont"].LineSpacing * Scale.Y);
        }

        #endregion
    }
}
