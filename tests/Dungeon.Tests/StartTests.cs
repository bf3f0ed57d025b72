/*
 * Starts the whole program in a GameHarness and checks that the company screen shows at once, then
 * the intro, then the press-start menu, each within its step limit.
 */
using Xunit;

namespace Dungeon.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        [Fact]
        public void TheProgramShowsTheCompanyThenTheIntroThenPressStart()
        {
            using (GameHarness game = new GameHarness())
            {
                Assert.NotNull(game.Screen<CompanyScreen>());
                game.StepUntilScreen<IntroScreen>(5);
                game.StepUntilScreen<PressStartMenuScreen>(40);
            }
        }
    }
}
