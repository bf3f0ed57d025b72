/*
 * Plays a story game into the champion room and makes the player drop a held sword with a heavy
 * hit. It checks that the sword flies clear and stops, and that steering the virtual left stick
 * toward it picks it up again.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using XN;
using Xunit;

namespace Dungeon.Tests
{
    [Collection("Game")]
    public class DropTests
    {
        [Fact]
        public void AWeaponThePlayerDropsStopsAndCanBePickedUpAgain()
        {
            using (GameHarness game = new GameHarness())
            {
                // A story game, on into the champion room (where a weapon is first held)
                LoadingScreen.Load(game.ScreenManager, PlayerIndex.One, new GameplayScreen(false));
                game.StepUntil(() => game.Screen<GameplayScreen>() != null, 120);
                Area area = (Area)typeof(GameplayScreen).GetField("area", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameplayScreen.Instance);
                // Waits until the first area's transition, the welcome screen and the player's
                // start-up have all finished, so that Next is accepted.
                game.StepUntil(() => !area.TransitionIn && game.Screen<WelcomeScreen>() == null && !Player.PlayerOne.Starting, 20);
                area.Next();
                game.StepUntil(() => area.Type == Area.AreaType.Champion && !area.TransitionIn, 10);
                game.Step(TimeSpan.FromSeconds(1));

                // A heavy hit knocks the sword away: it flies, then stops
                Player player = Player.PlayerOne;
                PlayerDrop sword = (PlayerDrop)typeof(Player).GetField("sword", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(player);
                GameplayScreen.Instance.ShowPopups = false;
                // Sets the flag so the hit has a sword to knock away.
                player.HasSword = true;
                Vector2 dropped = player.Position;
                player.Hit(10, Vector2.UnitX, false);
                Assert.False(player.HasSword);
                Assert.False(sword.Stopped);
                game.StepUntil(() => sword.Stopped, 3);
                // More than 10 pixels from the hit point shows that the sword actually flew rather
                // than dropping in place.
                Assert.True(Vector2.Distance(dropped, sword.Position) > 10);

                // Walking to it picks it up again
                game.StepUntil(() =>
                {
                    Vector2 direction = XNMath.GetDirection(player.Position, sword.Position);
                    // Y is negated because LeftStick takes stick axes with +Y up, while positions
                    // here are used as given.
                    game.LeftStick(new Vector2(direction.X, -direction.Y));
                    return player.HasSword;
                }, 10);
                // Centres the stick so the player does not keep walking after the harness is
                // disposed.
                game.LeftStick(Vector2.Zero);
            }
        }
    }
}
