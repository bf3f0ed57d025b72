/*
 * Places a trap switch and an exit switch under player one and then moves the player away. The
 * trap switch must go inactive and the exit switch must stay active.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace Dungeon.Tests
{
    [Collection("Game")]
    public class FloorSwitchTests
    {
        [Fact]
        public void ATrapSwitchIsActiveWhileThePlayerStandsOnItAndAnExitSwitchStaysActive()
        {
            using (GameHarness game = new GameHarness())
            {
                Area area = PlayTests.Play(game, false);
                Section section = Player.PlayerOne.Section;
                Vector2 offset = Player.PlayerOne.Position - section.Position;
                FloorSwitch trap = area.FloorSwitches.Get().Item;
                // Both switches share the player's section and offset; only their two flags
                // differ, false for the trap and true for the exit.
                trap.Initialise(area, section, offset, false, false);
                FloorSwitch exit = area.FloorSwitches.Get().Item;
                exit.Initialise(area, section, offset, true, true);

                game.Step(2);
                Assert.True(trap.Active);
                Assert.True(exit.Active);

                // 300 pixels is nearly two 160-pixel sections, well clear of the switch; two steps
                // let the switches update.
                Player.PlayerOne.Position += new Vector2(0, 300);
                game.Step(2);
                Assert.False(trap.Active);
                Assert.True(exit.Active);
            }
        }
    }
}
