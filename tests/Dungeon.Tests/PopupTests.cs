using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XN;
using Xunit;

namespace Dungeon.Tests
{
    /// <summary>
    /// The popups GameplayScreen shows, over the running game's screen manager. The story game is set up as
    /// LoadingScreen does (Player.PlayerOne, the Area and the popups) but not added, so only the popups run.
    /// </summary>
    [Collection("Game")]
    public class PopupTests
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        static GameplayScreen Gameplay(GameHarness game)
        {
            foreach (XNScreen screen in game.Screens)
                game.ScreenManager.RemoveScreen(screen);

            GameplayScreen gameplay = new GameplayScreen(false);
            gameplay.ControllingPlayer = PlayerIndex.One;
            gameplay.ScreenManager = game.ScreenManager;
            gameplay.Initialise();
            gameplay.LoadContent();
            return gameplay;
        }

        [Fact]
        public void ASplashClosesOnAOnceAnnouncedAndAnAutoCloseSplashClosesByItself()
        {
            using (GameHarness game = new GameHarness())
            {
                foreach (XNScreen screen in game.Screens)
                    game.ScreenManager.RemoveScreen(screen);
                Texture2D texture = game.Content.Load<Texture2D>("Splash/sword");
                SplashScreen splash = new SplashScreen();

                splash.Initialise(texture);
                game.ScreenManager.AddScreen(splash, PlayerIndex.One);
                game.Press(Buttons.A);
                Assert.NotNull(game.Screen<SplashScreen>());
                game.Step(30);
                game.Press(Buttons.A);
                Assert.Null(game.Screen<SplashScreen>());

                splash.Initialise(texture, true);
                game.ScreenManager.AddScreen(splash, PlayerIndex.One);
                game.Step(30);
                Assert.NotNull(game.Screen<SplashScreen>());
                game.StepUntil(() => game.Screen<SplashScreen>() == null, 5);
            }
        }

        [Fact]
        public void TheTrapdoorGameIsWonByPuttingOutEveryFireAndLostOnTouchingAnEnemy()
        {
            using (GameHarness game = new GameHarness())
            {
                XNMath.Random = new Random(1);
                GameplayScreen gameplay = Gameplay(game);

                // Won: put out the fires, keeping away from the enemy, then take the ability (and close its splash)
                gameplay.ShowTrapdoorGameScreen(1);
                TrapdoorGameScreen trapdoor = game.Screen<TrapdoorGameScreen>();
                game.StepUntil(() =>
                {
                    bool success = (bool)Field(trapdoor, "success");
                    Steer(game, trapdoor, tile => success ? tile == Tile(trapdoor, Field(trapdoor, "ability")) : FireAt(trapdoor, tile), true);
                    return Player.PlayerOne.Abilities.Contains(Player.PlayerAbilities.Slash);
                }, 90);
                Release(game);
                game.Step(40);
                game.Press(Buttons.A);
                game.StepUntil(() => game.Screen<TrapdoorGameScreen>() == null, 5);

                // Lost: run into the enemy; the failed splash shows, closes, and the game ends without the ability
                gameplay.ShowTrapdoorGameScreen(2);
                game.StepUntil(() =>
                {
                    Steer(game, trapdoor, tile => EnemyAt(trapdoor, tile), false);
                    return game.Screen<SplashScreen>() != null;
                }, 90);
                Release(game);
                Assert.NotNull(game.Screen<TrapdoorGameScreen>());
                game.StepUntil(() => game.Screen<TrapdoorGameScreen>() == null, 10);
                Assert.DoesNotContain(Player.PlayerAbilities.Knives, Player.PlayerOne.Abilities);
            }
        }

        [Fact]
        public void TheRouteScreenTakesTheEnvironmentChosenWithTheStick()
        {
            using (GameHarness game = new GameHarness())
            {
                GameplayScreen gameplay = Gameplay(game);

                gameplay.ShowAreaTransitionScreen(0);
                game.LeftStick(new Vector2(0, -1));
                game.StepUntil(() => game.Screen<AreaTransitionScreen>() == null, 10);
                Assert.Equal(Area.AreaEnvironment.Chambers, gameplay.AreaTransitionScreen.SelectedEnvironment);

                gameplay.ShowAreaTransitionScreen(1);
                game.LeftStick(new Vector2(0, 1));
                game.StepUntil(() => game.Screen<AreaTransitionScreen>() == null, 10);
                Assert.Equal(Area.AreaEnvironment.Infested, gameplay.AreaTransitionScreen.SelectedEnvironment);
                game.LeftStick(Vector2.Zero);
            }
        }

        [Fact]
        public void TheBossTransitionScreenExitsByItself()
        {
            using (GameHarness game = new GameHarness())
            {
                GameplayScreen gameplay = Gameplay(game);

                gameplay.ShowBossTransitionScreen();
                Assert.NotNull(game.Screen<BossTransitionScreen>());
                game.StepUntil(() => game.Screen<BossTransitionScreen>() == null, 10);
            }
        }

        #region Trapdoor board

        static readonly Point[] steps = { new Point(0, -1), new Point(1, 0), new Point(0, 1), new Point(-1, 0) };
        static readonly Buttons[] pads = { Buttons.DPadUp, Buttons.DPadRight, Buttons.DPadDown, Buttons.DPadLeft };

        static object Field(object o, string name)
        {
            return o.GetType().GetField(name, Private | BindingFlags.Public).GetValue(o);
        }

        /// <summary>The board tile a sprite stands on (the tile at its position).</summary>
        static Point Tile(TrapdoorGameScreen trapdoor, object sprite)
        {
            XNSprite[,] tiles = (XNSprite[,])typeof(TrapdoorGameScreen).GetField("tiles", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Vector2 position = ((XNSprite)sprite).Position;
            for (int x = 0; x < 9; x++)
                for (int y = 0; y < 5; y++)
                    if (tiles[x, y].Position == position)
                        return new Point(x, y);
            return new Point(-1, -1);
        }

        static bool FireAt(TrapdoorGameScreen trapdoor, Point tile)
        {
            foreach (object fire in (IList)Field(trapdoor, "fires"))
                if ((bool)Field(fire, "Active") && Tile(trapdoor, fire) == tile)
                    return true;
            return false;
        }

        static bool EnemyAt(TrapdoorGameScreen trapdoor, Point tile)
        {
            IList enemies = (IList)Field(trapdoor, "enemies");
            for (int i = 0; i < (int)Field(trapdoor, "difficulty"); i++)
                if ((Point)Field(enemies[i], "gridPoint") == tile)
                    return true;
            return false;
        }

        /// <summary>
        /// Holds the d-pad towards the first step of the shortest path from the tile the player is heading for
        /// to the nearest goal tile, through the free tiles; when avoiding, not through or beside an enemy's.
        /// </summary>
        static void Steer(GameHarness game, TrapdoorGameScreen trapdoor, Func<Point, bool> goal, bool avoid)
        {
            Point from = (Point)Field(Field(trapdoor, "player"), "gridPoint");
            Dictionary<Point, int> firstStep = new Dictionary<Point, int>();
            Queue<Point> queue = new Queue<Point>();
            firstStep[from] = -1;
            queue.Enqueue(from);
            int direction = -1;

            while (queue.Count > 0 && direction < 0)
            {
                Point p = queue.Dequeue();
                for (int d = 0; d < 4; d++)
                {
                    Point q = new Point(p.X + steps[d].X, p.Y + steps[d].Y);
                    if (q.X < 0 || q.X > 8 || q.Y < 0 || q.Y > 4 || (q.X % 2 == 1 && q.Y % 2 == 1) || firstStep.ContainsKey(q))
                        continue;
                    if (avoid && (EnemyAt(trapdoor, q) || Array.Exists(steps, s => EnemyAt(trapdoor, new Point(q.X + s.X, q.Y + s.Y)))))
                        continue;
                    firstStep[q] = p == from ? d : firstStep[p];
                    if (goal(q))
                    {
                        direction = firstStep[q];
                        break;
                    }
                    queue.Enqueue(q);
                }
            }

            for (int d = 0; d < 4; d++)
                game.Hold(pads[d], d == direction);
        }

        static void Release(GameHarness game)
        {
            foreach (Buttons pad in pads)
                game.Hold(pad, false);
        }

        #endregion
    }
}
