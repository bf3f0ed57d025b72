/*
 * Runs a breakable dungeon prop that cracks in stages under hits, can catch fire and burst, and
 * throws pooled fragment sprites as it breaks. The static Initialise loads per-type texture lists
 * that every instance shares, and it must run before any instance is constructed, because the
 * constructor hands the fire and impact textures to its particle systems. Each instance's
 * Initialise picks one variation index, which is then used for every damage stage. Hit lowers
 * energy, swaps to cracked textures at two thresholds and calls Explode at zero, which spawns loot
 * or fire and sets the state to Destroyed. Update and Draw keep fragments and particles going
 * after destruction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    /// <summary>
    /// A destroyable prop that can be found around dungeon rooms - will often hold treasure...
    /// </summary>
    public class Container : XNSprite
    {
        /// <summary>
        /// The types of container available to spawn
        /// </summary>
        public enum ContainerType
        {
            /// <summary>
            /// The numeric values 0, 1 and 2 are used as indices into the static texture arrays,
            /// which are sized 3, so adding a type means growing those arrays and loading textures
            /// for it.
            /// </summary>
            Wood, Explosive, Organic
        }

        /// <summary>
        /// The state of the container - closed to begin with, destroyed when broken
        /// </summary>
        public enum ContainerState
        {
            /// <summary>
            /// Update, DrawLightMask and Draw only handle fire, collisions and the container body
            /// while Closed; after Destroyed only fragments and impact particles carry on.
            /// </summary>
            Closed, Destroyed
        }

        /// <summary>
        /// An individual container part that breaks off when hit and flies out
        /// </summary>
        public class ContainerPart : XNSprite
        {
            /// <summary>
            /// Position is kept in its own field because area.Move takes it by ref and may change
            /// it; the sprite Position is copied from it after each move.
            /// </summary>
            private Vector2 direction;
            private Vector2 position;
            private float velocity;

            /// <summary>
            /// Parts are not returned to the pool when they stop, so they stay active and keep
            /// drawing until the owning container clears its pool in Initialise or Reset.
            /// </summary>
            public bool Stopped;

            private Area area;
            private Section section;

            /// <summary>
            /// This sort level applies until Initialise raises it to 4 for the flight, and the part
            /// drops back to 8 once it slows down.
            /// </summary>
            public ContainerPart()
            {
                SortLevel = 8;
            }

            /// <summary>
            /// The launch angle is random within the given range and the launch speed is random
            /// between 5 and 15, so fragments from one hit fan out at different speeds.
            /// </summary>
            public void Initialise(Texture2D texture, Vector2 position, Vector2 scale, float minAngle, float maxAngle, Area area, Section section)
            {
                base.Initialise(texture);
                this.area = area;
                this.section = section;

                Position = position;
                this.position = position;
                direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(minAngle, maxAngle));
                velocity = XNMath.RandomBetween(5, 15);
                Stopped = false;
                Scale = scale;
                SortLevel = 4;
            }

            /// <summary>
            /// Speed drops by 0.05 for each millisecond in the Milliseconds component of elapsed,
            /// which runs from 0 to 999. At 16 ms per frame a part launched at 15 loses 0.8 per
            /// frame and stops after about 19 frames.
            /// </summary>
            public void Update(TimeSpan elapsed)
            {
                if (!Stopped)
                {
                    area.Move(ref section, ref position, ref direction, velocity);
                    // The spin is proportional to the current speed, so it slows down as the part
                    // decelerates.
                    Rotation += velocity * 0.1f;
                    Position = position;
                    velocity -= 0.05f * elapsed.Milliseconds;
                    if (velocity <= 0)
                    {
                        Stopped = true;
                    }
                    // Once the speed falls below 3, the part returns to the sort level set in its
                    // constructor.
                    if (velocity < 3)
                    {
                        SortLevel = 8;
                    }
                }
            }
        }

        /// <summary>
        /// Each array is indexed by (int)ContainerType. The three stage lists are indexed by the
        /// same variation number, so stages 1 and 2 need at least as many entries as stage 0.
        /// </summary>
        private static List<Texture2D>[] containerStage0Textures;
        private static List<Texture2D>[] containerStage1Textures;
        private static List<Texture2D>[] containerStage2Textures;
        private static List<Texture2D>[] containerTopTextures;
        private static List<Texture2D>[] containerBaseTextures;
        private static List<Texture2D>[] containerPartTextures;

        /// <summary>
        /// These are read in the instance constructor. If the static Initialise has not run yet,
        /// the particle systems are given null.
        /// </summary>
        private static Texture2D fireTexture;
        private static Texture2D impactTexture;
        public ContainerType Type;
        public ContainerState State;
        /// <summary>
        /// Each container holds at most 10 fragments. Every spawn checks AvailableCount except the
        /// fill loop in Explode, which is bounded by that count.
        /// </summary>
        public XNPool<ContainerPart> parts;
        /// <summary>
        /// This is chosen once from the stage 0 list and reused for the stage 1 and stage 2
        /// textures, so a cracked container keeps the same look.
        /// </summary>
        private int variation;
        /// <summary>
        /// This is the fuse. It counts down only while onFire, and Initialise and Reset set it back
        /// to two seconds.
        /// </summary>
        private TimeSpan timeToExplode;
        private bool onFire;
        private XNParticleSystem fireParticles;
        private XNParticleSystem impactParticles;
        /// <summary>
        /// baseEnergy is the starting energy that the crack thresholds are computed from. energy is
        /// the live value that Hit subtracts from.
        /// </summary>
        private int baseEnergy;
        private int energy;
        /// <summary>
        /// The damage stage, from 0 to 2. Hit only moves it forward, one step per call.
        /// </summary>
        private int stage;

        /// <summary>
        /// A single static sprite shared by all containers. It is moved onto each burning container
        /// just before that container draws it.
        /// </summary>
        private static XNSprite fireLightMask;

        private Area area;
        public Section Section;

        /// <summary>
        /// Saved by Initialise so that Reset can undo the knockback that Hit applies to Position.
        /// </summary>
        private Vector2 resetPosition;

        /// <summary>
        /// These are filled by GivePickup and spawned and then cleared in Explode.
        /// </summary>
        private List<PickupType> pickupItems;

        #region Sounds
        /// <summary>
        /// A static sprite shared by all containers. Draw sets its position and scale for each
        /// container before drawing it.
        /// </summary>
        private static XNSprite shadow;
        private static SoundEffect breakSound;
        private static SoundEffect destroySound;
        /// <summary>
        /// This field keeps the playing instance between hits so that PlayIfFinished can be given
        /// the previous one.
        /// </summary>
        private SoundEffectInstance hitSoundI;
        #endregion

        public Container()
        {
            // The part pool and both particle systems are created once per instance and reused
            // across Initialise and Reset calls.
            parts = new XNPool<ContainerPart>(10);

            fireParticles = new ParticleFire(fireTexture, 25);
            fireParticles.SortLevel = 2;

            impactParticles = new ParticleBlood(impactTexture, 50);
            impactParticles.SortLevel = 2;

            SortLevel = 5;
            DepthSort = true;

            pickupItems = new List<PickupType>();
        }

        /// <summary>
        /// Called when the game first begins;
        /// loads all of the required textures and sounds
        /// </summary>
        /// <param name="content"></param>
        public static void Initialise(ContentManager content)
        {
            // There are three slots, one per ContainerType value. The loop below creates an empty
            // list in each slot before the per-type blocks fill them.
            containerStage0Textures = new List<Texture2D>[3];
            containerStage1Textures = new List<Texture2D>[3];
            containerStage2Textures = new List<Texture2D>[3];
            containerTopTextures = new List<Texture2D>[3];
            containerBaseTextures = new List<Texture2D>[3];
            containerPartTextures = new List<Texture2D>[3];

            for (int i = 0; i < 3; i++)
            {
                containerStage0Textures[i] = new List<Texture2D>();
                containerStage1Textures[i] = new List<Texture2D>();
                containerStage2Textures[i] = new List<Texture2D>();
                containerTopTextures[i] = new List<Texture2D>();
                containerBaseTextures[i] = new List<Texture2D>();
                containerPartTextures[i] = new List<Texture2D>();
            }

            #region Wood Container
            // Each type gets two variants per stage, two tops, one base and five fragment
            // textures. The variation index depends on these stage lists staying the same length.
            containerStage0Textures[(int)ContainerType.Wood].Add(content.Load<Texture2D>("Area/Containers/Wood/container0a"));
            containerStage0Textures[(int)ContainerType.Wood].Add(content.Load<Texture2D>("Area/Containers/Wood/container0b"));

            containerStage1Textures[(int)ContainerType.Wood].Add(content.Load<Texture2D>("Area/Containers/Wood/container1a"));
            containerStage1Textures[(int)ContainerType.Wood].Add(content.Load<Texture2D>("Area/Containers/Wood/container1b"));

            containerStage2Textures[(int)ContainerType.Wood].Add(content.Load<Texture2D>("Area/Containers/Wood/container2a"));
            containerStage2Textures[(int)ContainerType.Wood].Add(content.Load<Texture2D>("Area/Containers/Wood/container2b"));
            
            containerTopTextures[(int)ContainerType.Wood].Add(content.Load<Texture2D>("Area/Containers/Wood/top0"));
            containerTopTextures[(int)ContainerType.Wood].Add(content.Load<Texture2D>("Area/Containers/Wood/top1"));
            containerBaseTextures[(int)ContainerType.Wood].Add(content.Load<Texture2D>("Area/Containers/Wood/base0"));

            containerPartTextures[(int)ContainerType.Wood].Add(content.Load<Texture2D>("Area/Containers/Wood/part0"));
            containerPartTextures[(int)ContainerType.Wood].Add(content.Load<Texture2D>("Area/Containers/Wood/part1"));
            containerPartTextures[(int)ContainerType.Wood].Add(content.Load<Texture2D>("Area/Containers/Wood/part2"));
            containerPartTextures[(int)ContainerType.Wood].Add(content.Load<Texture2D>("Area/Containers/Wood/part3"));
            containerPartTextures[(int)ContainerType.Wood].Add(content.Load<Texture2D>("Area/Containers/Wood/part4"));

            #endregion
            #region Explosive Container
            containerStage0Textures[(int)ContainerType.Explosive].Add(content.Load<Texture2D>("Area/Containers/Explosive/container0a"));
            containerStage0Textures[(int)ContainerType.Explosive].Add(content.Load<Texture2D>("Area/Containers/Explosive/container0b"));

            containerStage1Textures[(int)ContainerType.Explosive].Add(content.Load<Texture2D>("Area/Containers/Explosive/container1a"));
            containerStage1Textures[(int)ContainerType.Explosive].Add(content.Load<Texture2D>("Area/Containers/Explosive/container1b"));

            containerStage2Textures[(int)ContainerType.Explosive].Add(content.Load<Texture2D>("Area/Containers/Explosive/container2a"));
            containerStage2Textures[(int)ContainerType.Explosive].Add(content.Load<Texture2D>("Area/Containers/Explosive/container2b"));
             
            containerTopTextures[(int)ContainerType.Explosive].Add(content.Load<Texture2D>("Area/Containers/Explosive/top0"));
            containerTopTextures[(int)ContainerType.Explosive].Add(content.Load<Texture2D>("Area/Containers/Explosive/top1"));
            containerBaseTextures[(int)ContainerType.Explosive].Add(content.Load<Texture2D>("Area/Containers/Explosive/base0"));

            containerPartTextures[(int)ContainerType.Explosive].Add(content.Load<Texture2D>("Area/Containers/Explosive/part0"));
            containerPartTextures[(int)ContainerType.Explosive].Add(content.Load<Texture2D>("Area/Containers/Explosive/part1"));
            containerPartTextures[(int)ContainerType.Explosive].Add(content.Load<Texture2D>("Area/Containers/Explosive/part2"));
            containerPartTextures[(int)ContainerType.Explosive].Add(content.Load<Texture2D>("Area/Containers/Explosive/part3"));
            containerPartTextures[(int)ContainerType.Explosive].Add(content.Load<Texture2D>("Area/Containers/Explosive/part4"));

            #endregion
            #region Organic Container
            containerStage0Textures[(int)ContainerType.Organic].Add(content.Load<Texture2D>("Area/Containers/Organic/container0a"));
            containerStage0Textures[(int)ContainerType.Organic].Add(content.Load<Texture2D>("Area/Containers/Organic/container0b"));

            containerStage1Textures[(int)ContainerType.Organic].Add(content.Load<Texture2D>("Area/Containers/Organic/container1a"));
            containerStage1Textures[(int)ContainerType.Organic].Add(content.Load<Texture2D>("Area/Containers/Organic/container1b"));

            containerStage2Textures[(int)ContainerType.Organic].Add(content.Load<Texture2D>("Area/Containers/Organic/container2a"));
            containerStage2Textures[(int)ContainerType.Organic].Add(content.Load<Texture2D>("Area/Containers/Organic/container2b"));
            
            containerTopTextures[(int)ContainerType.Organic].Add(content.Load<Texture2D>("Area/Containers/Organic/top0"));
            containerTopTextures[(int)ContainerType.Organic].Add(content.Load<Texture2D>("Area/Containers/Organic/top1"));
            containerBaseTextures[(int)ContainerType.Organic].Add(content.Load<Texture2D>("Area/Containers/Organic/base0"));

            containerPartTextures[(int)ContainerType.Organic].Add(content.Load<Texture2D>("Area/Containers/Organic/part0"));
            containerPartTextures[(int)ContainerType.Organic].Add(content.Load<Texture2D>("Area/Containers/Organic/part1"));
            containerPartTextures[(int)ContainerType.Organic].Add(content.Load<Texture2D>("Area/Containers/Organic/part2"));
            containerPartTextures[(int)ContainerType.Organic].Add(content.Load<Texture2D>("Area/Containers/Organic/part3"));
            containerPartTextures[(int)ContainerType.Organic].Add(content.Load<Texture2D>("Area/Containers/Organic/part4"));
            #endregion

            fireTexture = content.Load<Texture2D>("Particles/fire");
            impactTexture = content.Load<Texture2D>("Particles/explosion");

            fireLightMask = new XNSprite(content.Load<Texture2D>("Area/lightmask"));
            fireLightMask.Scale = new Vector2(2f);

            shadow = new XNSprite(content.Load<Texture2D>("Area/shadow"));
            shadow.SortLevel = 7; 

            // These two sounds are used for all three container types.
            breakSound = content.Load<SoundEffect>("Area/Containers/Sounds/woodbreak");
            destroySound = content.Load<SoundEffect>("Area/Containers/Sounds/wooddestroy");

        }

        /// <summary>
        /// Setup the container
        /// </summary>
        /// <param name="type"></param>
        /// <param name="energy"></param>
        /// <param name="area"></param>
        /// <param name="section"></param>
        /// <param name="offset"></param>
        public void Initialise(ContainerType type, int energy, Area area, Section section, Vector2 offset)
        {
            // The variation is random within the stage 0 list for the chosen type. For example,
            // with two entries it is 0 or 1.
            variation = XNMath.Random.Next(containerStage0Textures[(int)type].Count);
            base.Initialise(containerStage0Textures[(int)type][variation]);
            
            Type = type;
            this.area = area;
            this.Section = section;

            stage = 0;
            baseEnergy = energy;
            this.energy = energy;
            // Clearing the pool frees all ten slots for fragments of this new use of the instance.
            parts.Clear();
            onFire = false;
            timeToExplode = TimeSpan.FromSeconds(2);
            State = ContainerState.Closed;
            Colour = Color.White;
            Position = section.Position + offset;
            // Recorded after the section offset has been applied, so Reset returns to the spawn
            // spot and not to a knocked-back one.
            resetPosition = Position;

            pickupItems.Clear();

            // Organic containers get a random size and a smaller tilt range. The other types have
            // a fixed scale of 2.5.
            if (Type == ContainerType.Organic)
            {
                Scale = new Vector2(XNMath.RandomBetween(2.5f, 3.5f));
                Rotation = XNMath.RandomBetween(-0.05f, 0.05f);
            }
            else
            {
                Scale = new Vector2(2.5f);
                Rotation = XNMath.RandomBetween(-0.1f, 0.1f);
            }

            // Next(2) returns 0 or 1, so the sprite is mirrored half of the time.
            Effect = XNMath.Random.Next(2) == 1 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
        }

        /// <summary>
        /// Sets the damage stage (i.e. how cracked the thing looks, and its texture set!)
        /// </summary>
        /// <param name="stage"></param>
        public void SetDamageStage(int stage)
        {
            this.stage = stage;
            // Integer division sets the energy for the stage. For example, with baseEnergy 10, 10
            // / 3 is 3, so stage 1 gives 7 and stage 2 gives 4.
            energy = baseEnergy - (baseEnergy / 3 * stage);

            // The current placement is captured here and reapplied after base.Initialise, so the
            // texture swap leaves position, tilt and size as they were.
            Vector2 oldPosition = Position;
            float oldRotation = Rotation;
            Vector2 oldScale = Scale;
            // Any stage other than 0, 1 or 2 still changes the stage and energy but keeps the
            // current texture.
            switch (stage)
            {
                case 0:
                    base.Initialise(containerStage0Textures[(int)Type][variation]);
                    break;
                case 1:
                    base.Initialise(containerStage1Textures[(int)Type][variation]);
                    break;
                case 2:
                    base.Initialise(containerStage2Textures[(int)Type][variation]);
                    break;
            }
            Position = oldPosition;
            Rotation = oldRotation;
            Scale = oldScale;
            
        }

        /// <summary>
        /// Reset the container in case of a new game 
        /// </summary>
        public void Reset()
        {
            // Unlike Initialise, this keeps the type, variation, area and section and does not
            // roll a new variation.
            base.Initialise(containerStage0Textures[(int)Type][variation]);
            stage = 0;
            energy = baseEnergy;
            parts.Clear();
            onFire = false;
            timeToExplode = TimeSpan.FromSeconds(2);
            State = ContainerState.Closed;
            Colour = Color.White;
            Position = resetPosition;

            pickupItems.Clear(); 

            if (Type == ContainerType.Organic)
            {
                Scale = new Vector2(XNMath.RandomBetween(2.5f, 3.5f));
                Rotation = XNMath.RandomBetween(-0.05f, 0.05f);
            }
            else
            {
                Scale = new Vector2(2.5f);
                Rotation = XNMath.RandomBetween(-0.1f, 0.1f);
            }

            Effect = XNMath.Random.Next(2) == 1 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
        }

        /// <summary>
        /// Update each part, and the particle system if required
        /// </summary>
        /// <param name="elapsed"></param>
        public void Update(TimeSpan elapsed)
        {
            // Collisions and the fuse only matter while the container is intact. Once Explode sets
            // Destroyed, this block is skipped, so Explode runs only once from here.
            if (State == ContainerState.Closed)
            {
                HandleCollisions();

                if (onFire)
                {
                    // Once ignited, the container bursts about two seconds later even if nothing
                    // hits it.
                    timeToExplode -= elapsed;

                    if (timeToExplode.TotalSeconds <= 0)
                    {
                        // A zero direction with fromFire true sends Explode down the fire path,
                        // which sprays in a full circle.
                        Explode(Vector2.Zero, true);
                    }

                    // Flame particles are emitted at a random horizontal offset of up to 10 either
                    // side, 10 units above the centre.
                    fireParticles.Add(new Vector2(Position.X + XNMath.RandomBetween(-10, 10), Position.Y - 10));
                }
            }

            // Fragments are updated whatever the state, so pieces thrown by the explosion keep
            // flying after destruction.
            foreach (XNPool<ContainerPart>.Node node in parts.ActiveNodes)
            {
                node.Item.Update(elapsed);
            }

            fireParticles.Update(elapsed);
            impactParticles.Update(elapsed);
        }

        /// <summary>
        /// Check if it collides with fire objects; if so, ignite
        /// </summary>
        private void HandleCollisions()
        {
            // Only fires in the same Section are checked, and the loop stops at the first overlap
            // because one ignition is enough.
            if (!onFire)
            {
                foreach (XNPool<Fire>.Node node in Fires.AllFires.ActiveNodes)
                {
                    Fire f = node.Item;
                    if (f.Section == Section)
                    {
                        if (XNMath.CirclesIntersect(f.BoundingCircle(), BoundingCircle()))
                        {
                            // A zero-damage hit with ignite set lights the container and drops
                            // energy to 1. If the container is still at stage 0 with baseEnergy
                            // 10, that 1 is at or below 6, so the stage 1 crack and its fragments
                            // are triggered too.
                            Hit(0, Vector2.Zero, true);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives the container a pickup item for it's unlocking
        /// </summary>
        /// <param name="type"></param>
        public void GivePickup(PickupType type)
        {
            // Duplicates are kept, and each entry spawns its own pickup when the container
            // explodes.
            pickupItems.Add(type);
        }

        /// <summary>
        /// The container has been hit either by a player, or by fire
        /// </summary>
        /// <param name="damage"></param>
        /// <param name="direction"></param>
        /// <param name="ignite"></param>
        public void Hit(int damage, Vector2 direction, bool ignite = false)
        {
            // If hitting with fire, set to on fire!
            if (!onFire && Type != ContainerType.Organic)
            {
                // Organic containers never catch fire. For the others, ignition sets energy to 1,
                // so the next damaging hit explodes the container with onFire true and takes the
                // fire path.
                onFire = ignite;
                if (onFire)
                {
                    Colour = new Color(150, 150, 150);
                    energy = 1;
                }
            }

            // Knockback, the sound, the re-tilt and impact particles only happen for real damage.
            // A pure ignition call skips them.
            if (damage > 0)
            {
                Position += direction * 2;

                hitSoundI = XNSound.PlayIfFinished(hitSoundI, "woodhit", 1f, 0f, Position, area.Camera.Position);

                if (Type == ContainerType.Organic)
                {
                    Rotation = XNMath.RandomBetween(-0.05f, 0.05f);
                }
                else
                {
                    Rotation = XNMath.RandomBetween(-0.1f, 0.1f);
                }
                float minAngle;
                float maxAngle;
                // The impact spray goes back toward where the hit came from, within 0.5 radians
                // either side of the reversed direction. A zero direction sprays in a full circle.
                if (direction != Vector2.Zero)
                {
                    float angle = XNMath.AngleFromDirection(-direction);
                    minAngle = angle - 0.5f;
                    maxAngle = angle + 0.5f;
                }
                else
                {
                    minAngle = 0f;
                    maxAngle = XNMath.PiTimes2;
                }
                impactParticles.Add(Position, Color.White, Color.White, minAngle, maxAngle); 
            }

            // If energy reaches zero or below, the container explodes. Otherwise the crack
            // thresholds are checked.
            energy -= damage;
            if (energy <= 0)
            {
                Explode(direction, onFire);
            }
            else
            {
                // Fragments from a crack fly along the hit direction, within 1 radian either side.
                float angle = XNMath.AngleFromDirection(direction);

                // The stage 2 test comes first and requires stage 1, so stages cannot be skipped.
                // With baseEnergy 10, a single hit from 10 down to 2 only reaches stage 1, and the
                // next surviving hit moves it to stage 2.
                if (energy <= baseEnergy / 3 && stage == 1)
                {
                    Vector2 oldPosition = Position;
                    float oldRotation = Rotation;
                    Vector2 oldScale = Scale;
                    base.Initialise(containerStage2Textures[(int)Type][variation]);
                    Position = oldPosition;
                    Rotation = oldRotation;
                    Scale = oldScale;

                    // The stage 2 crack throws off a lid and two fragments. Each spawn is skipped
                    // when the ten-slot pool is full.
                    if (parts.AvailableCount > 0)
                        parts.Get().Item.Initialise(containerTopTextures[(int)Type][XNMath.Random.Next(containerTopTextures[(int)Type].Count)], Position, Scale, angle - 1, angle + 1, area, Section);

                    for (int i = 0; i < 2; i++)
                    {
                        if (parts.AvailableCount > 0)
                            parts.Get().Item.Initialise(containerPartTextures[(int)Type][XNMath.Random.Next(containerPartTextures[(int)Type].Count)], Position, Scale, angle - 1, angle + 1, area, Section);
                    }

                    // The shake here is weaker than the one in Explode, which uses 10.
                    GameplayScreen.Instance.Shake(Player.PlayerOne.PlayerIndex, 5f, TimeSpan.FromMilliseconds(50));

                    XNSound.Play(breakSound, 1f, 0f, Position, area.Camera.Position);

                    stage = 2;
                }
                else if (energy <= (baseEnergy / 3) * 2 && stage == 0)
                {
                    Vector2 oldPosition = Position;
                    float oldRotation = Rotation;
                    Vector2 oldScale = Scale;
                    base.Initialise(containerStage1Textures[(int)Type][variation]);
                    Position = oldPosition;
                    Rotation = oldRotation;
                    Scale = oldScale;

                    for (int i = 0; i < 2; i++)
                    {
                        if (parts.AvailableCount > 0)
                            parts.Get().Item.Initialise(containerPartTextures[(int)Type][XNMath.Random.Next(containerPartTextures[(int)Type].Count)], Position, Scale, angle - 1, angle + 1, area, Section);
                    }

                    GameplayScreen.Instance.Shake(Player.PlayerOne.PlayerIndex, 5f, TimeSpan.FromMilliseconds(50));

                    XNSound.Play(breakSound, 1f, 0f, Position, area.Camera.Position);

                    stage = 1;
                }
            }
        }

        /// <summary>
        /// Blat open a random number of bits, spawn coins, items, or fire, and generally make a mess!
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="fromFire"></param>
        private void Explode(Vector2 direction, bool fromFire)
        {
            // A normal burst spreads fragments and loot within 1 radian either side of the hit
            // direction.
            float angle = XNMath.AngleFromDirection(direction);
            float minAngle = angle - 1;
            float maxAngle = angle + 1;

            // A fire burst sprays in every direction and spawns fire instead of treasure or an
            // imp.
            if (fromFire)
            {
                minAngle = 0;
                maxAngle = XNMath.PiTimes2;
                    
                Fires.Add(10, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), Position, 0f, XNMath.PiTimes2, 5f, 30f, area, Section);
            }
            else
            {
                // Treasure has a 1 in 4 chance, with a value from 5 to 20 because the upper bound
                // of Next is exclusive. Only if that fails does an imp get a 1 in 10 chance, which
                // is 3 in 40 overall. Mayhem mode skips both.
                if (!GameplayScreen.Instance.Mayhem)
                {
                    if (XNMath.Random.Next(4) == 1)
                    {
                        Treasure.Add(TreasureItem.ItemRarity.Any, XNMath.Random.Next(5, 21), Position, minAngle, maxAngle, area, Section);
                    }
                    else if (XNMath.Random.Next(10) == 1)
                    {
                        area.SpawnImp(Section);
                    }
                }
            }

            // Given pickups are spawned on both paths and then cleared, so they drop only once.
            foreach (PickupType type in pickupItems)
            {
                Pickup.Add(type, Position, minAngle, maxAngle, area, Section);
            }
            pickupItems.Clear();

            // The lid is only thrown if it was not already thrown off at the stage 2 crack.
            if (stage < 2 && parts.AvailableCount > 0)
                parts.Get().Item.Initialise(containerTopTextures[(int)Type][XNMath.Random.Next(containerTopTextures[(int)Type].Count)], Position, Scale, minAngle, maxAngle, area, Section);

            if (parts.AvailableCount > 0)
                parts.Get().Item.Initialise(containerBaseTextures[(int)Type][XNMath.Random.Next(containerBaseTextures[(int)Type].Count)], Position, Scale, minAngle, maxAngle, area, Section);

            // The counter starts from the free count before any Get calls, so the loop fills
            // exactly the remaining slots. For example, after both cracks (five parts) and the
            // base (six), four more fragments are thrown, making ten.
            for (int i = parts.AvailableCount; i > 0; i--)
            {
                parts.Get().Item.Initialise(containerPartTextures[(int)Type][XNMath.Random.Next(containerPartTextures[(int)Type].Count)], Position, Scale, minAngle, maxAngle, area, Section);
            }
            // The tint applies to every active part, including fragments already thrown by earlier
            // cracks.
            if (fromFire)
            {
                foreach (XNPool<ContainerPart>.Node node in parts.ActiveNodes)
                {
                    node.Item.Colour = new Color(50, 50, 50);
                }
            }
            else
            {
                // In these three environments fragments are dimmed. In any other environment they
                // keep their colour.
                switch (area.Environment)
                {
                    case Area.AreaEnvironment.Underground:
                    case Area.AreaEnvironment.Chambers:
                    case Area.AreaEnvironment.Infested:
                        foreach (XNPool<ContainerPart>.Node node in parts.ActiveNodes)
                        {
                            node.Item.Colour = new Color(100, 100, 100);
                        }
                        break;
                }
            }

            GameplayScreen.Instance.Shake(Player.PlayerOne.PlayerIndex, 10f, TimeSpan.FromMilliseconds(50));
            XNSound.Play(destroySound, 1f, 0f, Position, area.Camera.Position);

            // Only explosive containers ask the area to spawn a container entity where they break.
            if (Type == ContainerType.Explosive)
            {
                area.SpawnContainerEntity(Section);
            }

            State = ContainerState.Destroyed;
        }

        /// <summary>
        /// The glow is drawn only while the container is intact and burning.
        /// </summary>
        public void DrawLightMask(SpriteBatch batch)
        {
            if (State == ContainerState.Closed)
            {
                if (onFire)
                {
                    fireLightMask.Position = Position;
                    fireLightMask.Draw(batch);
                }
            }
        }

        /// <summary>
        /// Draw drawable parts if closed, including the actual container
        /// </summary>
        /// <param name="batch"></param>
        public void Draw(SpriteBatch batch)
        {
            if (State == ContainerState.Closed)
            {
                // The shadow sits 0.45 of the sprite's height below its centre and scales with its
                // width. For example, a width of 40 gives a shadow scale of 2.
                shadow.Position = new Vector2(Position.X, Position.Y + (Height * 0.45f));
                shadow.Scale = new Vector2(Width / 20f);
                shadow.Draw(batch);

                base.Draw(batch);

                // Flame particles are drawn only while burning and intact, although Update keeps
                // updating them after destruction.
                if (onFire)
                {
                    fireParticles.Draw(batch);
                }
            }

            // Fragments and impact particles are drawn in both states, so the debris stays visible
            // after the body disappears.
            foreach (XNPool<ContainerPart>.Node node in parts.ActiveNodes)
            {
                node.Item.Draw(batch);
            }

            impactParticles.Draw(batch);
        }
    }
}
