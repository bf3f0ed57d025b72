/*
 * Simulates and draws the dungeon's enemies, keeping every live instance in a shared static list
 * that also serves for targeting queries and enemy-to-enemy collision. The static Initialise must
 * run first because the constructor uses the textures it loads; after that, each enemy is set up
 * with Initialise(area, section), and the game loop calls UpdateStatic once per frame, Update on
 * each enemy, then DrawAll. During Update and Move, the enemy is resolved against walls,
 * containers, the chest, other enemies, the player and hazards, and status effects are swapped on
 * contact. Hit reduces Health and applies knockback, and Kill spawns gibs, drops, score and sounds
 * before the enemy is marked Dead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XN;
using Microsoft.Xna.Framework.Audio;

namespace Dungeon
{
    public class Enemy : XN4DirectionSprite
    {
        /// <summary>
        /// Stored by the static Initialise so derived enemy types can load their own content.
        /// </summary>
        protected static ContentManager Content;

        /// <summary>
        /// Every initialised enemy, dead ones included, because DrawAll still draws dead enemies
        /// for their blood streaks and pools; cleared only by Reset.
        /// </summary>
        public static List<Enemy> AllEnemies;
        /// <summary>
        /// Incremented in Initialise and decremented by both Kill and Finish.
        /// </summary>
        public static int AliveCount;

        public enum EnemyState
        {
            Inactive,
            Active,
            Dead,
        }

        public enum EnemyType
        {
            Normal,
            Boss,
        }

        public EnemyType Type;
        public EnemyState State;
        public Area Area;
        public Section Section;

        private static Texture2D fireTexture;
        private static Texture2D streakTexture;
        private static Texture2D[] bloodTextures;

        private static XNParticleSystem bloodParticles;
        /// <summary>
        /// Time since the last Mayhem kill; Kill resets it to zero and UpdateStatic ends the combo
        /// once it passes one second.
        /// </summary>
        private static TimeSpan comboTime;
        /// <summary>
        /// Number of kills in the current Mayhem chain, shared by all enemies and used as the score
        /// multiplier in Kill.
        /// </summary>
        private static int combo;
        /// <summary>
        /// A single sprite repositioned and drawn once for each burning enemy in DrawLightMasks.
        /// </summary>
        private static XNSprite fireLightMask;

        private XNParticleSystem fire;
        private XNSprite bloodStreak;
        private XNSprite bloodPool;

        private bool drawBloodStreak;

        /// <summary>
        /// Angle window in radians for blood particles, set by Hit and Kill to 0.5 either side of
        /// the direction opposite the blow, or the full circle when no direction is given.
        /// </summary>
        private float minAngle;
        private float maxAngle;

        /// <summary>
        /// Pickup types queued by GivePickup and dropped and cleared in Kill.
        /// </summary>
        private List<PickupType> pickups;

        public int Health;
        public StatusEffects Effects;
        public StatusEffects ImmuneEffects;

        /// <summary>
        /// Countdown of the burn; when it reaches zero in Update the enemy is killed.
        /// </summary>
        TimeSpan fireTime;
        private TimeSpan changeDirectionTime;

        protected Vector2 moveDirection;
        private float rotation;
        /// <summary>
        /// Knockback strength set by Hit and decayed in Update while hit is true.
        /// </summary>
        private float force;

        private bool hit;
        /// <summary>
        /// Set once the enemy catches fire; while true, walls reflect the movement direction and
        /// Hit no longer overrides it.
        /// </summary>
        private bool flee;

        /// <summary>
        /// Countdown to the next water ripple, drained in proportion to the distance moved.
        /// </summary>
        private TimeSpan particleDelay;

        private static XNParticleSystem dustParticles;

        protected bool hasDustTrail;

        /// <summary>
        /// Stored by Update so Move, which only receives a displacement, can scale the ripple rate
        /// by frame time.
        /// </summary>
        private TimeSpan elapsedGameTime;

        public bool DoesDamageOnContact;
        public bool Collidable;

        protected bool HasControl;
        /// <summary>
        /// Once true, Draw no longer renders the body or the fire trail.
        /// </summary>
        protected bool Gibbed;
        protected int Score;

        private GibType gibType;
        private float minGibScale;
        private float maxGibScale;
        private bool organic;

        /// <summary>
        /// Set by Update on the first frame spent Dead; Draw only shows the blood pool after that.
        /// </summary>
        public bool Finished;

        /// <summary>
        /// One shared shadow sprite, moved and scaled for each enemy in DrawAll.
        /// </summary>
        private static XNSprite shadow;
        protected Vector2 shadowOffset;
        protected Vector2 shadowScale;
        protected bool drawShadow;

        private static SoundEffect fireSound;
        private static SoundEffect[] organicKillSounds;

        public Enemy()
        {
            // The constructor reads textures loaded by the static Initialise, so that method must
            // run before any enemy is created.
            bloodStreak = new XNSprite();
            bloodStreak.Initialise(streakTexture);
            // Moves the origin to 100 pixels above the streak's bottom edge, so the rotation in
            // Kill pivots near that end of the streak.
            bloodStreak.Origin = new Vector2(bloodStreak.Origin.X, bloodStreak.Height - 100);
            bloodStreak.SortLevel = 9;

            bloodPool = new XNSprite();
            // Picks one of the three pool textures at random for this enemy.
            bloodPool.Initialise(bloodTextures[XNMath.Random.Next(3)]);
            bloodPool.Rotation = XNMath.RandomBetween(0, MathHelper.TwoPi);
            bloodPool.SortLevel = 9;

            fire = new ParticleFireTrail(fireTexture, 50);
            fire.SortLevel = 2;

            pickups = new List<PickupType>();

            hasDustTrail = true;
            drawShadow = true;

            Type = EnemyType.Normal;
            SortLevel = 5;
            DepthSort = true;
        }

        public static void Initialise(ContentManager content)
        {
            Content = content;
            
            fireTexture = content.Load<Texture2D>("Particles/fire");
            streakTexture = content.Load<Texture2D>("Enemies/Textures/streak");

            bloodTextures = new Texture2D[3];

            for(int i=0; i<3; i++)
            {
                // Asset names are numbered pool1 to pool3, while the kill sounds below use
                // organickill0 to organickill2.
                bloodTextures[i] = content.Load<Texture2D>("Enemies/Textures/pool" + (i+1));
            }

            bloodParticles = new ParticleBlood(content.Load<Texture2D>("Particles/explosion"), 50);
            bloodParticles.SortLevel = 2;

            dustParticles = new ParticleDust(content.Load<Texture2D>("Particles/trail"), 100);
            dustParticles.SortLevel = 6;

            shadow = new XNSprite(content.Load<Texture2D>("Area/shadow"));
            shadow.SortLevel = 7;

            fireLightMask = new XNSprite(content.Load<Texture2D>("Area/lightmask"));
            fireLightMask.Scale = new Vector2(2);

            organicKillSounds = new SoundEffect[3];

            for(int i=0; i<3; i++)
            {
                organicKillSounds[i] = content.Load<SoundEffect>("Enemies/Sounds/organickill" + i);
            }

            fireSound = content.Load<SoundEffect>("Sounds/fire");

            AllEnemies = new List<Enemy>();
        }

        /// <summary>
        /// Clears shared particles, the enemy list, the alive count and the combo so the next level
        /// starts empty.
        /// </summary>
        public static void Reset()
        {
            bloodParticles.Clear();
            dustParticles.Clear();

            AllEnemies.Clear();
            AliveCount = 0;

            combo = 0;
            comboTime = TimeSpan.Zero;
        }

        public virtual void Initialise(Area area, Section section)
        {
            Area = area;
            Section = section;

            // Section is assigned before SetGibType because that method reads Section.Surface to
            // choose blood colours.
            Position = section.Position;

            SetGibType(GibType.Red, 2, 8, true);

            Effects = new StatusEffects();
            ImmuneEffects = new StatusEffects();

            DoesDamageOnContact = true;

            Collidable = true;
            HasControl = true;
            Finished = false;
            flee = false;
            hit = false;
            Gibbed = false;

            drawBloodStreak = false;

            pickups.Clear();

            SetAnimation(0);
            SetView((SpriteView)XNMath.Random.Next(4));

            State = EnemyState.Active;

            // Removing the instance first keeps it in the list only once when a pooled enemy is
            // initialised again.
            if(AllEnemies.Contains(this))
            {
                AllEnemies.Remove(this);
            }

            AllEnemies.Add(this);
            AliveCount++;
        }

        public static void UpdateStatic(TimeSpan elapsed)
        {
            // Combos only run in Mayhem; once more than one second passes without a kill, a
            // multi-kill chain is announced at the player and the counter resets. Example: kills
            // at 0.0, 0.4 and 0.9 seconds leave combo at 3, and at about 1.9 seconds "3 x combo"
            // appears.
            if(GameplayScreen.Instance.Mayhem && combo > 0)
            {
                comboTime += elapsed;

                if(comboTime.TotalSeconds > 1)
                {
                    if(combo > 1)
                    {
                        FloatingTexts.Add(Player.PlayerOne.Position, 1, Color.White, combo + " x combo", FloatingTextStyle.Expand);
                    }

                    combo = 0;
                }
            }

            bloodParticles.Update(elapsed);
            dustParticles.Update(elapsed);
        }

        public override void Update(TimeSpan elapsed)
        {
            elapsedGameTime = elapsed;

            if(State == EnemyState.Active)
            {
                HandleCollisions();

                if(Effects.Fire)
                {
                    fireTime -= elapsed;
                    fire.Add(Position);
                    // A burning enemy runs at 0.2 units per millisecond in its random flee
                    // direction and loses control until fireTime runs out and Kill is called.
                    // TimeSpan.Milliseconds is only the millisecond component, which equals the
                    // frame time when the frame is shorter than a second.
                    Move(moveDirection * (0.2f * elapsed.Milliseconds));

                    if(fireTime.TotalSeconds <= 0)
                    {
                        Kill(moveDirection);
                    }
                }
                else if(hit)
                {
                    // Knockback: with force 10 and a 16 ms frame, the enemy moves 10 × 0.05 × 16 =
                    // 8 units and force drops by 0.8, so a force of 10 fades out over 200 ms, and
                    // control returns when it reaches zero.
                    Move(moveDirection * (force * 0.05f * elapsed.Milliseconds));
                    force -= 0.05f * elapsed.Milliseconds;
                    hit = force > 0;
                    HasControl = !hit;
                }
            }
            else if(State == EnemyState.Dead)
            {
                // Finished lets Draw show the blood pool, which is pinned to the final position of
                // the corpse.
                Finished = true;
                bloodPool.Position = Position;
            }

            fire.Update(elapsed);
        }

        /// <summary>
        /// Picks a new random direction every three seconds and walks at 0.05 units per
        /// millisecond; subclasses call this from their own update.
        /// </summary>
        protected void Wander(TimeSpan elapsed)
        {
            changeDirectionTime -= elapsed;

            if(changeDirectionTime.TotalSeconds <= 0)
            {
                moveDirection = XNMath.DirectionFromAngle(XNMath.RandomBetween(0, MathHelper.TwoPi));
                changeDirectionTime = TimeSpan.FromSeconds(3);
            }

            Move(moveDirection * (0.05f * elapsed.Milliseconds));
        }

        public void Move(Vector2 amount)
        {
            if(amount != Vector2.Zero)
            {
                Position += amount;
                // The direction of this step chooses which of the four sprite views faces the
                // movement.
                SetView(MathHelper.ToDegrees(XNMath.AngleFromDirection(amount)));

                // Section edges only block movement when the neighbouring grid cell on that side
                // is a wall; open sides are recorded in corner so a diagonal wall can be handled
                // afterwards. Corrections are gathered in pos and applied together.
                RectangleF bounds = BaseRectangle();
                Vector2 pos = Position;
                Vector2 diff = Vector2.Zero;

                Point corner = Point.Zero;

                if(bounds.Top < Section.Top)
                {
                    diff.Y = Section.Top - bounds.Top;

                    if(Area.IsWall(Section.GridPosition.X, Section.GridPosition.Y - 1))
                    {
                        pos.Y += diff.Y;

                        if(flee)
                        {
                            // While fleeing, the enemy bounces off the wall by flipping that
                            // component of its direction.
                            moveDirection.Y = -moveDirection.Y;
                        }

                        OnCollision(CollisionType.Wall);
                    }
                    else
                    {
                        corner.Y = -1;
                    }
                }
                else if(bounds.Bottom > Section.Bottom)
                {
                    diff.Y = Section.Bottom - bounds.Bottom;

                    if(Area.IsWall(Section.GridPosition.X, Section.GridPosition.Y + 1))
                    {
                        pos.Y += diff.Y;

                        if(flee)
                        {
                            moveDirection.Y = -moveDirection.Y;
                        }

                        OnCollision(CollisionType.Wall);
                    }
                    else
                    {
                        corner.Y = 1;
                    }
                }

                if(bounds.Left < Section.Left)
                {
                    diff.X = Section.Left - bounds.Left;

                    if(Area.IsWall(Section.GridPosition.X - 1, Section.GridPosition.Y))
                    {
                        pos.X += diff.X;

                        if(flee)
                        {
                            moveDirection.X = -moveDirection.X;
                        }

                        OnCollision(CollisionType.Wall);
                    }
                    else
                    {
                        corner.X = -1;
                    }
                }
                else if(bounds.Right > Section.Right)
                {
                    diff.X = Section.Right - bounds.Right;

                    if(Area.IsWall(Section.GridPosition.X + 1, Section.GridPosition.Y))
                    {
                        pos.X += diff.X;

                        if(flee)
                        {
                            moveDirection.X = -moveDirection.X;
                        }

                        OnCollision(CollisionType.Wall);
                    }
                    else
                    {
                        corner.X = 1;
                    }
                }

                // When the enemy overhangs two open sides and the diagonal cell is a wall, it is
                // pushed out along the axis with the smaller overlap. Example: diff (-5, 2)
                // corrects Y by 2 and leaves the X overhang.
                if(corner.X != 0 && corner.Y != 0 && Area.IsWall(Section.GridPosition.X + corner.X, Section.GridPosition.Y + corner.Y))
                {
                    if(Math.Abs(diff.X) > Math.Abs(diff.Y))
                    {
                        pos.Y += diff.Y;
                    }
                    else
                    {
                        pos.X += diff.X;
                    }
                }

                Position = pos;

                // After the correction, crossing a section edge moves the enemy into the
                // neighbouring section through Area.Grid, which maps grid cells to indices in
                // Area.Sections. The vertical check runs before the horizontal one, so the
                // horizontal check uses the section that was just updated.
                if((int)Position.Y < Section.Top)
                {
                    Section = Area.Sections[Area.Grid[Section.GridPosition.X, Section.GridPosition.Y - 1]];
                }
                else if((int)Position.Y > Section.Bottom)
                {
                    Section = Area.Sections[Area.Grid[Section.GridPosition.X, Section.GridPosition.Y + 1]];
                }

                if((int)Position.X < Section.Left)
                {
                    Section = Area.Sections[Area.Grid[Section.GridPosition.X - 1, Section.GridPosition.Y]];
                }
                else if((int)Position.X > Section.Right)
                {
                    Section = Area.Sections[Area.Grid[Section.GridPosition.X + 1, Section.GridPosition.Y]];
                }

                // Closed containers are solid; a burning enemy that touches one also hits it with
                // zero damage.
                foreach(var n in Area.Containers.ActiveNodes)
                {
                    Container c = n.Item;

                    if(c.State == Container.ContainerState.Closed)
                    {
                        Vector2 depth = XNMath.GetIntersectionDepthSingleAxis(BaseRectangle(), c.BaseRectangle());

                        if(depth != Vector2.Zero)
                        {
                            Position += depth;

                            if(Effects.Fire)
                            {
                                c.Hit(0, moveDirection, true);
                            }

                            OnCollision(CollisionType.Container);
                        }
                    }
                }

                if(Area.HasChest && Area.Chest.Section == Section)
                {
                    Vector2 depth = XNMath.GetIntersectionDepthSingleAxis(BaseRectangle(), Area.Chest.BaseRectangle());

                    if(depth != Vector2.Zero)
                    {
                        Position += depth;

                        OnCollision(CollisionType.Chest);
                    }
                }

                // Overlapping live enemies are pushed apart and swap status effects, which is how
                // fire spreads from one enemy to another.
                if(Collidable)
                {
                    for(int i=0; i<AllEnemies.Count; i++)
                    {
                        Enemy e = AllEnemies[i];

                        if(e != this && e.State != EnemyState.Dead && e.Collidable)
                        {
                            Vector2 depth = XNMath.GetIntersectionDepthSingleAxis(BaseRectangle(), e.BaseRectangle());

                            if(depth != Vector2.Zero)
                            {
                                Position += depth;

                                SetStatusEffects(e.Effects, false);
                                e.SetStatusEffects(Effects, false);

                                OnCollision(CollisionType.Enemy);
                            }
                        }
                    }
                }

                if(Section.Surface == SurfaceType.Water)
                {
                    // The ripple timer drains by frame seconds × distance × 0.2. Example: 8 units
                    // in a 16 ms frame takes 25.6 ms off the 50 ms delay, which gives a ripple
                    // about every second frame; an enemy that stands still makes none.
                    particleDelay -= TimeSpan.FromSeconds(elapsedGameTime.TotalSeconds * amount.Length() * 0.2f);

                    if(particleDelay.TotalSeconds <= 0)
                    {
                        Ripples.Add(new Vector2(Position.X, Position.Y + Height / 3), MathHelper.Min(Scale.X, 3));
                        particleDelay = TimeSpan.FromMilliseconds(50);
                    }
                }
                else if(hasDustTrail)
                {
                    if(Section.Surface == SurfaceType.Dust)
                    {
                        // Dust sections leave a dark brown trail, and any other dry surface leaves
                        // a grey one with explicit extra particle parameters.
                        dustParticles.Add(new Vector2(Position.X, Position.Y + Height / 3), new Color(32, 27, 22), Color.MediumPurple);
                    }
                    else
                    {
                        dustParticles.Add(new Vector2(Position.X, Position.Y + Height / 3), new Color(30, 30, 40), new Color(100, 100, 120), 6.1f, 6.46f, 0.5f, 1.2f);
                    }
                }

                if(flee)
                {
                    rotation = XNMath.AngleFromDirection(moveDirection);
                }
            }
        }

        protected virtual void SetView(float angle)
        {
            // Maps an angle in degrees to a view in 90-degree bands centred on 0, 90, 180 and 270
            // degrees; for example, 100 gives Right and 320 gives Back.
            if(angle < 45 || angle > 315)
            {
                SetView(SpriteView.Back);
            }
            else if(angle < 135)
            {
                SetView(SpriteView.Right);
            }
            else if(angle < 225)
            {
                SetView(SpriteView.Front);
            }
            else
            {
                SetView(SpriteView.Left);
            }
        }

        private void HandleCollisions()
        {
            // collisions against the player
            if(Player.PlayerOne.State == Player.PlayerState.Active && !Player.PlayerOne.Chest.Charging)
            {
                // The overlap is ignored while the player's Chest is charging. Otherwise the enemy
                // is pushed off the player, and the two exchange status effects.
                Vector2 diff = XNMath.GetIntersectionDepthSingleAxis(BaseRectangle(), Player.PlayerOne.BaseRectangle());

                if(diff != Vector2.Zero)
                {
                    Position += diff;

                    SetStatusEffects(Player.PlayerOne.Effects, false);
                    Player.PlayerOne.SetStatusEffects(Effects);

                    if(!Effects.Fire)
                    {
                        // Contact deals 3 damage, pushing away from the enemy, only when this
                        // enemy is not burning.
                        Player.PlayerOne.Hit(3, XNMath.GetDirection(Position, Player.PlayerOne.Position), DoesDamageOnContact);
                    }

                    OnCollision(CollisionType.Player);
                }
            }

            foreach(var n in WallShooter.Projectiles.ActiveNodes)
            {
                if(XNMath.CirclesIntersect(n.Item.BoundingCircle(), BoundingCircle()))
                {
                    Hit(n.Item.Strength, n.Item.Direction, 5, new StatusEffects());
                    // Hit projectiles are flagged during the loop and returned together
                    // afterwards, so the active list is not changed while it is being enumerated.
                    WallShooter.Projectiles.FlagForReturn(n);
                }
            }

            WallShooter.Projectiles.ReturnAllFlagged();

            // Only the first floor-spike set in this enemy's section is checked, because of the
            // break; it hurts only while DamageOnContact is positive.
            foreach(var n in Area.SpikesFloor.ActiveNodes)
            {
                FloorSpikes s = n.Item;

                if(s.Section == Section)
                {
                    int damage = s.DamageOnContact;

                    if(damage > 0)
                    {
                        Hit(damage, XNMath.GetDirection(s.Position, Position), 20, new StatusEffects());
                    }

                    break;
                }
            }

            foreach(var n in Area.SpikesWall.ActiveNodes)
            {
                WallSpikes s = n.Item;

                if(s.Section == Section)
                {
                    int damage = s.DamageOnContact;

                    if(damage > 0)
                    {
                        // Wall spikes knock the enemy opposite to the spike's facing direction.
                        Hit(damage, -XNMath.DirectionFromAngle(s.Rotation), 20, new StatusEffects());
                    }

                    break;
                }
            }

            // Enemies that are immune to fire or already burning skip fire hazards; the others
            // take 1 damage and the fire effect, which SetStatusEffects turns into a burn.
            if(!ImmuneEffects.Fire && !Effects.Fire)
            {
                foreach(var n in Fires.AllFires.ActiveNodes)
                {
                    Fire f = n.Item;

                    if(f.Section == Section && XNMath.CirclesIntersect(f.BoundingCircle(), BoundingCircle()))
                    {
                        Hit(1, Vector2.Zero, 5, new StatusEffects(true, false, false));

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the gib type, the blood colours for the streak and pool, and the gib scale
        /// range. Water sections use translucent colours with alpha 50. It reads Section, so
        /// Section must be set before this is called.
        /// </summary>
        protected void SetGibType(GibType type, float minScale, float maxScale, bool organic = true)
        {
            Color color;

            if(Section.Surface == SurfaceType.Water)
            {
                if(type == GibType.Red)
                {
                    color = Color.FromNonPremultiplied(255, 0, 0, 50);
                }
                else if(type == GibType.Green)
                {
                    color = Color.FromNonPremultiplied(182, 198, 0, 50);
                }
                else
                {
                    color = Color.FromNonPremultiplied(128, 0, 128, 50);
                }
            }
            else
            {
                if(type == GibType.Red)
                {
                    color = Color.Red;
                }
                else if(type == GibType.Green)
                {
                    color = new Color(182, 198, 0);
                }
                else
                {
                    color = Color.Purple;
                }
            }

            gibType = type;
            bloodStreak.Colour = color;
            bloodPool.Colour = color;

            bloodPool.Scale = Vector2.One;

            minGibScale = minScale;
            maxGibScale = maxScale;

            this.organic = organic;
        }

        protected void SetShadowProperties(Vector2 scale, Vector2 offset)
        {
            shadowOffset = offset;
            shadowScale = scale;
        }

        /// <summary>
        /// Hook for subclasses, called after each push-out from a wall, container, chest, enemy or
        /// the player.
        /// </summary>
        protected virtual void OnCollision(CollisionType type)
        {
            
        }

        /// <summary>
        /// Only Active enemies react; others return Blocked. Damage above zero sprays particles
        /// coloured by gib type, or white for non-organic enemies, inside the angle window. Zero
        /// damage still applies effects and knockback.
        /// </summary>
        public virtual HitResult Hit(int damage, Vector2 direction, float force = 10f, StatusEffects effects = default)
        {
            if(State == EnemyState.Active)
            {
                if(direction != Vector2.Zero)
                {
                    float angle = XNMath.AngleFromDirection(-direction);

                    minAngle = angle - 0.5f;
                    maxAngle = angle + 0.5f;
                }
                else
                {
                    minAngle = 0;
                    maxAngle = MathHelper.TwoPi;
                }

                if(damage > 0)
                {
                    if(organic)
                    {
                        if(gibType == GibType.Purple)
                        {
                            bloodParticles.Add(Position, Color.Purple, Color.Purple, minAngle, maxAngle);
                        }
                        else if(gibType == GibType.Green)
                        {
                            bloodParticles.Add(Position, Color.Green, Color.Green, minAngle, maxAngle);
                        }
                        else if(gibType == GibType.Red)
                        {
                            bloodParticles.Add(Position, minAngle, maxAngle);
                        }
                    }
                    else
                    {
                        bloodParticles.Add(Position, Color.White, Color.White, minAngle, maxAngle);
                    }
                }

                Health -= damage;

                // Health is clamped at zero and the enemy is killed; otherwise effects and
                // knockback are applied.
                if(Health <= 0)
                {
                    Health = 0;

                    Kill(direction);
                }
                else
                {
                    SetStatusEffects(effects, false);

                    // A fire effect applied just above sets flee, so a burning enemy keeps its
                    // random flee direction and takes no knockback.
                    if(!flee && State == EnemyState.Active)
                    {
                        moveDirection = direction;
                        hit = true;
                    }
                }

                // Force is stored even when the hit kills.
                this.force = force;

                return HitResult.Hit;
            }
            else
            {
                return HitResult.Blocked;
            }
        }

        /// <summary>
        /// Gibs spread within 0.5 radians of the killing direction, while blood particles use the
        /// opposite angle. The blood streak is drawn only for organic enemies killed with a nonzero
        /// direction.
        /// </summary>
        public virtual void Kill(Vector2 direction)
        {
            float angle = XNMath.AngleFromDirection(direction);
            float minGibAngle = angle - 0.5f;
            float maxGibAngle = angle + 0.5f;

            Gibbed = true;
            moveDirection = direction;

            if(direction != Vector2.Zero)
            {
                bloodStreak.Position = Position;
                bloodStreak.Rotation = angle;

                drawBloodStreak = organic;

                angle = XNMath.AngleFromDirection(-direction);

                minAngle = angle - 0.5f;
                maxAngle = angle + 0.5f;
            }
            else
            {
                minAngle = 0;
                maxAngle = MathHelper.TwoPi;
            }
            
            // Ten gibs are spawned, tinted grey when the enemy dies on water.
            Gibs.Add(gibType, Section.Surface == SurfaceType.Water ? new Color(100, 100, 100) : Color.White, 10, Position, minGibAngle, maxGibAngle, minGibScale, maxGibScale, Area, Section);

            foreach(PickupType type in pickups)
            {
                Pickup.Add(type, Position, minGibAngle, maxGibAngle, Area, Section);
            }

            pickups.Clear();

            // Burning to death outside Mayhem drops a rare treasure.
            if(Effects.Fire && !GameplayScreen.Instance.Mayhem)
            {
                Treasure.Add(TreasureItem.ItemRarity.Rare, 1, Position, minAngle, maxAngle, Area, Section);
            }

            // Clearing Effects stops the fire trail and light mask on the corpse.
            Effects = new StatusEffects();

            if(GameplayScreen.Instance.Mayhem)
            {
                combo++;
                comboTime = TimeSpan.Zero;

                // Score is multiplied by the running combo; for example, Score 10 on the third
                // chained kill adds 30.
                int amount = Score * combo;

                Player.PlayerOne.Chest.Score += amount;

                FloatingTexts.Add(Position, 1, Color.SkyBlue, amount.ToString(), FloatingTextStyle.Expand);
            }

            if(Player.PlayerOne.Lucky)
            {
                Treasure.Add(TreasureItem.ItemRarity.Rare, 1, Position, minAngle, maxAngle, Area, Section);
            }

            // Next(25) == 1 gives a 1-in-25 chance of a heart with the Heartbreaker ability.
            if(Player.PlayerOne.Abilities.Contains(Player.PlayerAbilities.Heartbreaker) && XNMath.Random.Next(25) == 1)
            {
                Pickup.Add(PickupType.Heart, Position, minGibAngle, maxGibAngle, Area, Section);
            }

            if(organic)
            {
                XNSound.Play(organicKillSounds[XNMath.Random.Next(3)], 1, 0, Position, Area.Camera.Position);
            }

            State = EnemyState.Dead;
            AliveCount--;
        }

        /// <summary>
        /// Removes the enemy without gibs, drops, score or sound, and hides its body through
        /// Gibbed.
        /// </summary>
        public void Finish()
        {
            Gibbed = true;

            State = EnemyState.Dead;
            AliveCount--;
        }

        public void GivePickup(PickupType type)
        {
            pickups.Add(type);
        }

        /// <summary>
        /// Immune effects are stripped from the incoming effects before merging. Catching fire
        /// takes away control, starts fleeing in a random direction and sets Health to 1, so any
        /// later damaging hit kills. The burn lasts 5 minutes when permanent and 3 seconds
        /// otherwise.
        /// </summary>
        public void SetStatusEffects(StatusEffects effects, bool permanent)
        {
            effects.Remove(ImmuneEffects);

            if(Effects.Add(effects).Fire)
            {
                HasControl = false;
                flee = true;

                if(permanent)
                {
                    fireTime = TimeSpan.FromMinutes(5);
                }
                else
                {
                    fireTime = TimeSpan.FromSeconds(3);
                }

                moveDirection = XNMath.DirectionFromAngle(XNMath.RandomBetween(0, MathHelper.TwoPi));

                Health = 1;

                XNSound.Play(fireSound, 1, 0, Position, Area.Camera.Position);
            }
        }

        /// <summary>
        /// Returns the nearest Active enemy strictly within maxDistance, or null; on a tie the
        /// earlier enemy in the list wins.
        /// </summary>
        public static Enemy GetClosest(Vector2 position, float maxDistance)
        {
            Enemy closest = null;
            float distance = maxDistance;

            foreach(Enemy e in AllEnemies)
            {
                if(e.State == EnemyState.Active)
                {
                    float d = Vector2.Distance(position, e.Position);

                    if(d < distance)
                    {
                        distance = d;
                        closest = e;
                    }
                }
            }

            return closest;
        }

        /// <summary>
        /// As above, but the enemy must also be nearer to position than to closerThanPosition.
        /// </summary>
        public static Enemy GetClosest(Vector2 position, Vector2 closerThanPosition, float maxDistance)
        {
            Enemy closest = null;
            float distance = maxDistance;

            foreach(Enemy e in AllEnemies)
            {
                if(e.State == EnemyState.Active)
                {
                    float d = Vector2.Distance(position, e.Position);
                    float d0 = Vector2.Distance(closerThanPosition, e.Position);

                    if(d < d0 && d < distance)
                    {
                        distance = d;
                        closest = e;
                    }
                }
            }

            return closest;
        }

        /// <summary>
        /// As the first overload, but the enemy's angle from position must lie strictly between
        /// startAngle and endAngle, compared as raw values.
        /// </summary>
        public static Enemy GetClosest(Vector2 position, float startAngle, float endAngle, float maxDistance)
        {
            Enemy closest = null;
            float distance = maxDistance;

            foreach(Enemy e in AllEnemies)
            {
                if(e.State == EnemyState.Active)
                {
                    float d = Vector2.Distance(position, e.Position);

                    if(d < distance)
                    {
                        float angle = XNMath.AngleFromDirection(XNMath.GetDirection(position, e.Position));

                        if(angle > startAngle && angle < endAngle)
                        {
                            distance = d;
                            closest = e;
                        }
                    }
                }
            }

            return closest;
        }

        public static void DrawLightMasks(SpriteBatch batch)
        {
            foreach(Enemy e in AllEnemies)
            {
                if(e.State != EnemyState.Dead && e.Effects.Fire)
                {
                    fireLightMask.Position = e.Position;
                    fireLightMask.Draw(batch);
                }
            }
        }

        public static void DrawAll(TimeSpan elapsed, SpriteBatch batch)
        {
            // Shadows are drawn only for Active enemies, but every enemy is drawn so that dead
            // ones can still show blood. Shared dust and blood particles are drawn after all
            // enemies.
            foreach(Enemy e in AllEnemies)
            {
                if(e.State == EnemyState.Active)
                {
                    if(e.drawShadow)
                    {
                        shadow.Position = e.Position + e.shadowOffset;
                        shadow.Scale = e.shadowScale;
                        shadow.Draw(batch);
                    }
                }

                e.Draw(elapsed, batch);
            }

            dustParticles.Draw(batch);
            bloodParticles.Draw(batch);
        }

        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            // The body and fire trail disappear once gibbed; the blood streak and pool show for
            // dead enemies except in Mayhem.
            if(!Gibbed)
            {
                base.Draw(elapsed, batch);

                if(Effects.Fire)
                {
                    fire.Draw(batch);
                }
            }

            if(State == EnemyState.Dead && !GameplayScreen.Instance.Mayhem)
            {
                if(drawBloodStreak)
                {
                    bloodStreak.Draw(batch);
                }

                if(Finished && organic)
                {
                    bloodPool.Draw(batch);
                }
            }
        }
    }
}
