/*
 * Drives one reel of the chest slot machine: a case sprite drawn over a backing, with either a
 * spinning-reel animation or the chosen icon shown in between. Spin clears the stop flags so Draw
 * shows the spin animation. Stop(type) picks an icon, either from the shared Icons set or as
 * given, and starts a wobble. Update then bounces the icon with shrinking reach until it settles
 * on the reel position and sets StoppedNoWobble. Position hides the base property with new, so
 * setting it through this type moves the backing, spin animation and icon along with the case.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XN;
namespace Dungeon
{
    // This class defines a full animated reel on the Chest slot machine
    public class ChestSlotReel : XNAnimatedSprite
    {
        // Reel drawing elements
        XNSprite slotBack;
        XNSprite slotIcon;
        XNAnimatedSprite reelSpin;
        Texture2D[] iconTextures;

        // Reel status
        public bool Stopped;
        /// <summary>
        /// Set only when the wobble has settled, later than Stopped, which is set as soon as an
        /// icon is chosen.
        /// </summary>
        public bool StoppedNoWobble;
        public bool wobbleReel;
        float wobbleDirection;
        float wobbleAmount;
        Vector2 wobbleTop;
        Vector2 wobbleBottom;

        // Reel data
        public ChestSlotIcon Icon;                      // current icon type
        public static XNHashSet<ChestSlotIcon> Icons;   // icon types that can be used on non-hadrcore difficulties

        SoundEffect stopSound;

        #region Constructors

        public ChestSlotReel(ContentManager content)
        {
            LoadContent(content);

            // Icons is static, so each new reel replaces the set shared by all reels; Reset then
            // fills it.
            Icons = new XNHashSet<ChestSlotIcon>();

            Reset();
        }

        #endregion

        #region Methods

        // Initialise start values, and start spinning reel
        public void Initialise()
        {
            Stopped = false;
            wobbleDirection = 1f;
            wobbleAmount = 0f;
            wobbleReel = false;

            // With no argument this is the inherited animation Stop, which halts the case
            // animation; it does not choose an icon.
            Stop();
        }

        // Reset slot machine (only casual icons enabled)
        public void Reset()
        {
            Icons.Clear();
            Icons.Add(ChestSlotIcon.Life);
            Icons.Add(ChestSlotIcon.Treasure);
            Icons.Add(ChestSlotIcon.Gold);
            Icons.Add(ChestSlotIcon.LifeX2);
            Icons.Add(ChestSlotIcon.InstaKills);
            Icons.Add(ChestSlotIcon.Lucky);
            Icons.Add(ChestSlotIcon.Heartbreaker);
            Icons.Add(ChestSlotIcon.Fireproof);
            Icons.Add(ChestSlotIcon.IronGrip);
        }

        // Load graphics and sound elements, plus start animations
        private void LoadContent(ContentManager content)
        {
            CurrentAnimation.Initialise(
                content.Load<Texture2D>("Slot/Chest/slotcase"), new Vector2(30, 32), "idle",
                0.1f, XNAnimationFrameDirection.RIGHT, false);
            // The 30 by 32 case frame is scaled tenfold.
            Scale = new Vector2(10);
            Stop();
            slotBack = new XNSprite(content.Load<Texture2D>("Slot/Chest/slotback"));
            slotIcon = new XNSprite();
            reelSpin = new XNAnimatedSprite();
            reelSpin.CurrentAnimation.Initialise(
                content.Load<Texture2D>("Slot/Chest/reelspin"), new Vector2(168, 158), "reelspin",
                0.01f, XNAnimationFrameDirection.RIGHT, true);

            // Reel icons
            iconTextures = new Texture2D[13];
            // Index i loads sloticon(i+1), and Stop indexes this array with (int)Icon.
            for (int i = 0; i < 13; i++)
                iconTextures[i] = content.Load<Texture2D>("Slot/Chest/sloticon" + (i + 1));

            stopSound = content.Load<SoundEffect>("Sounds/reelstop");
        }

        // Update reel
        public void Update(GameTime gameTime)
        {
            if (wobbleReel)
            {
                // At 5 per second, a full swing of wobbleAmount between 0 and 1 takes 0.2 seconds.
                wobbleAmount += wobbleDirection * 5 * (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Reverse wobble direction at top and bottom;
                if (wobbleAmount <= 0)
                {
                    wobbleAmount = 0;
                    wobbleDirection = 1;
                    // Each bounce pulls the far end 10 units inward. Starting from wobbleAmount 0,
                    // top and bottom go from Y-20 and Y+20 to top -10, bottom +10, top 0, bottom
                    // 0. They meet after four bounces, about 0.8 seconds.
                    wobbleBottom.Y -= 10;
                }
                else if (wobbleAmount >= 1)
                {
                    wobbleAmount = 1;
                    wobbleDirection = -1;
                    wobbleTop.Y += 10;
                }

                slotIcon.Position = Vector2.SmoothStep(wobbleTop, wobbleBottom, wobbleAmount);

                // When the reel has stopped wobbling, set the stopped flag
                if (wobbleTop == wobbleBottom)
                {
                    StoppedNoWobble = true;
                    wobbleReel = false;
                }
            }
        }

        // Spin reel
        public void Spin()
        {
            Stopped = false;
            StoppedNoWobble = false;
            wobbleReel = false;
            // Play(true) restarts the case animation that Initialise and LoadContent halted.
            Play(true);
        }

        // Stop reel. Can either stop at a selected icon, or at random (depending on argument)
        public void Stop(ChestSlotIcon type)
        {
            Stopped = true;
            wobbleReel = true;
            wobbleTop = new Vector2(Position.X, Position.Y - 20);
            wobbleBottom = new Vector2(Position.X, Position.Y + 20);

            // Choose random icon
            if (type == ChestSlotIcon.Random)
            {
                // Any icon in the shared set is equally likely.
                Icon = Icons.ElementAt(XNMath.Random.Next(Icons.Count));
                slotIcon.Initialise(iconTextures[(int)Icon]);
            }
            // Specific icon selected
            else
            {
                Icon = type;
                slotIcon.Initialise(iconTextures[(int)Icon]);
            }

            // The icon starts on the reel position; the next Update moves it to wobbleTop while
            // wobbleAmount is at 0.
            slotIcon.Position = Position;

            stopSound.Play();
        }

        // Draw reel
        public new void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            slotBack.Draw(batch);

            // The icon shows from the moment Stop is called; the spin animation shows only after
            // Spin.
            if (Stopped || wobbleReel)
                slotIcon.Draw(batch);
            else
                reelSpin.Draw(elapsed, batch);

            base.Draw(elapsed, batch);
        }
        #endregion

        #region Accessors

        public Vector2 Position
        {
            get { return base.Position; }
            set
            {
                // All four sprites share one position, so they stay aligned when the reel is
                // placed.
                base.Position = value;
                slotBack.Position = value;
                reelSpin.Position = value;
                slotIcon.Position = value;
            }
        }

        #endregion
    }
}
