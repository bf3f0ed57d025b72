using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XN;
using Xunit;

namespace Dungeon.Tests
{
    /// <summary>
    /// Shares the Game collection, since these tests change the static player, XNMath.Random and
    /// the trial setting.
    /// </summary>
    [Collection("Game")]
    public class PlayTests
    {
        /// <summary>Starts a game as the menus do, and steps until its first area has opened (and, in story, the player is up).</summary>
        internal static Area Play(GameHarness game, bool mayhem)
        {
            LoadingScreen.Load(game.ScreenManager, PlayerIndex.One, new GameplayScreen(mayhem));
            game.StepUntil(() => game.Screen<GameplayScreen>() != null, 120);
            // The area is a private field of the game screen.
            Area area = (Area)typeof(GameplayScreen).GetField("area", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameplayScreen.Instance);
            // Mayhem has no welcome screen or getting up to wait for, only the transition in.
            Wait(game, () => !area.TransitionIn && (mayhem || (game.Screen<WelcomeScreen>() == null && !Player.PlayerOne.Starting)), 20);
            return area;
        }

        /// <summary>Steps in tenths of a second until the condition holds.</summary>
        internal static void Wait(GameHarness game, Func<bool> until, double seconds)
        {
            // The limit is in game time, so a slow machine takes longer but does not time out
            // sooner.
            TimeSpan end = game.Time + TimeSpan.FromSeconds(seconds);
            while (!until())
            {
                Assert.True(game.Time < end, "timed out after " + seconds + " s of game time");
                game.Step(TimeSpan.FromSeconds(0.1));
            }
        }

        /// <summary>Holds the left stick towards the target until the condition holds, stepping round what is in the way.</summary>
        internal static void Walk(GameHarness game, Func<Vector2> target, Func<bool> until)
        {
            // Starting at MaxValue keeps the first frame from counting as stuck.
            Vector2 last = new Vector2(float.MaxValue);
            int sideways = 0;
            float side = 1;
            game.StepUntil(() =>
            {
                if (until())
                    return true;
                Vector2 direction = XNMath.GetDirection(Player.PlayerOne.Position, target());
                // For 15 frames after getting stuck, walk at right angles to the target. (-y, x)
                // turns the direction a quarter turn, and side picks which way.
                if (sideways > 0)
                {
                    sideways--;
                    direction = new Vector2(-direction.Y, direction.X) * side;
                }
                else if (Vector2.Distance(last, Player.PlayerOne.Position) < 0.5f)
                {
                    sideways = 15;
                    side = -side;
                }
                last = Player.PlayerOne.Position;
                // Y is flipped because the stick counts up as positive while screen Y grows
                // downwards.
                game.LeftStick(new Vector2(direction.X, -direction.Y));
                return false;
            }, 20);
            // Releases the stick, so the player stops once the condition holds.
            game.LeftStick(Vector2.Zero);
        }

        static void WalkOut(GameHarness game, Area area)
        {
            // Aims 200 beyond the exit section, along its rotation, so the walk goes through the
            // exit rather than stopping on it.
            Walk(game, () => area.ExitSection.Position + XNMath.DirectionFromAngle(area.ExitSection.Rotation) * 200, () => area.TransitionOut);
        }

        [Fact]
        public void InStoryThePlayerWalksWithTheStickAndTakesTheOpenExitIntoTheNextArea()
        {
            using (GameHarness game = new GameHarness())
            {
                Area area = Play(game, false);
                Assert.Equal(Area.AreaType.First, area.Type);

                // The key falls beside the player as the player gets up; the keyhole takes it and the exit opens
                Walk(game, () => Pickup.AllPickups.ActiveNodes[0].Item.Position, () => Player.PlayerOne.HasKey);
                Walk(game, () => area.Keyhole.Position, () => area.ExitOpen);
                // Opening the exit moves the camera away. The walk waits for it to follow the
                // player again.
                Wait(game, () => area.Camera == Player.PlayerOne.Camera, 2);
                WalkOut(game, area);
                Wait(game, () => area.Type != Area.AreaType.First, 5);

                // After the first area comes the champion area, with the player placed at its
                // entrance.
                Assert.Equal(Area.AreaType.Champion, area.Type);
                Assert.Equal(area.EntranceSection, Player.PlayerOne.Section);
            }
        }

        [Fact]
        public void LosingTheLastLifeOpensTheGameOverScreenWhoseRetryBuildsTheRetryRoom()
        {
            using (GameHarness game = new GameHarness())
            {
                Area area = Play(game, false);
                // Retry is offered to a player who has won the chest (the retry room comes after the chest room)
                Player.PlayerOne.HasChest = true;
                Player.PlayerOne.Lives = 1;
                Player.PlayerOne.Hit(3, Vector2.UnitX, true);
                Assert.Equal(Player.PlayerState.Dead, Player.PlayerOne.State);

                game.StepUntilScreen<GameOverScreen>(5);
                game.Step(TimeSpan.FromSeconds(3.5));
                game.Press(Buttons.A);

                Assert.Equal(Area.AreaType.Retry, area.Type);
                Assert.Equal(Player.PlayerState.Active, Player.PlayerOne.State);
                Assert.True(area.HasChest);
            }
        }

        [Fact]
        public void TheFinalExitOpensTheEndingTheKeysDecide()
        {
            using (GameHarness game = new GameHarness())
            {
                Area area = Play(game, false);
                // Ten gold keys make the final exit good; the area after the thirtieth is the final one
                Player.PlayerOne.GoldKeys = 10;
                typeof(Area).GetField("areaCount", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(area, 30);
                area.Next();
                Wait(game, () => area.FinalArea && !area.TransitionIn, 5);
                // Ten gold keys leave the final exit open, and it leads to the second ending.
                Assert.True(area.ExitOpen);

                WalkOut(game, area);
                game.StepUntilScreen<EndingScreen2>(60);
            }
        }

        /// <summary>A Random whose every choice is the first one.</summary>
        sealed class FirstChoice : Random
        {
            /// <summary>
            /// Only Next(int) is overridden; every other Random method still gives random values.
            /// </summary>
            public override int Next(int maxValue) { return 0; }
        }

        [Fact]
        public void ADeadZombieLeavesItsBloodWhereItFellAndTheSealBossBlocksStrikesOnTheSideHeFaces()
        {
            Random random = XNMath.Random;
            try
            {
                using (GameHarness game = new GameHarness())
                {
                    Area area = Play(game, false);

                    // A zombie killed away from the origin leaves its pool of blood where it fell
                    Zombie zombie = area.Zombies.Get().Item;
                    // The last active section puts the zombie away from the origin, so the
                    // position check below can't pass by chance.
                    zombie.Initialise(area, area.Sections[area.ActiveSections - 1]);
                    Vector2 fell = zombie.Position;
                    Assert.NotEqual(Vector2.Zero, fell);
                    zombie.Kill(Vector2.UnitX);
                    Wait(game, () => zombie.Finished, 2);
                    // bloodPool is a private field of the Enemy base class.
                    XNSprite pool = (XNSprite)typeof(Enemy).GetField("bloodPool", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(zombie);
                    Assert.Equal(fell, pool.Position);

                    // Two bouncing shots each draw the shadow under themselves
                    Texture2D texture = game.Content.Load<Texture2D>("blank");
                    Projectile[] shots = { new Projectile(), new Projectile() };
                    shots[0].InitialiseTimed(area, area.Sections[0], texture, texture, 1, area.Sections[0].Position, Vector2.UnitX, 0.9f, 0, TimeSpan.FromSeconds(1));
                    shots[1].InitialiseTimed(area, zombie.Section, texture, texture, 1, fell, Vector2.UnitX, 0.9f, 0, TimeSpan.FromSeconds(1));
                    // The shadow is one static sprite for all projectiles, and each Draw moves it
                    // under that shot. It is checked after each Draw for that reason.
                    FieldInfo shadow = typeof(Projectile).GetField("shadow", BindingFlags.NonPublic | BindingFlags.Static);
                    SpriteBatch batch = new SpriteBatch(game.GraphicsDevice);
                    batch.Begin();
                    // Both shots are updated before either is drawn, so the second Draw has to
                    // move the shadow away from the first shot.
                    foreach (Projectile shot in shots)
                        shot.Update(GameHarness.Frame);
                    foreach (Projectile shot in shots)
                    {
                        shot.Draw(batch);
                        Assert.InRange(Vector2.Distance(shot.Position, ((XNSprite)shadow.GetValue(null)).Position), 0, 80);
                    }
                    batch.End();

                    // The boss, facing down, blocks the strike of a player below him and takes one from above
                    XNMath.Random = new FirstChoice();
                    Boss6 boss = area.Boss6.Get().Item;
                    boss.Initialise(area, area.Sections[0]);
                    boss.SetView(XN4DirectionSprite.SpriteView.Front);
                    Assert.Equal(HitResult.Blocked, boss.Hit(10, new Vector2(0, -1), 10, new StatusEffects()));
                    // A blocked strike takes nothing from 100; the strike from above takes its 10,
                    // leaving 90.
                    Assert.Equal(100, boss.Health);
                    Assert.Equal(HitResult.Hit, boss.Hit(10, new Vector2(0, 1), 10, new StatusEffects()));
                    Assert.Equal(90, boss.Health);
                }
            }
            finally
            {
                XNMath.Random = random;
            }
        }

        [Fact]
        public void AMayhemGameRunsItsThreeMinutesToTheScoreScreen()
        {
            // The setting is saved as it stands and put back as it was, whatever that is.
            bool trial = Guide.IsTrialMode;
            Guide.SimulateTrialMode = false;
            try
            {
                using (GameHarness game = new GameHarness())
                {
                    Area area = Play(game, true);
                    Assert.Equal(Area.AreaType.Mayhem, area.Type);
                    // In Mayhem the player starts in the chest.
                    Assert.True(Player.PlayerOne.InChest);
                    // The lit arena has its torches on the walls
                    Assert.Contains(area.Lights.ActiveNodes, node => node.Item.Type == LightType.Torch);
                    game.StepUntilScreen<UrgentMessageScreen>(1);
                    Assert.True(GameplayScreen.Instance.TimeActive);

                    // The three minutes run once the announcement has gone
                    FieldInfo time = typeof(GameplayScreen).GetField("time", BindingFlags.NonPublic | BindingFlags.Instance);
                    // The full three minutes are still on the clock while the announcement shows.
                    Assert.Equal(TimeSpan.FromMinutes(3), (TimeSpan)time.GetValue(GameplayScreen.Instance));
                    Wait(game, () => game.Screen<UrgentMessageScreen>() == null, 5);
                    game.Step(30);
                    // Once the announcement has gone the clock runs, so a little of the three
                    // minutes is used up.
                    Assert.InRange(((TimeSpan)time.GetValue(GameplayScreen.Instance)).TotalSeconds, 178, 179.5);

                    // A frame of the arena costs too much under Xvfb to play all three minutes: skip to their end
                    time.SetValue(GameplayScreen.Instance, TimeSpan.FromSeconds(1));
                    game.StepUntilScreen<MayhemScoreScreen>(5);
                }
            }
            finally
            {
                Guide.SimulateTrialMode = trial;
            }
        }
    }
}
