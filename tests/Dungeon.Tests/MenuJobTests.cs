/*
 * Drives the menus and information screens through a GameHarness with simulated pad presses,
 * asserting which screen is showing after each step and, through reflection, reading private
 * fields of the screens. Each test enters its first screen through a loading screen, steps until
 * the expected screen appears within a limit, and disposes the harness at the end. The "Game"
 * collection makes these tests run one at a time over the game's static state.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using XN;
using Xunit;

namespace Dungeon.Tests
{
    /// <summary>The menu and information screens (jobs 3 and 14 to 18 of jobs.md), played with the pad.</summary>
    [Collection("Game")]
    public class MenuJobTests
    {
        /// <summary>Starts the game and goes to the screen the way the program does, through a loading screen.</summary>
        static GameHarness StartAt<T>(T screen) where T : XNScreen
        {
            GameHarness game = new GameHarness();
            LoadingScreen.Load(game.ScreenManager, PlayerIndex.One, screen);
            game.StepUntilScreen<T>();
            // The caller owns the returned harness and disposes it with using.
            return game;
        }

        static T Field<T>(object screen, string name)
        {
            // Only non-public instance fields are searched; a wrong name makes GetField return
            // null and the GetValue call throw.
            return (T)screen.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
        }

        [Fact]
        public void PressStartChoosesASaveDeviceOffersSignInAndBGoesOnToTheMainMenu()
        {
            using (GameHarness game = StartAt(new PressStartMenuScreen()))
            {
                game.Press(Buttons.A);
                game.StepUntilScreen<MessageBoxScreen>(1);
                // The first A chooses the save device before the sign-in offer appears.
                Assert.True(DataManager.SaveDevice.IsReady);

                // B declines the sign-in offer, so the main menu opens with no active gamer.
                game.Press(Buttons.B);
                game.StepUntilScreen<MainMenuScreen>();
                Assert.Null(DataManager.ActiveGamer);
            }
        }

        [Fact]
        public void BOnPressStartAsksToQuitAndAQuits()
        {
            using (GameHarness game = StartAt(new PressStartMenuScreen()))
            {
                game.Press(Buttons.B);
                game.StepUntilScreen<MessageBoxScreen>(1);
                Assert.False(game.Exited);

                game.Press(Buttons.A);
                // The quit takes effect on the press itself, with no further stepping.
                Assert.True(game.Exited);
            }
        }

        [Fact]
        public void InfoShowsTheCreditsTheDlcPageAndTheExtraCreditsThenTheMainMenu()
        {
            using (GameHarness game = StartAt(new MainMenuScreen()))
            {
                game.Step(60); // the title slides in first
                // Up then A opens the first credits screen; each later A moves one screen along
                // the chain back to the main menu.
                game.Press(Buttons.DPadUp);
                game.Press(Buttons.A);
                game.StepUntilScreen<Credits1Screen>(1);

                game.Press(Buttons.A);
                game.StepUntilScreen<DLCScreen>();
                game.Press(Buttons.A);
                game.StepUntilScreen<Credits2Screen>();
                game.Press(Buttons.A);
                game.StepUntilScreen<MainMenuScreen>();
            }
        }

        [Fact]
        public void YOnTheMainMenuInTheTrialOffersToBuy()
        {
            using (GameHarness game = StartAt(new MainMenuScreen()))
            {
                game.Step(60); // the title slides in first
                // Trial mode is on for these tests, so Y brings up the first buy screen.
                game.Press(Buttons.Y);
                game.StepUntilScreen<BuyScreen1>();
            }
        }

        [Fact]
        public void AfterSevenMinutesOfTheTrialTheBuyScreensShowOnceAndAskForAProfile()
        {
            using (GameHarness game = StartAt(new PressStartMenuScreen()))
            {
                TimeSpan sevenMinutes = TimeSpan.FromMinutes(7);
                // Time advances in 20-second steps while a whole step still ends before seven
                // minutes, then by exactly the remainder: from 6:45 the loop stops and the last
                // step is 15 seconds. The check below runs at exactly seven minutes, and the buy
                // screen must appear only after it, within 0.1.
                while (game.Time + TimeSpan.FromSeconds(20) < sevenMinutes)
                    game.Step(TimeSpan.FromSeconds(20));
                game.Step(sevenMinutes - game.Time);
                Assert.Null(game.Screen<BuyScreen1>());

                game.StepUntilScreen<BuyScreen1>(0.1);
                game.Step(TimeSpan.FromSeconds(2));
                game.Press(Buttons.A);
                Assert.NotNull(game.Screen<BuyScreen2>());

                // The second A asks for a profile in a message box; a further minute must not
                // bring the buy screen back.
                game.Press(Buttons.A);
                game.StepUntilScreen<MessageBoxScreen>(1);
                game.Step(TimeSpan.FromMinutes(1));
                Assert.Null(game.Screen<BuyScreen1>());
            }
        }

        [Fact]
        public void HighScoresPageWithUpAndDownYGoesToTheTopAndBCloses()
        {
            using (GameHarness game = StartAt(new MayhemMenuScreen()))
            {
                // as after press start, and with two pages of scores
                DataManager.StartLiveManager(game.ScreenManager);
                // Fifteen scores of 100 to 1500 fill the first page of ten and five places of the
                // second.
                for (int i = 1; i <= 15; i++)
                    DataManager.Scores.addEntry(1, new TopScoreEntry("Gamer" + i, i * 100), null);
                game.Step(60); // the title slides in first
                game.Press(Buttons.DPadDown);
                game.Press(Buttons.A);
                game.StepUntilScreen<HighScoresMenuScreen>(1);
                HighScoresMenuScreen scores = game.Screen<HighScoresMenuScreen>();
                // The array is read once, so the asserts below see the screen refilling this same
                // array as it turns pages.
                TopScoreEntry[] page = Field<TopScoreEntry[]>(scores, "page");
                Assert.Equal("Gamer15", page[0].Gamertag);

                game.Press(Buttons.DPadDown);
                // Gamer5 heads the second page, which holds only five entries, leaving slot 5
                // empty.
                Assert.Equal("Gamer5", page[0].Gamertag);
                Assert.Null(page[5]);
                game.Press(Buttons.DPadDown);
                // A further Down and an Up still end on the second page; Y returns to the first.
                game.Press(Buttons.DPadUp);
                Assert.Equal("Gamer5", page[0].Gamertag);
                game.Press(Buttons.Y);
                Assert.Equal("Gamer15", page[0].Gamertag);

                game.Press(Buttons.B);
                Assert.Null(game.Screen<HighScoresMenuScreen>());
                // B removes the list, and the Mayhem menu takes input again.
                Assert.Equal(XNScreenState.Active, game.Screen<MayhemMenuScreen>().ScreenState);
            }
        }

        [Fact]
        public void MayhemHelpOpensAndBClosesIt()
        {
            using (GameHarness game = StartAt(new MayhemMenuScreen()))
            {
                game.Step(60); // the title slides in first
                game.Press(Buttons.DPadUp);
                game.Press(Buttons.A);
                game.StepUntilScreen<MayhemHelpMenuScreen>(1);
                // Help hides the Mayhem menu rather than removing it, so B brings it back active.
                Assert.Equal(XNScreenState.Hidden, game.Screen<MayhemMenuScreen>().ScreenState);

                game.Press(Buttons.B);
                Assert.Null(game.Screen<MayhemHelpMenuScreen>());
                Assert.Equal(XNScreenState.Active, game.Screen<MayhemMenuScreen>().ScreenState);
            }
        }

        [Fact]
        public void MayhemScoreScreenShowsTheScoreThenAGoesOnToTheHighScores()
        {
            using (GameHarness game = StartAt(new MayhemMenuScreen()))
            {
                DataManager.StartLiveManager(game.ScreenManager);
                // as GameplayScreen.ShowMayhemScoreScreen does when the Mayhem time is up
                MayhemScoreScreen score = new MayhemScoreScreen();
                game.ScreenManager.AddScreen(score, PlayerIndex.One);
                // Initialise runs after AddScreen, as in the game, and the score text groups
                // thousands with a comma.
                score.Initialise(4200);
                XNTextE text = Field<XNTextE>(score, "scoreText");
                Assert.Equal("4,200", text.Text);

                game.Step(TimeSpan.FromSeconds(1));
                game.Press(Buttons.A);
                // The first A only hides the score text and starts no loading screen; once the
                // text is back, a second A leads to the high scores.
                Assert.Equal(0, text.Colour.A);
                Assert.Null(game.Screen<LoadingScreen>());

                game.StepUntil(() => text.Colour.A > 0, 2);
                game.Step(TimeSpan.FromSeconds(1));
                game.Press(Buttons.A);
                game.StepUntilScreen<HighScoresMenuScreen>();
            }
        }
    }
}
