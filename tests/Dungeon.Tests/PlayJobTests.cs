using System;
using System.Reflection;
using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using XN;
using Xunit;

namespace Dungeon.Tests
{
    /// <summary>The screens of play (jobs 7, 9, 10, 11 and 12 of jobs.md): pause, chest slots, moral choice, game over and endings.</summary>
    [Collection("Game")]
    public class PlayJobTests
    {
        static T Field<T>(object o, string name)
        {
            // Public fields are included too, unlike the helper in the menu tests.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>Kills the player as the last life goes, and waits until the game over screen takes input.</summary>
        static void GameOver(GameHarness game)
        {
            // A hit of 3 on the last life kills the player.
            Player.PlayerOne.Lives = 1;
            Player.PlayerOne.Hit(3, Vector2.UnitX, true);
            game.StepUntilScreen<GameOverScreen>(5);
            // The game over screen ignores input for its first seconds; 3.5 s is past that.
            game.Step(TimeSpan.FromSeconds(3.5));
        }

        [Fact]
        public void StartPausesContinueResumesAndQuitConfirmedGoesToTheMainMenu()
        {
            using (GameHarness game = new GameHarness())
            {
                PlayTests.Play(game, false);
                game.Press(Buttons.Start);
                game.StepUntilScreen<PauseMenuScreen>(1);
                // Pausing makes the game screen inactive until Continue.
                Assert.False(GameplayScreen.Instance.IsActive);

                game.Press(Buttons.A);
                game.StepUntil(() => game.Screen<PauseMenuScreen>() == null, 2);
                Assert.True(GameplayScreen.Instance.IsActive);

                game.Press(Buttons.Start);
                game.StepUntilScreen<PauseMenuScreen>(1);
                // Down selects Quit, which asks for confirmation before leaving.
                game.Press(Buttons.DPadDown);
                game.Press(Buttons.A);
                game.StepUntilScreen<MessageBoxScreen>(1);
                game.Press(Buttons.A);
                game.StepUntilScreen<MainMenuScreen>(60);
                Assert.Null(game.Screen<GameplayScreen>());
            }
        }

        [Fact]
        public void BOnTheGameOverScreenGoesToTheMainMenu()
        {
            using (GameHarness game = new GameHarness())
            {
                PlayTests.Play(game, false);
                GameOver(game);
                game.Press(Buttons.B);
                game.StepUntilScreen<MainMenuScreen>(60);
                Assert.Null(game.Screen<GameplayScreen>());
            }
        }

        [Fact]
        public void AOnTheChestInTheRetryRoomPlaysTheSlotsWhoseThreeMatchingIconsPayTheirPrize()
        {
            // XNMath.Random is static and shared by the whole game. The seeded ones set below are
            // replaced by the saved one in the finally, so they can't reach other tests.
            Random random = XNMath.Random;
            try
            {
                using (GameHarness game = new GameHarness())
                {
                    // A player with the chest retries after game over, and walks to the chest in the retry room
                    Area area = PlayTests.Play(game, false);
                    // Retry is only offered to a player with the chest, and the slots need the
                    // chest in the retry room.
                    Player.PlayerOne.HasChest = true;
                    GameOver(game);
                    game.Press(Buttons.A);
                    // Walking before the transition screen and the area's transition are over
                    // would move nothing.
                    PlayTests.Wait(game, () => game.Screen<BossTransitionScreen>() == null && !area.TransitionIn, 20);
                    PlayTests.Walk(game, () => area.Chest.Position, () => Field<bool>(Player.PlayerOne, "onChest"));

                    // This seed stops the first reel at gold, and the third with it
                    XNMath.Random = new Random(3);
                    // The score before the spin, so the prize can be checked as a difference.
                    int score = Player.PlayerOne.Chest.Score;
                    game.Press(Buttons.A);
                    ChestSlotScreen slot = game.Screen<ChestSlotScreen>();
                    Assert.NotNull(slot);

                    // A stops the chances going round, at two
                    game.StepUntil(() => Field<bool>(slot, "selectSpins") && Field<int>(slot, "spins") == 3, 2);
                    game.Press(Buttons.A);
                    game.Step(10);
                    Assert.Equal(2, Field<int>(slot, "spins"));

                    // The reels spin, stop on three gold and pay 25
                    ChestSlotReel[] reels = { Field<ChestSlotReel>(slot, "reel1"), Field<ChestSlotReel>(slot, "reel2"), Field<ChestSlotReel>(slot, "reel3") };
                    // Waits for the reels to start, so the next wait sees the prize splash of this
                    // spin.
                    game.StepUntil(() => !reels[0].Stopped, 1);
                    game.StepUntilScreen<SplashScreen>(5);
                    Assert.All(reels, reel => Assert.Equal(ChestSlotIcon.Gold, reel.Icon));
                    Assert.Equal(score + 25, Player.PlayerOne.Chest.Score);

                    // The second chance spins at the ordinary odds: with this seed the second reel doesn't follow the first
                    game.StepUntil(() => Field<int>(slot, "spins") == 1, 5);
                    // Seeded only now, for the second spin; the first spin used seed 3.
                    XNMath.Random = new Random(1);
                    game.StepUntil(() => reels[2].StoppedNoWobble, 5);
                    Assert.NotEqual(reels[0].Icon, reels[1].Icon);

                    // The chances used, the slots close
                    game.StepUntil(() => game.Screen<ChestSlotScreen>() == null, 10);
                    Assert.True(GameplayScreen.Instance.IsActive);
                }
            }
            finally
            {
                XNMath.Random = random;
            }
        }

        [Fact]
        public void TheGoldChestOpensTheMoralChoiceWhereLeftOrRightAndAChooseTheMark()
        {
            using (GameHarness game = new GameHarness())
            {
                // The area after the thirtieth is the final one, with the gold chest
                Area area = PlayTests.Play(game, false);
                // areaCount is private, so reflection sets it. Next then builds the final area.
                typeof(Area).GetField("areaCount", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(area, 30);
                area.Next();
                PlayTests.Wait(game, () => area.FinalArea && !area.TransitionIn, 5);
                PlayTests.Walk(game, () => area.GoldChest.Position, () => Field<bool>(Player.PlayerOne, "onGoldChest"));
                game.Press(Buttons.A);
                game.StepUntilScreen<MoralChoiceScreen>(1);

                // Evil: right, then A
                game.Step(30); // the choices announce themselves first
                game.Press(Buttons.DPadRight);
                game.Press(Buttons.A);
                Assert.Null(game.Screen<MoralChoiceScreen>());
                // Right chooses the mark stored as 3, left the one stored as 2.
                Assert.Equal(3, Player.PlayerOne.GoldChestChoice);

                // Good: left, then A
                GameplayScreen.Instance.ShowMoralChoiceScreen();
                game.Step(30);
                // Right then Left checks that Left moves the choice back.
                game.Press(Buttons.DPadRight);
                game.Press(Buttons.DPadLeft);
                game.Press(Buttons.A);
                Assert.Null(game.Screen<MoralChoiceScreen>());
                Assert.Equal(2, Player.PlayerOne.GoldChestChoice);
            }
        }

        [Fact]
        public void EachEndingReturnsToTheMainMenuAndTheFirstCompletionUnlocksChampionMode()
        {
            Type[] endings = { typeof(EndingScreen1), typeof(EndingScreen2), typeof(EndingScreen3) };
            try
            {
                using (GameHarness game = new GameHarness())
                {
                    // A save device chosen as at press start, with no progress yet
                    SharedSaveDevice device = new SharedSaveDevice();
                    // The prompt is handled on the next Update, which raises DeviceSelected and so
                    // sets the save device.
                    device.DeviceSelected += (s, e) => DataManager.SaveDevice = device;
                    device.PromptForDevice();
                    device.Update(new GameTime());

                    for (int ending = 1; ending <= 3; ending++)
                    {
                        LoadingScreen.Load(game.ScreenManager, PlayerIndex.One, new GameplayScreen(false));
                        game.StepUntil(() => game.Screen<GameplayScreen>() != null, 120);
                        // First holds only before anything is saved, so only on the first of the
                        // three runs.
                        Assert.Equal(ending == 1, Player.PlayerOne.First);

                        GameplayScreen.Instance.ShowEndingScreen(ending);
                        game.StepUntil(() => Array.Exists(game.Screens, s => s.GetType() == endings[ending - 1]), 60);
                        if (ending == 1)
                        {
                            // The first completion: the progress file, and champion mode unlocked
                            game.StepUntilScreen<ChampionScreen>(15);
                            // The first completion writes the progress file and shows the champion
                            // screen before the main menu.
                            Assert.True(DataManager.ProgressFileExists());
                            game.Step(30);
                            game.Press(Buttons.A);
                        }
                        game.StepUntilScreen<MainMenuScreen>(60);
                    }
                }
            }
            finally
            {
                // DataManager is static, so the device chosen here is removed for the tests that
                // follow.
                DataManager.SaveDevice = null;
            }
        }
    }
}
