/*
 * SpriteTests builds a fresh Game for each test and runs one frame, so that Sheet can make blank
 * textures on its GraphicsDevice; Dispose releases the game. One test feeds elapsed times through
 * Draw and checks the frame index and finish flag of looping and one-shot animations. Another
 * checks which animation a four-direction sprite shows for each view and action, and when its
 * frame starts over. SortedDrawingTests compares the layer depths of depth-sorted sprites and
 * creates no Game.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;
using Xunit;

namespace Dungeon.Tests
{
    [Collection("Game")]
    public class SpriteTests : IDisposable
    {
        readonly Game game;

        public SpriteTests()
        {
            game = new Game();
            new GraphicsDeviceManager(game);
            game.RunOneFrame();
        }

        public void Dispose()
        {
            game.Dispose();
        }

        Texture2D Sheet(int width, int height)
        {
            return new Texture2D(game.GraphicsDevice, width, height);
        }

        [Fact]
        public void AnimationMovesOnByFrameTimeAsItIsDrawnThenLoopsOrFinishes()
        {
            SpriteBatch batch = new SpriteBatch(game.GraphicsDevice);
            XNAnimatedSprite looping = new XNAnimatedSprite();
            XNAnimatedSprite once = new XNAnimatedSprite();
            // A 40 by 10 sheet cut into 10 by 10 frames going right gives 4 frames; a 10 by 50
            // sheet going down gives 5. Each frame lasts 0.1 s.
            looping.CurrentAnimation.Initialise(Sheet(40, 10), new Vector2(10, 10), "", 0.1f, XNAnimationFrameDirection.RIGHT, true);
            once.CurrentAnimation.Initialise(Sheet(10, 50), new Vector2(10, 10), "", 0.1f, XNAnimationFrameDirection.DOWN, false);
            Assert.Equal(4, looping.CurrentAnimation.FrameCount);
            Assert.Equal(5, once.CurrentAnimation.FrameCount);

            batch.Begin();
            looping.Draw(TimeSpan.FromMilliseconds(50), batch);
            Assert.Equal(0, looping.AnimationController.FrameIndex);
            // 50 ms and then 60 ms make 110 ms, past one frame time, so the index moves to 1.
            // Another 300 ms makes 410 ms, past four frame times, so the four-frame loop wraps
            // back to 0.
            looping.Draw(TimeSpan.FromMilliseconds(60), batch);
            Assert.Equal(1, looping.AnimationController.FrameIndex);
            looping.Draw(TimeSpan.FromMilliseconds(300), batch);
            Assert.Equal(0, looping.AnimationController.FrameIndex);
            Assert.False(looping.AnimationController.IsFinished);

            // 450 ms reaches the last frame, index 4, but the animation is not yet finished.
            // Another 100 ms and a zero-length draw mark it finished, and the index stays at 4
            // rather than wrapping.
            once.Draw(TimeSpan.FromMilliseconds(450), batch);
            Assert.Equal(4, once.AnimationController.FrameIndex);
            Assert.False(once.AnimationController.IsFinished);
            once.Draw(TimeSpan.FromMilliseconds(100), batch);
            once.Draw(TimeSpan.Zero, batch);
            Assert.Equal(4, once.AnimationController.FrameIndex);
            Assert.True(once.AnimationController.IsFinished);
            batch.End();
        }

        [Fact]
        public void FourDirectionSpriteShowsTheViewsAnimationForTheAction()
        {
            XN4DirectionSprite sprite = new XN4DirectionSprite();
            XNAnimation[,] animations = new XNAnimation[2, 4];
            // Animations are added action by action, four views each. The first animation added
            // for a view is action 0 and the second is action 1, matching animations[action,
            // view].
            for (int action = 0; action < 2; action++)
                for (int view = 0; view < 4; view++)
                    sprite.AddAnimation((XN4DirectionSprite.SpriteView)view, animations[action, view] = new XNAnimation(Sheet(40, 10), new Vector2(10, 10), "", 0.1f));

            sprite.SetView(XN4DirectionSprite.SpriteView.Back);
            sprite.SetAnimation(1);
            Assert.Same(animations[1, (int)XN4DirectionSprite.SpriteView.Back], sprite.CurrentAnimation);

            // Turning keeps the action and its frame; only another action starts over
            sprite.AnimationController.Update(TimeSpan.FromMilliseconds(250));
            sprite.SetView(XN4DirectionSprite.SpriteView.Left);
            sprite.SetAnimation(1);
            Assert.Same(animations[1, (int)XN4DirectionSprite.SpriteView.Left], sprite.CurrentAnimation);
            Assert.Equal(2, sprite.AnimationController.FrameIndex);
            sprite.SetAnimation(0);
            Assert.Same(animations[0, (int)XN4DirectionSprite.SpriteView.Left], sprite.CurrentAnimation);
            Assert.Equal(0, sprite.AnimationController.FrameIndex);
        }
    }

    public class SortedDrawingTests
    {
        [Fact]
        public void SortedDrawingOrdersBySortLevelThenByY()
        {
            XNSpriteBase.Initialise();
            // The depth-sort bounds cover y from 0 to 100, and every sprite here lies within them.
            XNSpriteBase.SetDepthSortBounds(new Rectangle(0, 0, 100, 100));
            XNSpriteBase.StartSortedDrawing();
            XNSprite lower = new XNSprite { SortLevel = 1, DepthSort = true, Position = new Vector2(0, 80) };
            XNSprite higher = new XNSprite { SortLevel = 1, DepthSort = true, Position = new Vector2(0, 20) };
            XNSprite nextLevel = new XNSprite { SortLevel = 2, DepthSort = true, Position = new Vector2(0, 90) };

            // Drawn BackToFront: a smaller depth is nearer
            float lowerDepth = lower.LayerDepth(lower.Position.Y);
            float higherDepth = higher.LayerDepth(higher.Position.Y);
            float nextLevelDepth = nextLevel.LayerDepth(nextLevel.Position.Y);
            XNSpriteBase.EndSortedDrawing();

            // At the same sort level, the sprite lower on screen (y 80) is nearer than the one at
            // y 20. Level 2 lies behind both, even at y 90.
            Assert.True(lowerDepth < higherDepth);
            Assert.True(higherDepth < nextLevelDepth);
        }
    }
}
