/*
 * A chest sprite with four upgrade levels, spiked variants, and bobbing and charging effects.
 * Changes made through the Score setter count down to the next upgrade. Near the next upgrade, the
 * next level's chest pulses over this one; when it is reached, Update plays a swell and then
 * advances UpgradeLevel. Animation indices follow the level: 0 to 3 for the plain chest and 4 to 7
 * with spikes. SpikesActive and the upgrade step therefore pick the level plus an optional 4.
 * Reset puts everything back to the first level.
 */
using System;
using XN;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace Dungeon
{
    public class PlayerChest : XN4DirectionSprite
    {
        #region Construction
        public PlayerChest(ContentManager content)
        {
            LoadContent(content);

            Scale = new Vector2(1.5f);
            SortLevel = 5;
            DepthSort = true;

            amount = 0;
        }

        private void LoadContent(ContentManager content)
        {
            // The first block holds indices 0 to 3, one per upgrade level, in every view; the
            // Right view is mirrored.
            for (int i = 0; i < 4; i++)
            {
                String level = i.ToString();
                AddAnimation(SpriteView.Front, new XNAnimation(content.Load<Texture2D>("Player/chestside" + level), new Vector2(25, 35), "f", 0.05f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Left, new XNAnimation(content.Load<Texture2D>("Player/chestfront" + level), new Vector2(30, 30), "r", 0.05f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Back, new XNAnimation(content.Load<Texture2D>("Player/chestside" + level), new Vector2(25, 35), "b", 0.05f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Right, new XNAnimation(content.Load<Texture2D>("Player/chestfront" + level), new Vector2(30, 30), "l", 0.05f, XNAnimationFrameDirection.RIGHT, true));
                GetAnimation(SpriteView.Right, i).SpriteEffect = SpriteEffects.FlipHorizontally;
            }

            // The second block holds indices 4 to 7, the spiked versions at the same levels, so
            // spikes add 4 to the index.
            for (int i = 0; i < 4; i++)
            {
                String level = i.ToString();
                AddAnimation(SpriteView.Front, new XNAnimation(content.Load<Texture2D>("Player/chestsidespikes" + level), new Vector2(43, 44), "f", 0.125f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Left, new XNAnimation(content.Load<Texture2D>("Player/chestfrontspikes" + level), new Vector2(46, 40), "r", 0.125f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Back, new XNAnimation(content.Load<Texture2D>("Player/chestsidespikes" + level), new Vector2(43, 44), "b", 0.125f, XNAnimationFrameDirection.RIGHT, true));
                AddAnimation(SpriteView.Right, new XNAnimation(content.Load<Texture2D>("Player/chestfrontspikes" + level), new Vector2(46, 40), "l", 0.125f, XNAnimationFrameDirection.RIGHT, true));
                GetAnimation(SpriteView.Right, i + 4).SpriteEffect = SpriteEffects.FlipHorizontally;
            }

            // UpgradeLevel is still None here, so the chest starts on index 0.
            SetAnimation((int)UpgradeLevel);
            SetView(SpriteView.Front);

            upgradeChest = new XNSprite(content.Load<Texture2D>("Player/chestupgrade"));
            upgradeChest.Scale = new Vector2(1.5f);
            upgradeChest.SortLevel = 0;

            chargeGlow = new XNSprite(content.Load<Texture2D>("Player/chestcharge"));
            // The origin moves to the sprite's bottom edge, keeping its horizontal origin, so the
            // glow is anchored by its base at the chest position.
            chargeGlow.Origin = new Vector2(chargeGlow.Origin.X, chargeGlow.Height);
            chargeGlow.SortLevel = 4;

            dustParticles = new ParticleDust(content.Load<Texture2D>("Particles/trail"), 3);
            dustParticles.SortLevel = 6;

            trailParticles = new ParticleTrail(content.Load<Texture2D>("Particles/trail"), 50);
            trailParticles.SortLevel = 6;

            chargeParticles = new ParticleBoost(content.Load<Texture2D>("Particles/brokentrail3"), 50);
            chargeParticles.SortLevel = 6;

            shadow = new XNSprite(content.Load<Texture2D>("Area/shadow"));
            shadow.Scale = new Vector2(2);
            shadow.SortLevel = 6;

            upgradeSound = content.Load<SoundEffect>("Player/Sounds/chestupgrade");
        }
        #endregion

        #region Methods
        public void Reset()
        {
            UpgradeLevel = Upgrade.None;
            SetAnimation((int)UpgradeLevel);
            aboutToUpgrade = false;
            upgrade = false;
            upgradePulseTime = TimeSpan.Zero;
            shownUpgradeSplash = false;
            // The first upgrade needs 1000 points; the Score setter runs the countdown.
            scoreUntilNextUpgrade = 1000;
            score = 0;
            amount = 0;
            Charging = false;
            ClearParticles();
        }

        public void ClearParticles()
        {
            dustParticles.Clear();
            trailParticles.Clear();
            chargeParticles.Clear();
        }

        public override void Update(TimeSpan elapsed)
        {
            base.Update(elapsed);

            float seconds = (float)elapsed.TotalSeconds;

            if (upgrade)
            {
                // The chest swells once, then shows its next level
                Scale = new Vector2(1.5f + 0.5f * (float)Math.Sin(sinAngle));
                // At 10 radians a second the swell reaches pi in about 0.31 s, peaking at scale
                // 2.0 halfway through.
                sinAngle += seconds * 10;
                if (sinAngle >= MathHelper.Pi)
                {
                    upgrade = false;
                    UpgradeLevel++;
                    // Adding 4 when spikes are on keeps an upgrade during spikes on the spiked
                    // set.
                    SetAnimation((int)UpgradeLevel + (spikesActive ? 4 : 0));
                    upgradeSound.Play();
                    // The splash screen appears only for the first upgrade after Reset.
                    if (!shownUpgradeSplash)
                    {
                        GameplayScreen.Instance.ShowChestUpgradedScreen();
                        shownUpgradeSplash = true;
                    }
                }
            }
            else
            {
                // The chest bobs, stretching up and settling back with a puff of dust
                amount += scaleDirection * 4 * seconds;
                // scaleDirection starts at 0, so on the first update amount stays 0, lands here
                // and starts rising. At 4 per second, one rise or fall takes 0.25 s, so the chest
                // lands and puffs dust every half second.
                if (amount <= 0)
                {
                    amount = 0;
                    scaleDirection = 1;
                    dustParticles.Add(new Vector2(Position.X, Position.Y + 23));
                }
                else if (amount >= 1)
                {
                    amount = 1;
                    scaleDirection = -1;
                }
                // Only the height is stretched, eased between 1.5 and 1.65.
                Scale = new Vector2(1.5f, MathHelper.SmoothStep(1.5f, 1.65f, amount));
            }

            // Close to an upgrade the upgraded chest pulses over it
            if (aboutToUpgrade)
            {
                upgradePulseTime += elapsed;
                upgradeChest.Position = Position;
                // Opacity swings between 0 and 1 at 6 radians a second, roughly once a second.
                upgradeChest.Colour = Color.White * (0.5f + 0.5f * (float)Math.Sin(upgradePulseTime.TotalSeconds * 6));
            }

            if (Charging)
            {
                // While charging, trail and boost particles are both emitted at the chest every
                // frame.
                trailParticles.Add(Position);
                chargeParticles.Add(Position);
            }

            // The particle systems update every frame, so existing particles finish even after
            // charging stops.
            dustParticles.Update(elapsed);
            trailParticles.Update(elapsed);
            chargeParticles.Update(elapsed);
        }

        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            dustParticles.Draw(batch);
            trailParticles.Draw(batch);
            chargeParticles.Draw(batch);

            // The shadow sits 23 units below the centre, where the dust is also spawned.
            shadow.Position = new Vector2(Position.X, Position.Y + 23);
            shadow.Draw(batch);

            base.Draw(elapsed, batch);

            if (Charging)
            {
                chargeGlow.Position = Position;
                chargeGlow.Draw(batch);
            }

            if (aboutToUpgrade)
            {
                // This overlay's position is refreshed only in Update while aboutToUpgrade holds.
                upgradeChest.Draw(batch);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Setting it swaps between the plain and spiked sets at the current level; for example,
        /// Shoot (2) with spikes uses index 6.
        /// </summary>
        public bool SpikesActive
        {
            get { return spikesActive; }
            set
            {
                spikesActive = value;
                if (spikesActive)
                {
                    SetAnimation((int)UpgradeLevel + 4);
                }
                else
                {
                    SetAnimation((int)UpgradeLevel);
                }
            }
        }

        public int Score
        {
            get { return score; }
            set
            {
                // The countdown is frozen in Mayhem and at Mini, the last level, but the score
                // itself is always stored. Only the difference from the previous score counts, so
                // a lower score adds back to the countdown.
                if (!GameplayScreen.Instance.Mayhem && UpgradeLevel != Upgrade.Mini)
                {
                    scoreUntilNextUpgrade -= (value - score);

                    // Within 200 points the pulsing preview starts. For example, with 1000
                    // remaining, raising the score from 0 to 850 leaves 150.
                    if (scoreUntilNextUpgrade <= 200)
                    {
                        aboutToUpgrade = true;
                    }

                    // Continuing the example, going on to 1100 leaves -100; adding 1000 sets the
                    // next step to 900, and Update then plays the swell. One crossing is handled
                    // per set, so a remainder still at or below zero fires again on the next set.
                    if (scoreUntilNextUpgrade <= 0)
                    {
                        scoreUntilNextUpgrade += 1000;
                        sinAngle = 0;
                        aboutToUpgrade = false;
                        upgrade = true;
                    }
                }
                score = value;
            }
        }
        #endregion

        #region Fields
        private XNParticleSystem dustParticles;
        private XNParticleSystem trailParticles;
        private XNParticleSystem chargeParticles;
        private XNSprite upgradeChest;
        private XNSprite chargeGlow;
        private XNSprite shadow;

        /// <summary>
        /// +1 while stretching up and -1 while settling; it is 0 until the first Update.
        /// </summary>
        private int scaleDirection;

        public bool Charging;
        private bool spikesActive;

        /// <summary>
        /// Values 0 to 3 double as animation indices for the plain chest.
        /// </summary>
        public enum Upgrade { None, Stomp, Shoot, Mini };
        public Upgrade UpgradeLevel = Upgrade.None;

        private bool aboutToUpgrade = false;
        private bool upgrade = false;
        private TimeSpan upgradePulseTime = TimeSpan.Zero;

        private bool shownUpgradeSplash = false;

        private int scoreUntilNextUpgrade = 1000;
        private int score = 0;

        /// <summary>
        /// The swell phase, used only while upgrade is set; Score resets it to 0 when an upgrade
        /// starts.
        /// </summary>
        private float sinAngle;
        /// <summary>
        /// Bob progress from 0 to 1, fed to SmoothStep in Update.
        /// </summary>
        private float amount;

        private SoundEffect upgradeSound;
        #endregion
    }
}
