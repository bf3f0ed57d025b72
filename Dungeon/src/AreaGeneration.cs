using System;
using System.Collections.Generic;
using System.Linq;
using XN;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.IO;
using Microsoft.Xna.Framework.Audio;

namespace Dungeon
{
    /// <summary>
    /// Area generation: the ordinary rooms between the special ones (a random room and a corridor), and
    /// the walls round the floor of every area.
    /// </summary>
    public partial class Area
    {
        #region Random areas

        /// <summary>
        /// A room of 6 to 16 sections grown one at a time from the first: each new section goes beside a
        /// random section already placed, so the room is in one piece, with nooks and pillars.
        /// </summary>
        private void CreateRandom()
        {
            // Sections and walls are reused from arrays that persist between areas; these counts
            // say how many of each are in use, so they must be zeroed before any are placed.
            ActiveSections = 0;
            activeWalls = 0;
            // Random.Next excludes its upper bound, so 17 gives at most 16.
            int size = XNMath.Random.Next(6, 17); // 6 .. 16 sections

            // No section is ever further than size - 1 from the first, in the middle: the grid keeps a border for the walls
            SurfaceType surface = StartGrid(size);

            // Start in the middle of the grid. For size 6 the grid is 13 by 13 and the first
            // section sits on cell (6,6).
            Point gridPosition = new Point(size, size);
            Grid[gridPosition.X, gridPosition.Y] = 0;
            Sections[0].Initialise(Environment, surface, gridPosition);
            Sections[0].Position = Vector2.Zero;
            ++ActiveSections;
            // Each section is placed next to an earlier one, so section k is at most k cells from
            // the middle. While fewer than size are placed, every neighbour looked at is at most
            // size - 1 away, so it stays inside the grid and never reaches the border row.
            while (ActiveSections < size)
            {
                // Free grid cells beside a random section, and where a section there would stand
                Section previous = Sections[XNMath.Random.Next(ActiveSections)];
                // adjacent and positions are parallel lists: one index picks a grid cell and the
                // world position that goes with it.
                adjacent.Clear();
                positions.Clear();
                // Only the even entries are used (up, right, down, left), so sections always share
                // a whole side and never just a corner.
                for (int i = 0; i < 8; i += 2)
                {
                    Point offset = wallNeighbours[i];
                    Point p = new Point(previous.GridPosition.X + offset.X, previous.GridPosition.Y + offset.Y);
                    if (Grid[p.X, p.Y] == -1)
                    {
                        adjacent.Add(p);
                        // The new section is placed one previous-section width or height away,
                        // which assumes neighbouring sections are the same size.
                        positions.Add(previous.Position + new Vector2(offset.X * previous.Width, offset.Y * previous.Height));
                    }
                }
                // If the chosen section has no free side, nothing is placed and the loop picks
                // another section.
                if (adjacent.Count > 0)
                {
                    int index = XNMath.Random.Next(adjacent.Count);
                    gridPosition = adjacent[index];
                    Grid[gridPosition.X, gridPosition.Y] = ActiveSections;
                    Sections[ActiveSections].Initialise(Environment, surface, gridPosition);
                    Sections[ActiveSections].Position = positions[index];
                    ++ActiveSections;
                }
            }
            // Next(4) can only give the first four ExitCriteria values. The exit starts open only
            // for None.
            exitCriteria = (ExitCriteria)XNMath.Random.Next(4);
            ExitOpen = exitCriteria == ExitCriteria.None;
        }

        /// <summary>
        /// A corridor one section wide and 5 to 10 long, leading on the way the player was going (away from
        /// the entrance, which CreateWalls puts opposite the last exit). Now and then it jogs one section to
        /// the side, never at its ends and never twice running, so its only doorway walls across its way are
        /// at its two ends.
        /// </summary>
        private void CreateCorridor()
        {
            ActiveSections = 0;
            activeWalls = 0;
            int length = XNMath.Random.Next(5, 11); // 5 .. 10 sections

            // No section is ever further than length - 1 from the first, in the middle: the grid keeps a border for the walls
            SurfaceType surface = StartGrid(length);

            // Directions are the even neighbours, clockwise from up, in the order of Direction
            Point forward = wallNeighbours[(int)ExitDirection * 2];
            // side is a quarter turn clockwise from forward. Each jog goes that way or the
            // opposite way.
            Point side = wallNeighbours[((int)ExitDirection * 2 + 2) % 8];
            Point gridPosition = new Point(length, length);
            Grid[gridPosition.X, gridPosition.Y] = 0;
            Sections[0].Initialise(Environment, surface, gridPosition);
            Sections[0].Position = Vector2.Zero;
            Section previous = Sections[0];
            ++ActiveSections;
            bool jogged = false;
            for (int i = 1; i < length; i++)
            {
                Point step = forward;
                // Jogs never come from section 0 or 1 or at the last section, and never twice in a
                // row. A jog sets jogged, so the next step takes the else branch and goes forward.
                // Because every sideways step is followed by a forward one, the corridor never
                // comes back onto a cell it has already used.
                if ((!jogged) && (i > 1) && (i < length - 1) && (XNMath.Random.Next(4) == 1))
                {
                    step = (XNMath.Random.Next(2) == 1) ? side : new Point(-side.X, -side.Y);
                    jogged = true;
                }
                else
                    jogged = false;
                // Every step is one cell, so after length - 1 steps the corridor is still inside
                // the grid's border.
                gridPosition = new Point(gridPosition.X + step.X, gridPosition.Y + step.Y);
                Grid[gridPosition.X, gridPosition.Y] = ActiveSections;
                Sections[ActiveSections].Initialise(Environment, surface, gridPosition);
                Sections[ActiveSections].Position = previous.Position + new Vector2(step.X * previous.Width, step.Y * previous.Height);
                previous = Sections[ActiveSections];
                ++ActiveSections;
            }
            exitCriteria = (ExitCriteria)XNMath.Random.Next(4);
            ExitOpen = exitCriteria == ExitCriteria.None;
        }

        /// <summary>
        /// An empty grid that reaches size - 1 cells every way from the middle, with a border for the walls;
        /// returns the floor of the environment, as the other rooms choose it.
        /// </summary>
        private SurfaceType StartGrid(int size)
        {
            // Cells hold -1 for empty, -2 for wall, or the index of a section. For size 10 the
            // grid is 21 by 21.
            Grid = new int[size * 2 + 1, size * 2 + 1];
            for (int x = 0; x < size * 2 + 1; x++)
            {
                for (int y = 0; y < size * 2 + 1; y++)
                {
                    Grid[x, y] = -1;
                }
            }
            // Any environment other than Dungeon or Temple gets a water floor.
            if (Environment == AreaEnvironment.Dungeon)
                return SurfaceType.Normal;
            else if (Environment == AreaEnvironment.Temple)
                return SurfaceType.Dust;
            return SurfaceType.Water;
        }

        #endregion

        #region Walls

        // A wall piece goes on every grid cell that is not floor but has floor among its eight neighbours.
        // Its shape is chosen by which neighbours are floor; a diagonal counts only when neither side next
        // to it is floor (that side's wall already turns the corner). Each shape is given below as it stands
        // at rotation 0, where the wall's outside is up: floor is below it, or below and to the right.
        // Rotated by quarter turns clockwise (0 up, pi/2 right, pi down, -pi/2 left, as DirectionFromRotation
        // reads them) the shapes cover every pattern exactly once; "straight with corner" also comes mirrored.
        //   single                    floor on all four sides (a pillar)
        //   convex                    floor right, down and left
        //   straightwithcorner2       floor down, up-right and up-left
        //   straightwithcorner        floor down and up-right (mirrored: down and up-left)
        //   doublestraight            floor up and down
        //   convexcornerwithcorner    floor right and down, and up-left
        //   convexcorner              floor right and down
        //   straight                  floor down only: the only shape that can hold a doorway
        //   corner4                   floor on all four diagonals
        //   corner3                   floor up-right, down-right and down-left
        //   corner2opposite           floor down-right and up-left
        //   corner2                   floor down-right and down-left
        //   corner                    floor down-right only

        /// <summary>The eight neighbours of a grid cell, clockwise from up: up, up-right, right, down-right, down, down-left, left, up-left.</summary>
        private static readonly Point[] wallNeighbours = new Point[]
        {
            new Point(0, -1), new Point(1, -1), new Point(1, 0), new Point(1, 1),
            new Point(0, 1), new Point(-1, 1), new Point(-1, 0), new Point(-1, -1)
        };

        // Floor neighbours as bits, in the order of wallNeighbours
        private const int floorUp = 1, floorUpRight = 2, floorRight = 4, floorDownRight = 8,
            floorDown = 16, floorDownLeft = 32, floorLeft = 64, floorUpLeft = 128;

        private void CreateSingleWalls()
        {
            CreateShapeWalls(singleWallTextures, floorUp | floorRight | floorDown | floorLeft, false, false);
        }

        private void CreateConvexWalls()
        {
            CreateShapeWalls(convexWallTextures, floorRight | floorDown | floorLeft, false, false);
        }

        private void CreateStraightWithCorner2Walls()
        {
            CreateShapeWalls(straightWithCorner2WallTextures, floorDown | floorUpRight | floorUpLeft, false, false);
        }

        private void CreateStraightWithCornerWalls()
        {
            CreateShapeWalls(straightWithCornerWallTextures, floorDown | floorUpRight, true, false);
        }

        private void CreateDoubleStraightWalls()
        {
            CreateShapeWalls(doubleStraightWallTextures, floorUp | floorDown, false, false);
        }

        private void CreateConvexCornerWithCornerWalls()
        {
            CreateShapeWalls(convexCornerWithCornerWallTextures, floorRight | floorDown | floorUpLeft, false, false);
        }

        private void CreateConvexCornerWalls()
        {
            CreateShapeWalls(convexCornerWallTextures, floorRight | floorDown, false, false);
        }

        private void CreateStraightWalls()
        {
            CreateShapeWalls(straightWallTextures, floorDown, false, true);
        }

        private void CreateCorner4Walls()
        {
            CreateShapeWalls(corner4WallTextures, floorUpRight | floorDownRight | floorDownLeft | floorUpLeft, false, false);
        }

        private void CreateCorner3Walls()
        {
            CreateShapeWalls(corner3WallTextures, floorUpRight | floorDownRight | floorDownLeft, false, false);
        }

        private void CreateCorner2OppositeWalls()
        {
            CreateShapeWalls(corner2OppositeWallTextures, floorDownRight | floorUpLeft, false, false);
        }

        private void CreateCorner2Walls()
        {
            CreateShapeWalls(corner2WallTextures, floorDownRight | floorDownLeft, false, false);
        }

        private void CreateCornerWalls()
        {
            CreateShapeWalls(cornerWallTextures, floorDownRight, false, false);
        }

        /// <summary>
        /// Places a wall on every wall cell whose floor neighbours are the shape turned by some quarter
        /// turns (or, if mirrored is set, its mirror image turned), and marks the cell as a wall (-2).
        /// </summary>
        private void CreateShapeWalls(Texture2D[,] textures, int shape, bool mirrored, bool allowDoorway)
        {
            // Mirroring left to right moves bit i to bit 8 - i. Up and down stay put, up-right
            // swaps with up-left, and right swaps with left.
            int mirror = 0;
            for (int i = 0; i < 8; i++)
            {
                if ((shape & (1 << i)) != 0)
                    mirror |= 1 << ((8 - i) % 8);
            }
            for (int x = 0; x < Grid.GetLength(0); x++)
            {
                for (int y = 0; y < Grid.GetLength(1); y++)
                {
                    // Floor cells and cells already marked as walls are skipped, so each cell gets
                    // at most one wall across all the shape passes.
                    if (Grid[x, y] != -1)
                        continue;
                    int floor = FloorNeighbours(x, y);
                    // The first turn that matches wins. At each turn the plain shape is tried
                    // before its mirror image.
                    for (int turns = 0; turns < 4; turns++)
                    {
                        if (TurnShape(shape, turns) == floor)
                        {
                            PlaceWall(textures, x, y, turns, false, allowDoorway, floor);
                            break;
                        }
                        if ((mirrored) && (TurnShape(mirror, turns) == floor))
                        {
                            PlaceWall(textures, x, y, turns, true, allowDoorway, floor);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>The floor neighbours of a grid cell as bits, leaving out diagonals beside a floor side.</summary>
        private int FloorNeighbours(int x, int y)
        {
            int floor = 0;
            for (int i = 0; i < 8; i++)
            {
                // Neighbour cells just outside the grid are checked too. How they count is left to
                // IsWall.
                if (!IsWall(x + wallNeighbours[i].X, y + wallNeighbours[i].Y))
                    floor |= 1 << i;
            }
            // Odd bits are the diagonals. The two sides next to a diagonal are bits i - 1 and i +
            // 1, so for up-left (7) they are left (6) and up (0).
            for (int i = 1; i < 8; i += 2)
            {
                if ((floor & ((1 << (i - 1)) | (1 << ((i + 1) % 8)))) != 0)
                    floor &= ~(1 << i);
            }
            return floor;
        }

        /// <summary>A shape turned clockwise by quarter turns: each turn moves every neighbour two places on.</summary>
        private static int TurnShape(int shape, int turns)
        {
            // This rotates the 8 bits left by two places per turn. For example, right|down (20)
            // turned three times gives up|right (5).
            return ((shape << (turns * 2)) | (shape >> (8 - turns * 2))) & 255;
        }

        /// <summary>
        /// Sets up the next wall on a grid cell. It belongs to the floor section on its inside, or for the
        /// corner shapes to a floor section on a diagonal, and stands where a section on its cell would.
        /// </summary>
        private void PlaceWall(Texture2D[,] textures, int x, int y, int turns, bool mirrored, bool allowDoorway, int floor)
        {
            // The search starts from the inside of the turned shape (down at turn 0) and goes
            // clockwise. It always finds a floor bit, because floor equals a non-empty shape, so
            // section is never null here.
            Section section = null;
            for (int i = 0; i < 8; i++)
            {
                int n = (4 + turns * 2 + i) % 8;
                if ((floor & (1 << n)) != 0)
                {
                    // A floor neighbour's cell holds that section's index.
                    section = Sections[Grid[x + wallNeighbours[n].X, y + wallNeighbours[n].Y]];
                    break;
                }
            }

            // Walls come from a pool, and activeWalls must stay below its length.
            Wall wall = walls[activeWalls];
            // Texture rows are indexed by environment and columns are the variants to pick from at
            // random.
            wall.Initialise(textures[(int)Environment, XNMath.Random.Next(textures.GetLength(1))]);
            wall.Section = section;
            wall.GridPoint = new Point(x, y);
            // The wall is positioned relative to its owning section, one section size per grid
            // cell of difference.
            wall.Position = section.Position + new Vector2((x - section.GridPosition.X) * section.Width,
                (y - section.GridPosition.Y) * section.Height);
            // The turns map to the rotations listed in the walls notes above: 0 up, 1 right, 2
            // down, 3 left.
            switch (turns)
            {
                case 0:
                    wall.Rotation = 0f;
                    break;
                case 1:
                    wall.Rotation = MathHelper.PiOver2;
                    break;
                case 2:
                    wall.Rotation = MathHelper.Pi;
                    break;
                case 3:
                    wall.Rotation = -MathHelper.PiOver2;
                    break;
            }
            wall.Effect = mirrored ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
            wall.AllowDoorway = allowDoorway;
            // Marking the cell as -2 is what keeps later shape passes from placing a second wall
            // here.
            Grid[x, y] = -2;
            ++activeWalls;
        }

        #endregion
    }
}
