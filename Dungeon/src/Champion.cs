/*
 * A wall-walking champion appears after a random delay and wanders along the area's wall cells.
 * When it comes within 200 units of player one, it waits half a second, spawns a good or evil wisp
 * in the player's section or an open neighbouring one, and sets Finished. Call the static
 * Initialise(ContentManager) before building any instance, because the constructor loads its
 * textures through the shared Content field. Initialise(gamertag, good, area, wall) must run
 * before Update, which moves through three states: starting, roaming and activate. NextWall picks
 * each next wall cell and sets the facing, and Draw shows nothing while starting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using XN;

namespace Dungeon
{
    public class Champion : XN4DirectionSprite
    {
        /// <summary>
        /// Shared by all instances and null until the static Initialise is called, so the
        /// constructor's Content.Load calls need that call first.
        /// </summary>
        static ContentManager Content;

        Area area;

        string gamertag;
        XNTextE gamertagText;
        bool good;
        XNParticleSystem trailParticles;
        /// <summary>
        /// Roaming interpolates Position from current to destination; last is the previous stop,
        /// where a dead end sends the champion back.
        /// </summary>
        Vector2 last, current, destination;
        /// <summary>
        /// After NextWall, gridPoint is the destination's cell and lastGridPoint is the cell of
        /// current, which the next call excludes so the walk does not double back unless forced.
        /// </summary>
        Point gridPoint, lastGridPoint;
        /// <summary>
        /// Scratch list of candidate neighbour cells with their world positions, refilled on each
        /// NextWall call.
        /// </summary>
        List<KeyValuePair<Point, Vector2>> free;

        /// <summary>
        /// Interpolation fraction from current to destination, running from 0 up to 1.
        /// </summary>
        float amount;

        bool starting, activate;
        /// <summary>
        /// Counts down the appearance delay while starting, then counts up from zero once activate
        /// is set.
        /// </summary>
        TimeSpan time;
        /// <summary>
        /// Refilled at activation with the player's section and its open neighbours; a capacity of
        /// 9 covers the section plus its eight surrounding cells.
        /// </summary>
        List<Section> freeSections;

        public bool Finished;

        public Champion()
            : base()
        {
            // Two sets of four views are added: the good set first (index 0), then the evil set
            // (index 1), which SetAnimation and GetAnimation select by that index.
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Champions/goodfront"),
                new Vector2(39, 48), "gf", 0.05f, enableLooping: true));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Champions/goodright"),
                new Vector2(35, 49), "gr", 0.05f, enableLooping: true));
            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Champions/goodback"),
                new Vector2(45, 45), "gb", 0.05f, enableLooping: true));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Champions/goodright"),
                new Vector2(35, 49), "gl", 0.05f, enableLooping: true));
            // Left reuses the right-facing texture mirrored, in each set.
            GetAnimation(SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;
            AddAnimation(SpriteView.Front, new XNAnimation(Content.Load<Texture2D>("Champions/evilfront"),
                new Vector2(39, 48), "ef", 0.05f, enableLooping: true));
            AddAnimation(SpriteView.Right, new XNAnimation(Content.Load<Texture2D>("Champions/evilright"),
                new Vector2(35, 49), "er", 0.05f, enableLooping: true));
            AddAnimation(SpriteView.Back, new XNAnimation(Content.Load<Texture2D>("Champions/evilback"),
                new Vector2(45, 45), "eb", 0.05f, enableLooping: true));
            AddAnimation(SpriteView.Left, new XNAnimation(Content.Load<Texture2D>("Champions/evilright"),
                new Vector2(35, 49), "el", 0.05f, enableLooping: true));
            GetAnimation(SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;
            SortLevel = 1;

            gamertagText = new XNTextE();
            trailParticles = new ParticleDust(Content.Load<Texture2D>("Particles/trail"), 50);
            trailParticles.SortLevel = 1;
            free = new List<KeyValuePair<Point, Vector2>>();

            freeSections = new List<Section>(9);
        }

        public static void Initialise(ContentManager content)
        {
            Champion.Content = content;
        }

        /// <summary>
        /// Resets every per-run field, so the same instance can be initialised again for a new run.
        /// </summary>
        public void Initialise(string gamertag, bool good, Area area, Wall wall)
        {
            this.area = area;
            this.gamertag = gamertag;
            this.good = good;

            if (good)
                SetAnimation(0);
            else
                SetAnimation(1);

            gridPoint = wall.GridPoint;
            lastGridPoint = wall.GridPoint;

            last = wall.Position;
            current = wall.Position;
            // current must already hold the wall position, since NextWall offsets neighbours 160
            // units from it; this call also moves gridPoint to the chosen neighbour and
            // lastGridPoint to the start cell.
            destination = NextWall();
            Position = wall.Position;
            trailParticles.Clear();
            amount = 0;

            starting = true;
            activate = false;
            // Random delay of between 2 and 5 seconds before the champion appears.
            time = TimeSpan.FromSeconds(XNMath.RandomBetween(2, 5));

            gamertagText.Initialise(gamertag, new Vector2(Position.X, Position.Y - 40),
                0, new Vector2(0.6f), Color.White, XNTextAlignment.Centered);

            Finished = false;
        }

        public void Update(TimeSpan elapsed)
        {
            // While starting, nothing moves; when the delay runs out a white flash marks the
            // appearance and time is zeroed for reuse as the activation timer.
            if (starting)
            {
                time -= elapsed;

                if (time.TotalSeconds <= 0)
                {
                    area.AddFlash(Position, Vector2.One, Color.White);

                    time = TimeSpan.Zero;
                    starting = false;
                }

                // Returning here also skips the trail, so no particles are emitted before the
                // champion appears.
                return;
            }
            else if (activate)
            {
                // In activate the champion stays still and, once more than 0.5 seconds have
                // passed, picks a spawn section.
                time += elapsed;

                if (time.TotalSeconds > 0.5f)
                {
                    freeSections.Clear();
                    // Candidates are player one's own section plus each of the eight surrounding
                    // cells that IsWall reports as open, looked up through area.Grid into
                    // area.Sections; the player's section is always added, so the random pick has
                    // at least one entry.
                    Point grid = Player.PlayerOne.Section.GridPosition;

                    freeSections.Add(Player.PlayerOne.Section);
                    if (!area.IsWall(grid.X - 1, grid.Y))
                        freeSections.Add(area.Sections[area.Grid[grid.X - 1, grid.Y]]);
                    if (!area.IsWall(grid.X - 1, grid.Y - 1))
                        freeSections.Add(area.Sections[area.Grid[grid.X - 1, grid.Y - 1]]);
                    if (!area.IsWall(grid.X, grid.Y - 1))
                        freeSections.Add(area.Sections[area.Grid[grid.X, grid.Y - 1]]);
                    if (!area.IsWall(grid.X + 1, grid.Y - 1))
                        freeSections.Add(area.Sections[area.Grid[grid.X + 1, grid.Y - 1]]);
                    if (!area.IsWall(grid.X + 1, grid.Y))
                        freeSections.Add(area.Sections[area.Grid[grid.X + 1, grid.Y]]);
                    if (!area.IsWall(grid.X + 1, grid.Y + 1))
                        freeSections.Add(area.Sections[area.Grid[grid.X + 1, grid.Y + 1]]);
                    if (!area.IsWall(grid.X, grid.Y + 1))
                        freeSections.Add(area.Sections[area.Grid[grid.X, grid.Y + 1]]);
                    if (!area.IsWall(grid.X - 1, grid.Y + 1))
                        freeSections.Add(area.Sections[area.Grid[grid.X - 1, grid.Y + 1]]);

                    // Next(Count) returns 0 to Count-1, so each candidate is equally likely.
                    Section section = freeSections[XNMath.Random.Next(freeSections.Count)];

                    // Good champions flash light sky blue at both ends and spawn a good wisp; evil
                    // ones use red and an evil wisp.
                    if (good)
                    {
                        area.AddFlash(Position, Scale, Color.LightSkyBlue);
                        area.AddFlash(section.Position, Vector2.One, Color.LightSkyBlue);
                        area.SpawnWisp(Wisp.WispType.Good, section.Position, section);
                    }
                    else
                    {
                        area.AddFlash(Position, Scale, Color.Red);
                        area.AddFlash(section.Position, Vector2.One, Color.Red);
                        area.SpawnWisp(Wisp.WispType.Evil, section.Position, section);
                    }

                    Finished = true;
                }
            }
            else
            {
                // Speed is one segment per second, since amount grows by elapsed seconds; after a
                // quarter second amount is 0.25, putting Position 40 units along a 160-unit step.
                amount += 1f * (float)elapsed.TotalSeconds;
                Position = Vector2.Lerp(current, destination, amount);

                // On arrival the old current becomes last, and current is advanced before NextWall
                // because NextWall measures its offsets from current.
                if (amount >= 1)
                {
                    last = current;
                    current = destination;
                    destination = NextWall();
                    amount = 0;
                }

                // This check runs every roaming frame, so the facing toward the player set here
                // overrides the one NextWall chose.
                if (Vector2.Distance(Position, Player.PlayerOne.Position) < 200)
                {
                    activate = true;

                    float angle = XNMath.AngleFromDirection(XNMath.GetDirection(Position,
                        Player.PlayerOne.Position));

                    // The angle, in radians, is split into four 90-degree sectors with bounds at
                    // 45, 135, 225 and 315 degrees; for example, an angle of 3 falls in the third
                    // sector and shows Front.
                    if (angle < 0.7853982f || angle >= 5.4977875f)
                        SetView(SpriteView.Back);
                    else if (angle < 2.3561945f)
                        SetView(SpriteView.Right);
                    else if (angle < 3.926991f)
                        SetView(SpriteView.Front);
                    else
                        SetView(SpriteView.Left);
                }

                gamertagText.Position = new Vector2(Position.X, Position.Y - 40);
            }

            // After starting, the trail is emitted 15 units below Position every frame, white for
            // good and red for evil, even while activate holds the champion still.
            if (good)
            {
                trailParticles.Add(new Vector2(Position.X, Position.Y + 15),
                    Color.Black, Color.White);
            }
            else
            {
                trailParticles.Add(new Vector2(Position.X, Position.Y + 15),
                    Color.Black, Color.Red);
            }

            trailParticles.Update(elapsed);
        }

        /// <summary>
        /// Collects the four orthogonal neighbours of gridPoint that IsWallActual reports as wall,
        /// skipping the cell it came from, each placed 160 units from current. It picks one at
        /// random and sets the view from the step direction. At a dead end, where only
        /// lastGridPoint is wall, free stays empty and the champion reverses to last.
        /// </summary>
        Vector2 NextWall()
        {
            free.Clear();
            Point point;

            if (area.IsWallActual(gridPoint.X, gridPoint.Y - 1))
            {
                point.X = gridPoint.X;
                point.Y = gridPoint.Y - 1;

                if (point != lastGridPoint)
                    free.Add(new KeyValuePair<Point, Vector2>(point, new Vector2(current.X, current.Y - 160)));
            }

            if (area.IsWallActual(gridPoint.X, gridPoint.Y + 1))
            {
                point.X = gridPoint.X;
                point.Y = gridPoint.Y + 1;

                if (point != lastGridPoint)
                    free.Add(new KeyValuePair<Point, Vector2>(point, new Vector2(current.X, current.Y + 160)));
            }

            if (area.IsWallActual(gridPoint.X - 1, gridPoint.Y))
            {
                point.X = gridPoint.X - 1;
                point.Y = gridPoint.Y;

                if (point != lastGridPoint)
                    free.Add(new KeyValuePair<Point, Vector2>(point, new Vector2(current.X - 160, current.Y)));
            }

            if (area.IsWallActual(gridPoint.X + 1, gridPoint.Y))
            {
                point.X = gridPoint.X + 1;
                point.Y = gridPoint.Y;

                if (point != lastGridPoint)
                    free.Add(new KeyValuePair<Point, Vector2>(point, new Vector2(current.X + 160, current.Y)));
            }

            Vector2 position;

            // At a dead end gridPoint and lastGridPoint swap, so the next call again excludes the
            // cell being left.
            if (free.Count == 0)
            {
                point = lastGridPoint;
                lastGridPoint = gridPoint;
                gridPoint = point;
                position = last;
            }
            else
            {
                lastGridPoint = gridPoint;
                KeyValuePair<Point, Vector2> spot = free[XNMath.Random.Next(free.Count)];
                gridPoint = spot.Key;
                position = spot.Value;
            }

            // Horizontal movement decides the facing first; otherwise it is Back when moving up in
            // Y and Front in every other case.
            if (position.X < current.X)
                SetView(SpriteView.Left);
            else if (position.X > current.X)
                SetView(SpriteView.Right);
            else if (position.Y < current.Y)
                SetView(SpriteView.Back);
            else
                SetView(SpriteView.Front);

            return position;
        }

        public override void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            // Nothing is drawn while starting; once activate is set the sprite is drawn with zero
            // elapsed time, so its animation does not advance.
            if (!starting)
            {
                trailParticles.Draw(batch);

                if (!activate)
                    base.Draw(elapsed, batch);
                else
                    base.Draw(TimeSpan.Zero, batch);

                gamertagText.Draw(batch);
            }
        }
    }
}
