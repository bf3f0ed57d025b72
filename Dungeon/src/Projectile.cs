/*
 * Moves a sprite across a grid of sections each frame, switching to a neighbouring section when it
 * passes an edge and either bouncing off or ending at walls. Initialise sets up a straight shot,
 * and InitialiseTimed builds on it for a hopping, slowing projectile with a lifetime and a drop
 * shadow. The static Initialise loads the shared shadow sprite, so it must run before any timed
 * projectile is drawn. Update counts down the lifetime and, while the projectile is Active,
 * applies hop height and deceleration before Move handles section changes and wall hits through
 * Area.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XN;

namespace Dungeon
{
    public class Projectile : XNSprite
    {
        /// <summary>
        /// Update only moves a projectile while it is Active; Stopped is set when a timed
        /// projectile's speed reaches zero, TimeUp when its lifetime runs out, and Finished when a
        /// normal projectile hits a wall.
        /// </summary>
        public enum ProjectileState { Active, Stopped, TimeUp, Finished };
        public enum ProjectileType { Normal, Timed };

        public Area Area;
        public Section Section;
        public ProjectileType Type;
        public ProjectileState State;
        public int Strength;
        public Vector2 Direction;
        public float Speed;
        public Texture2D ImpactTexture;
        public bool Deflectable;
        public bool Deflected;

        private TimeSpan lifeTime;
        private float rotationSpeed;
        /// <summary>
        /// Shared by every instance and null until the static Initialise has run; Draw repositions
        /// it before each use.
        /// </summary>
        private static XNSprite shadow;
        private Vector2 shadowPosition;

        /// <summary>
        /// y is the vertical offset added to Position each frame for a timed projectile, rising
        /// from -yCap to yCap; yCap then drops by 2 per hop (6, 4, 2, 0).
        /// </summary>
        private float y;
        private float yCap;

        public int Tag;

        /// <summary>
        /// Initialise sets these again, so a projectile that stopped (sort level 6, no depth sort)
        /// gets them back when initialised anew.
        /// </summary>
        public Projectile()
        {
            SortLevel = 5;
            DepthSort = true;
        }

        public static void Initialise(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            shadow = new XNSprite(content.Load<Texture2D>("Area/shadow"));
            shadow.Scale = new Vector2(2f);
            shadow.SortLevel = 7;
        }

        public virtual void Initialise(Area area, Section section, Texture2D texture,
            Texture2D impact, int strength, Vector2 position, Vector2 direction, float speed, float rotationSpeed)
        {
            base.Initialise(texture);

            Area = area;
            Section = section;
            ImpactTexture = impact;
            Position = position;
            Strength = strength;
            Direction = direction;
            Speed = speed;
            this.rotationSpeed = rotationSpeed;
            Deflectable = true;
            Deflected = false;

            // The sprite starts facing its direction of travel; rotationSpeed then adds spin in
            // Update.
            Rotation = XNMath.AngleFromDirection(direction);

            Scale = new Vector2(1f);

            SortLevel = 5;
            DepthSort = true;

            Type = ProjectileType.Normal;
            State = ProjectileState.Active;

            Tag = 0;
        }

        public virtual void InitialiseTimed(Area area, Section section, Texture2D texture,
            Texture2D impact, int strength, Vector2 position, Vector2 direction, float speed, float rotationSpeed, TimeSpan lifeTime)
        {
            // Must come first, because Initialise resets Type to Normal and Deflectable to true,
            // which the lines below then override.
            this.Initialise(area, section, texture, impact, strength, position, direction, speed, rotationSpeed);
            Deflectable = false;
            Deflected = false;

            this.lifeTime = lifeTime;
            Type = ProjectileType.Timed;

            // Starting at y = -6 puts the shadow (6 - (-6)) * 4 = 48 units below the projectile.
            yCap = 6f;
            y = -yCap;
            shadowPosition = new Vector2(Position.X, Position.Y + ((yCap - y) * 4f));
        }

        public virtual void Update(TimeSpan elapsed)
        {
            if (Type == ProjectileType.Timed)
            {
                // The lifetime is counted before the state check, so TimeUp halts movement in the
                // same frame and also replaces Stopped.
                lifeTime -= elapsed;
                if (lifeTime.TotalSeconds <= 0)
                {
                    State = ProjectileState.TimeUp;
                }
            }

            if (State == ProjectileState.Active)
            {
                if (Type == ProjectileType.Timed)
                {
                    // The old y is applied before it grows: negative values lift the projectile
                    // and positive ones lower it, giving one arc per hop.
                    Position = new Vector2(Position.X, Position.Y + y);
                    // Uses the Milliseconds component, not the total; at 16 ms per frame y rises
                    // 0.64 per frame, so a hop from -6 to 6 takes about 19 frames.
                    y += elapsed.Milliseconds * 0.04f;
                    if (y >= yCap)
                    {
                        // Once yCap reaches 0, y resets to 0 every frame and the projectile moves
                        // flat.
                        yCap = MathHelper.Max(yCap - 2f, 0f);
                        y = -yCap;
                    }

                    Rotation = XNMath.AngleFromDirection(Direction);
                    // The shadow sits closer as y nears the cap; at y = 0 with cap 6 it is 24
                    // units below.
                    shadowPosition = new Vector2(Position.X, Position.Y + ((yCap - y) * 4f));

                    // Speed falls by 1 per second of elapsed time and never goes below 0; a speed
                    // of 0.5 stops after half a second.
                    Speed = MathHelper.Max(Speed - (float)elapsed.TotalSeconds, 0f);

                    // Move still runs below this frame but with zero speed it moves nothing; from
                    // the next frame the projectile is no longer Active.
                    if (Speed == 0f)
                    {
                        State = ProjectileState.Stopped;
                        SortLevel = 6;
                        DepthSort = false;
                    }
                }
                // Speed is scaled by elapsed milliseconds, so a speed of 0.5 over a 16 ms frame
                // moves 8 times Direction.
                Move(Direction * (Speed * elapsed.Milliseconds));
                // For timed projectiles Rotation was just reset from Direction, so only one frame
                // of spin is added on top.
                Rotation += rotationSpeed * (float)elapsed.TotalSeconds;
            }
        }

        /// <summary>
        /// Checks only one edge per call, in the order top, bottom, left, right, and only once the
        /// position is more than 25 units past that edge; an open neighbour becomes the new
        /// Section, otherwise the diagonal neighbour on the side of the section's centre is tried.
        /// </summary>
        private void Move(Vector2 amount)
        {
            Position += amount;

            if (Position.Y < Section.Top - 25f)
            {
                if (!Area.IsWall(Section.GridPosition.X, Section.GridPosition.Y - 1))
                {
                    // Area.Grid maps a grid cell to an index into Area.Sections.
                    Section = Area.Sections[Area.Grid[Section.GridPosition.X, Section.GridPosition.Y - 1]];
                }
                else if (Position.X < Section.Center.X)
                {
                    // A hit happens when the diagonal cell is a wall or the projectile is not
                    // within 25 units of the corner; with Left = 100 and X = 130, 130 > 125 counts
                    // as a hit.
                    if (Area.IsWall(Section.GridPosition.X - 1, Section.GridPosition.Y - 1) || (Position.X > Section.Left + 25f))
                    {
                        Area.AddWallImpact(this);
                        // The step is undone so the projectile stays inside the section, and the
                        // vertical component is reflected so a timed projectile bounces back.
                        Position -= amount;
                        Direction.Y = -Direction.Y;

                        // Only normal projectiles end on a wall; timed ones keep going with the
                        // reflected direction.
                        if (Type == ProjectileType.Normal)
                        {
                            State = ProjectileState.Finished;
                            return;
                        }
                    }
                    else
                    {
                        Section = Area.Sections[Area.Grid[Section.GridPosition.X - 1, Section.GridPosition.Y - 1]];
                    }
                }
                else if (Position.X >= Section.Center.X)
                {
                    if (Area.IsWall(Section.GridPosition.X + 1, Section.GridPosition.Y - 1) || (Position.X < Section.Right - 25f))
                    {
                        Area.AddWallImpact(this);
                        Position -= amount;
                        Direction.Y = -Direction.Y;

                        if (Type == ProjectileType.Normal)
                        {
                            State = ProjectileState.Finished;
                            return;
                        }
                    }
                    else
                    {
                        Section = Area.Sections[Area.Grid[Section.GridPosition.X + 1, Section.GridPosition.Y - 1]];
                    }
                }
            }
            else if (Position.Y > Section.Bottom + 25f)
            {
                // Mirrors the top edge for the section below, reflecting Direction.Y on a hit.
                if (!Area.IsWall(Section.GridPosition.X, Section.GridPosition.Y + 1))
                {
                    Section = Area.Sections[Area.Grid[Section.GridPosition.X, Section.GridPosition.Y + 1]];
                }
                else if (Position.X < Section.Center.X)
                {
                    if (Area.IsWall(Section.GridPosition.X - 1, Section.GridPosition.Y + 1) || (Position.X > Section.Left + 25f))
                    {
                        Area.AddWallImpact(this);
                        Position -= amount;
                        Direction.Y = -Direction.Y;

                        if (Type == ProjectileType.Normal)
                        {
                            State = ProjectileState.Finished;
                            return;
                        }
                    }
                    else
                    {
                        Section = Area.Sections[Area.Grid[Section.GridPosition.X - 1, Section.GridPosition.Y + 1]];
                    }
                }
                else if (Position.X >= Section.Center.X)
                {
                    if (Area.IsWall(Section.GridPosition.X + 1, Section.GridPosition.Y + 1) || (Position.X < Section.Right - 25f))
                    {
                        Area.AddWallImpact(this);
                        Position -= amount;
                        Direction.Y = -Direction.Y;

                        if (Type == ProjectileType.Normal)
                        {
                            State = ProjectileState.Finished;
                            return;
                        }
                    }
                    else
                    {
                        Section = Area.Sections[Area.Grid[Section.GridPosition.X + 1, Section.GridPosition.Y + 1]];
                    }
                }
            }
            else if (Position.X < Section.Left - 25f)
            {
                // Same handling on the left edge, but the corner is chosen by Y against the centre
                // and hits reflect Direction.X.
                if (!Area.IsWall(Section.GridPosition.X - 1, Section.GridPosition.Y))
                {
                    Section = Area.Sections[Area.Grid[Section.GridPosition.X - 1, Section.GridPosition.Y]];
                }
                else if (Position.Y > Section.Center.Y)
                {
                    if (Area.IsWall(Section.GridPosition.X - 1, Section.GridPosition.Y + 1) || (Position.Y < Section.Bottom - 25f))
                    {
                        Area.AddWallImpact(this);
                        Position -= amount;
                        Direction.X = -Direction.X;

                        if (Type == ProjectileType.Normal)
                        {
                            State = ProjectileState.Finished;
                            return;
                        }
                    }
                    else
                    {
                        Section = Area.Sections[Area.Grid[Section.GridPosition.X - 1, Section.GridPosition.Y + 1]];
                    }
                }
                else if (Position.Y <= Section.Center.Y)
                {
                    if (Area.IsWall(Section.GridPosition.X - 1, Section.GridPosition.Y - 1) || (Position.Y > Section.Top + 25f))
                    {
                        Area.AddWallImpact(this);
                        Position -= amount;
                        Direction.X = -Direction.X;

                        if (Type == ProjectileType.Normal)
                        {
                            State = ProjectileState.Finished;
                            return;
                        }
                    }
                    else
                    {
                        Section = Area.Sections[Area.Grid[Section.GridPosition.X - 1, Section.GridPosition.Y - 1]];
                    }
                }
            }
            else if (this.Position.X > Section.Right + 25f)
            {
                if (!Area.IsWall(Section.GridPosition.X + 1, Section.GridPosition.Y))
                {
                    Section = Area.Sections[Area.Grid[Section.GridPosition.X + 1, Section.GridPosition.Y]];
                }
                else if (Position.Y > Section.Center.Y)
                {
                    if (Area.IsWall(Section.GridPosition.X + 1, Section.GridPosition.Y + 1) || (Position.Y < Section.Bottom - 25f))
                    {
                        Area.AddWallImpact(this);
                        Position -= amount;
                        Direction.X = -Direction.X;

                        if (Type == ProjectileType.Normal)
                        {
                            State = ProjectileState.Finished;
                            return;
                        }
                    }
                    else
                    {
                        Section = Area.Sections[Area.Grid[Section.GridPosition.X + 1, Section.GridPosition.Y + 1]];
                    }
                }
                else if (Position.Y <= Section.Center.Y)
                {
                    if (Area.IsWall(Section.GridPosition.X + 1, Section.GridPosition.Y - 1) || (Position.Y > Section.Top + 25f))
                    {
                        Area.AddWallImpact(this);
                        Position -= amount;
                        Direction.X = -Direction.X;

                        if (Type == ProjectileType.Normal)
                        {
                            State = ProjectileState.Finished;
                            return;
                        }
                    }
                    else
                    {
                        Section = Area.Sections[Area.Grid[Section.GridPosition.X + 1, Section.GridPosition.Y - 1]];
                    }
                }
            }
        }

        /// <summary>
        /// The shadow is drawn after the sprite and only for timed projectiles, using the position
        /// Update last computed.
        /// </summary>
        public override void Draw(SpriteBatch batch)
        {
            base.Draw(batch);

            if (Type == ProjectileType.Timed)
            {
                shadow.Position = shadowPosition;
                shadow.Draw(batch);
            }
        }
    }
}
