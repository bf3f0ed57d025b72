/*
 * Checks that Play on each menu starts the right kind of game, and that Mayhem play in trial mode
 * shows a splash that closes by itself instead; the finally turns trial mode back on.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Dungeon.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        /// <summary>Loads a menu as the game does and lets its title appear.</summary>
        static void ShowMenu(GameHarness game, XN.XNScreen menu)
        {
            LoadingScreen.Load(game.ScreenManager, PlayerIndex.One, menu);
            // Steps until the harness reports this menu as the screen, then 60 more steps let its
            // title appear.
            game.StepUntil(() => game.Screen<XN.XNScreen>() == menu);
            game.Step(60);
        }

        [Fact]
        public void MainMenuPlayEndsInTheStoryGame()
        {
            using (GameHarness game = new GameHarness())
            {
                ShowMenu(game, new MainMenuScreen());

                game.Press(Buttons.A);

                game.StepUntilScreen<GameplayScreen>(120);
                // Play from the main menu starts story, not Mayhem, and removes the main menu.
                Assert.False(game.Screen<GameplayScreen>().Mayhem);
                Assert.Null(game.Screen<MainMenuScreen>());
            }
        }

        [Fact]
        public void MayhemPlayIsLockedInTheTrialAndStartsMayhemInTheFullGame()
        {
            using (GameHarness game = new GameHarness())
            {
                ShowMenu(game, new MayhemMenuScreen());

                // Trial: the locked splash, which closes by itself, and no game
                game.Press(Buttons.A);
                Assert.NotNull(game.Screen<SplashScreen>());
                // Within 120 steps the splash closes on its own, leaving the Mayhem menu and no
                // game.
                game.Step(120);
                Assert.Null(game.Screen<SplashScreen>());
                Assert.Null(game.Screen<GameplayScreen>());
                Assert.NotNull(game.Screen<MayhemMenuScreen>());

                Guide.SimulateTrialMode = false;
                try
                {
                    game.Press(Buttons.A);
                    game.StepUntilScreen<GameplayScreen>(120);
                    Assert.True(game.Screen<GameplayScreen>().Mayhem);
                }
                finally
                {
                    Guide.SimulateTrialMode = true;
                }
            }
        }
    }
}
