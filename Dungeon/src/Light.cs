/*
 * Handles one light in an area: a spot that only draws its light mask, a wall torch that breaks
 * when hit, or a switch that toggles when hit. The static Initialise loads the shared textures and
 * sounds and must run before any Light is constructed, because the constructor builds its sprites
 * and particles from those textures. Each torch or switch goes through its own setup method, which
 * ends in a shared reset of position, owner area and drop lists. Hit first releases any pickups
 * and treasure stored through GivePickup and GiveTreasure, then toggles a switch or destroys a
 * torch. Draw advances the particle burst and the switch debounce timer; DrawMask draws the tinted
 * glow.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    public class Light : XNAnimatedSprite
    {
        private static Texture2D lightTexture;
        private static Texture2D lightBlueTexture;
        private static Texture2D switchTexture;
        private static Texture2D switchActiveTexture;
        private static Texture2D maskTexture;
        private static Texture2D crackTexture;
        private static Texture2D particleTexture;

        /// <summary>
        /// Glow sprite that DrawMask tints with maskColour; it is not drawn once the light is
        /// destroyed.
        /// </summary>
        private XNSprite mask;
        private Color maskColour;

        /// <summary>
        /// Crack sprite drawn in place of the torch after it is destroyed.
        /// </summary>
        private XNSprite wallHole;

        public LightType Type;
        public bool SwitchActive;
        public bool Destroyed;

        private Area area;
        public Section Section;

        public bool IsBlue;

        /// <summary>
        /// Drops held until the next Hit, which spawns and clears them, so each is released once.
        /// </summary>
        private List<PickupType> pickupItems;
        private List<TreasureItem.ItemRarity> treasureItems;

        private XNParticleSystem particles;

        private static Microsoft.Xna.Framework.Audio.SoundEffect smashSound;
        private static Microsoft.Xna.Framework.Audio.SoundEffect switchSound;

        /// <summary>
        /// Time since the switch last toggled. It grows only in Draw, so the 0.2 s debounce in Hit
        /// depends on Draw being called.
        /// </summary>
        private TimeSpan switchDelay;

        public Light()
        {
            mask = new XNSprite(maskTexture);
            wallHole = new XNSprite(crackTexture);
            wallHole.Scale = new Vector2(2f);
            wallHole.SortLevel = 7;

            pickupItems = new List<PickupType>();
            treasureItems = new List<TreasureItem.ItemRarity>();

            SortLevel = 6;

            particles = new ParticleShockwave(particleTexture, 5);
            particles.SortLevel = 6;
        }

        public static void Initialise(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            lightTexture = content.Load<Texture2D>("Area/light");
            lightBlueTexture = content.Load<Texture2D>("Area/lightblue");
            switchTexture = content.Load<Texture2D>("Area/lightswitch");
            switchActiveTexture = content.Load<Texture2D>("Area/lightswitchactive");
            maskTexture = content.Load<Texture2D>("Area/lightmask");
            crackTexture = content.Load<Texture2D>("Area/wallcrack");
            particleTexture = content.Load<Texture2D>("Particles/explosion");

            smashSound = content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("Sounds/smash");
            switchSound = content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("Sounds/lightswitch");
        }

        /// <summary>
        /// A spot only places a white glow at scale 2. Draw skips spots, so only DrawMask shows
        /// them, at a fixed scale.
        /// </summary>
        public void InitialiseSpot(Vector2 position)
        {
            Type = LightType.Spot;
            Position = position;
            mask.Position = position;

            maskColour = new Color(255, 255, 255);

            mask.Scale = new Vector2(2f);
        }

        public void InitialiseTorch(Vector2 position, float rotation, Area area, Section section, bool blue)
        {
            IsBlue = blue;

            Type = LightType.Torch;
            if (blue)
            {
                // The animation is loaded before the shared Initialise, which resets the drop
                // lists and the destroyed and switch flags.
                CurrentAnimation.Initialise(lightBlueTexture, new Vector2(36f, 33f), "idle", 0.2f, XNAnimationFrameDirection.RIGHT, true);
            }
            else
            {
                CurrentAnimation.Initialise(lightTexture, new Vector2(36f, 33f), "idle", 0.2f, XNAnimationFrameDirection.RIGHT, true);
            }
            Initialise(position, rotation, area, section);

            Scale = new Vector2(1.5f);

            if (blue)
            {
                // Blue torches get a slightly blue glow.
                maskColour = new Color(220, 220, 255);
            }
            else
            {
                maskColour = new Color(255, 255, 255);
            }
        }

        public void InitialiseSwitch(Vector2 position, float rotation, Area area, Section section)
        {
            Type = LightType.Switch;
            CurrentAnimation.Initialise(switchTexture, new Vector2(36f, 33f), "idle", 0.2f, XNAnimationFrameDirection.RIGHT, true);
            Initialise(position, rotation, area, section);

            Scale = new Vector2(2f);

            maskColour = new Color(255, 220, 220);

            // Starting from zero means a new switch cannot toggle until 0.2 s of Draw calls have
            // passed.
            switchDelay = TimeSpan.Zero;
        }

        private void Initialise(Vector2 position, float rotation, Area area, Section section)
        {
            Position = position;
            Rotation = rotation;
            this.mask.Position = this.Position;
            this.wallHole.Position = position;
            this.wallHole.Rotation = rotation;

            this.area = area;
            this.Section = section;

            this.pickupItems.Clear();
            this.treasureItems.Clear();

            this.SwitchActive = false;
            this.Destroyed = false;
        }

        public void GivePickup(PickupType type)
        {
            pickupItems.Add(type);
        }
        public void GiveTreasure(TreasureItem.ItemRarity rarity)
        {
            treasureItems.Add(rarity);
        }

        public void Hit(Vector2 direction)
        {
            // The particle cone is ±1 rad around the direction opposite the hit. For a hit at
            // angle 0, blue particles spray from π−1 to π+1.
            float angle = XNMath.AngleFromDirection(-direction);

            float minAngle = angle - 1f;
            float maxAngle = angle + 1f;

            foreach (PickupType type in pickupItems)
            {
                Pickup.Add(type, Position, 0f, MathHelper.TwoPi, area, Section);
            }
            pickupItems.Clear();

            foreach (TreasureItem.ItemRarity rarity in treasureItems)
            {
                Treasure.Add(rarity, 1, Position, 0f, MathHelper.TwoPi, area, Section);
            }
            treasureItems.Clear();

            if (Type == LightType.Switch)
            {
                // Hits less than 0.2 s after the last toggle are ignored, so a single swing cannot
                // flip the switch twice.
                if (switchDelay.TotalSeconds >= 0.2f)
                {
                    if (SwitchActive)
                    {
                        SwitchOff();
                    }
                    else
                    {
                        SwitchOn();
                    }
                    switchDelay = TimeSpan.Zero;
                }
            }
            else
            {
                if (IsBlue)
                {
                    this.particles.Add(this.Position, Color.White, Color.LightBlue, minAngle, maxAngle);

                    XNSound.Play(smashSound, 1f, 0f, this.Position, area.Camera.Position);
                    this.Destroyed = true;
                }
                else
                {
                    // Ordinary torches instead spread fire in a ±2 rad cone around the hit
                    // direction itself. For a hit at angle 0, that cone runs from −2 to 2.
                    angle = XNMath.AngleFromDirection(direction);
                    minAngle = angle - 2f;
                    maxAngle = angle + 2f;
                    Fires.Add(10, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), this.Position,
                        minAngle, maxAngle, 2f, 20f, area, Section);

                    XNSound.Play(smashSound, 1f, 0f, this.Position, area.Camera.Position);
                    this.Destroyed = true;
                }
            }
        }

        public void SwitchOn()
        {
            // Swaps in the lit texture and restarts it; the glow and burst turn green.
            CurrentAnimation.Initialise(switchActiveTexture, new Vector2(36f, 33f), "idle", 0.2f, XNAnimationFrameDirection.RIGHT, true);
            Play(true);

            maskColour = new Color(220, 255, 220);

            this.particles.Add(this.Position, Color.White, Color.LightGreen, 0f, MathHelper.TwoPi);

            // In areas of type Random, each time the switch is turned on there is a one-in-two
            // chance (Next(2) returns 0 or 1) that mages spawn.
            if ((area.Type == Area.AreaType.Random) && (XNMath.Random.Next(2) == 1))
            {
                area.SpawnMages();
            }

            XNSound.Play(switchSound, 1f, 0f, this.Position, area.Camera.Position);
            SwitchActive = true;
        }

        public void SwitchOff()
        {
            // Turning off restores the unlit texture and the red-tinted glow, with no sound or
            // particles.
            CurrentAnimation.Initialise(switchTexture, new Vector2(36f, 33f), "idle", 0.2f, XNAnimationFrameDirection.RIGHT, true);
            Play(true);
            maskColour = new Color(255, 220, 220);
            SwitchActive = false;
        }

        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            if (Type != LightType.Spot)
            {
                if (!Destroyed)
                {
                    base.Draw(elapsed, batch);
                }
                else
                {
                    this.wallHole.Draw(batch);
                }

                // Particles are updated here rather than in a separate update, so a burst keeps
                // animating after the torch is replaced by the crack.
                particles.Update(elapsed);
                particles.Draw(batch);

                if (Type == LightType.Switch)
                {
                    switchDelay += elapsed;
                }
            }
        }

        public void DrawMask(SpriteBatch batch)
        {
            if (!Destroyed)
            {
                if (Type != LightType.Spot)
                {
                    // Torch and switch glows grow by 0.1 scale per animation frame, so frame 3
                    // gives a scale of 2.3.
                    mask.Scale = new Vector2(2f + (AnimationController.FrameIndex * 0.1f));
                }
                mask.Colour = maskColour;
                mask.Draw(batch);
            }
        }

        public Circle CollisionCircle
        {
            // A new circle of radius 30 around the light is built on each read.
            get { return new Circle(this.Position, 30f); }
        }
    }
}
