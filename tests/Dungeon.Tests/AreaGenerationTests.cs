using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using XN;
using Xunit;

namespace Dungeon.Tests
{
    /// <summary>
    /// Area generation. Runs the game itself (Dungeon.Main, with its Content/content.pak and Content/Music
    /// beside the tests, under a display) for one frame, then builds areas through a GameplayScreen, as the
    /// game does.
    /// </summary>
    [Collection("Game")]
    public class AreaGenerationTests
    {
        /// <summary>
        /// Private members are reached by name ("area", "walls", "activeWalls", "entranceWall",
        /// "exitWall", "CreateArea"). Renaming one fails these tests only at run time.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        // Grid steps of Area.Direction: up, right, down, left
        static readonly Point[] steps = { new Point(0, -1), new Point(1, 0), new Point(0, 1), new Point(-1, 0) };

        [Fact]
        public void EveryAreaOfEveryEnvironmentIsWalledRoundWithAnEntranceAndAnExit()
        {
            using (Main game = new Main())
            {
                // This runs the game's start-up, so the screen manager is among its components.
                game.RunOneFrame();
                XNScreenManager manager = game.Components.OfType<XNScreenManager>().Single();
                Area area;

                // Story: every type but Mayhem, in every environment the route screen can choose; the random ones several times
                GameplayScreen story = LoadGameplay(manager, false, out area);
                foreach (Area.AreaEnvironment environment in Enum.GetValues(typeof(Area.AreaEnvironment)))
                {
                    // The route screen's choice is what the next CreateArea uses, and the
                    // Assert.Equal below checks that it does.
                    story.AreaTransitionScreen.SelectedEnvironment = environment;
                    foreach (Area.AreaType type in Enum.GetValues(typeof(Area.AreaType)))
                    {
                        if (type == Area.AreaType.Mayhem)
                            continue;
                        // Random and Corridor areas are drawn ten times each, and every other type
                        // once.
                        int times = (type == Area.AreaType.Random || type == Area.AreaType.Corridor) ? 10 : 1;
                        int enemies = 0;
                        for (int i = 0; i < times; i++)
                        {
                            CreateArea(area, type);
                            Assert.Equal(environment, area.Environment);
                            CheckArea(area, type);
                            // Enemies are summed over all ten Random areas, so the check needs
                            // enemies in at least one of them, not in each.
                            enemies += Enemy.AliveCount;
                        }
                        // The ordinary rooms are populated as their environment says
                        if (type == Area.AreaType.Random)
                            Assert.True(enemies > 0);
                    }
                }

                // Mayhem: each arena takes the next environment
                LoadGameplay(manager, true, out area);
                HashSet<Area.AreaEnvironment> environments = new HashSet<Area.AreaEnvironment>();
                for (int i = 0; i < 5; i++)
                {
                    CreateArea(area, Area.AreaType.Mayhem);
                    CheckArea(area, Area.AreaType.Mayhem);
                    environments.Add(area.Environment);
                }
                // Five arenas must give five different environments, so Mayhem must not repeat an
                // environment within five.
                Assert.Equal(5, environments.Count);
            }
        }

        /// <summary>A GameplayScreen set up as LoadingScreen does; its LoadContent makes the Player and the Area, and the first area.</summary>
        static GameplayScreen LoadGameplay(XNScreenManager manager, bool mayhem, out Area area)
        {
            GameplayScreen screen = new GameplayScreen(mayhem);
            screen.ControllingPlayer = PlayerIndex.One;
            screen.ScreenManager = manager;
            screen.Initialise();
            screen.LoadContent();
            // The same Area object is rebuilt by every CreateArea that follows.
            area = (Area)typeof(GameplayScreen).GetField("area", Private).GetValue(screen);
            return screen;
        }

        static void CreateArea(Area area, Area.AreaType type)
        {
            typeof(Area).GetMethod("CreateArea", Private).Invoke(area, new object[] { type });
        }

        static void CheckArea(Area area, Area.AreaType type)
        {
            Assert.Equal(type, area.Type);

            // Sections: each on its grid cell, 160 pixels apart
            Assert.True(area.ActiveSections > 0);
            Section first = area.Sections[0];
            for (int i = 0; i < area.ActiveSections; i++)
            {
                Section s = area.Sections[i];
                // Grid holds each section's index at its cell, so the section and the grid must
                // agree.
                Assert.Equal(i, area.Grid[s.GridPosition.X, s.GridPosition.Y]);
                // A section two cells right of the first sits at first.Position + (320, 0).
                Assert.Equal(first.Position + (s.GridPosition - first.GridPosition).ToVector2() * 160, s.Position);
            }

            // Walls close round the floor: every neighbour of a floor cell is floor or a wall cell
            int wallCells = 0;
            for (int x = 0; x < area.Grid.GetLength(0); x++)
            {
                for (int y = 0; y < area.Grid.GetLength(1); y++)
                {
                    if (area.IsWallActual(x, y))
                        wallCells++;
                    if (area.IsWall(x, y))
                        continue;
                    for (int dx = -1; dx <= 1; dx++)
                    {
                        for (int dy = -1; dy <= 1; dy++)
                            Assert.True(!area.IsWall(x + dx, y + dy) || area.IsWallActual(x + dx, y + dy));
                    }
                }
            }

            // One wall on each wall cell, standing on it; doorway walls are straight: floor on one side only
            Wall[] walls = (Wall[])typeof(Area).GetField("walls", Private).GetValue(area);
            int activeWalls = (int)typeof(Area).GetField("activeWalls", Private).GetValue(area);
            Assert.Equal(wallCells, activeWalls);
            // All grid points must be distinct: no two walls share a cell.
            Assert.Equal(activeWalls, walls.Take(activeWalls).Select(w => w.GridPoint).Distinct().Count());
            for (int i = 0; i < activeWalls; i++)
            {
                Wall w = walls[i];
                Assert.True(area.IsWallActual(w.GridPoint.X, w.GridPoint.Y));
                Assert.Equal(first.Position + (w.GridPoint - first.GridPosition).ToVector2() * 160, w.Position);
                if (w.AllowDoorway)
                    Assert.Single(steps, p => !area.IsWall(w.GridPoint.X + p.X, w.GridPoint.Y + p.Y));
            }

            // An entrance and an exit
            if (type == Area.AreaType.Mayhem)
            {
                Assert.False(area.HasEntrance);
                Assert.False(area.HasExit);
                // Mayhem has neither doorway; its entrance and exit are one section, the one at
                // grid cell (3, 3).
                Assert.Same(area.Sections[area.Grid[3, 3]], area.EntranceSection);
                Assert.Same(area.EntranceSection, area.ExitSection);
            }
            else
            {
                Wall entranceWall = (Wall)typeof(Area).GetField("entranceWall", Private).GetValue(area);
                Wall exitWall = (Wall)typeof(Area).GetField("exitWall", Private).GetValue(area);
                Assert.NotSame(entranceWall, exitWall);
                CheckDoorway(entranceWall, area.EntranceSection, area.EntranceDirection);
                CheckDoorway(exitWall, area.ExitSection, area.ExitDirection);
                // Only the First area lacks an entrance.
                Assert.Equal(type != Area.AreaType.First, area.HasEntrance);
                Assert.True(area.HasExit);
                if (area.HasEntrance)
                    Assert.Equal(SurfaceType.Doorway, area.EntranceSection.Surface);
                Assert.Equal(SurfaceType.Doorway, area.ExitSection.Surface);
            }
        }

        /// <summary>A doorway wall allows one, belongs to the section it faces, and faces the given direction.</summary>
        static void CheckDoorway(Wall wall, Section section, Area.Direction direction)
        {
            Assert.True(wall.AllowDoorway);
            Assert.Same(section, wall.Section);
            Vector2 outward = XNMath.DirectionFromAngle(wall.Rotation);
            // Rounding turns the facing into a grid step; for example (0.0, -1.0) gives (0, -1),
            // which is up. Direction values must follow the order of steps.
            Point step = new Point((int)Math.Round(outward.X), (int)Math.Round(outward.Y));
            Assert.Equal(steps[(int)direction], step);
            // The wall sits one cell beyond its section, in the direction it faces.
            Assert.Equal(section.GridPosition + step, wall.GridPoint);
        }
    }
}
