/*
 * Tests the fixed-size pool behind the particle systems, a minimal particle system built on it,
 * and the circle and rectangle intersection helpers. Items are taken with Get and go back only
 * through FlagForReturn then ReturnAllFlagged, or all at once through Clear.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using XN;
using Xunit;

namespace Dungeon.Tests
{
    public class ParticlePoolTests
    {
        class Sparks : XNParticleSystem
        {
            /// <summary>
            /// At most four particles per effect and ten effects give the pool of 40 the test below
            /// expects.
            /// </summary>
            public Sparks(int howManyEffects) : base(null, howManyEffects) { }

            protected override void InitializeConstants()
            {
                // Lifetimes of 0.5 to 1 second and 2 to 4 particles per Add are what the emit and
                // expiry asserts depend on.
                minInitialSpeed = 50;
                maxInitialSpeed = 100;
                minLifetime = 0.5f;
                maxLifetime = 1f;
                minScale = 1;
                maxScale = 2;
                minNumParticles = 2;
                maxNumParticles = 4;
            }
        }

        [Fact]
        public void PoolHandsOutEachItemOnceAndReturnsFlaggedOnlyOnReturnAllFlagged()
        {
            XNPool<object> pool = new XNPool<object>(3);
            var a = pool.Get();
            var b = pool.Get();
            var c = pool.Get();

            // With all three items out, Get returns null and the pool does not grow.
            Assert.Null(pool.Get());
            Assert.Equal(3, new[] { a.Item, b.Item, c.Item }.Distinct().Count());

            foreach (var node in pool.ActiveNodes)
                if (node != b)
                    pool.FlagForReturn(node);
            // Flagging alone changes no counts; the flagged nodes stay active until
            // ReturnAllFlagged.
            Assert.Equal(3, pool.ActiveCount);
            Assert.Equal(0, pool.AvailableCount);

            pool.ReturnAllFlagged();
            Assert.Equal(new[] { b }, pool.ActiveNodes);
            Assert.Equal(2, pool.AvailableCount);

            // Clear also takes back b, which was never flagged.
            pool.Clear();
            Assert.Equal(0, pool.ActiveCount);
            Assert.Equal(3, pool.AvailableCount);
        }

        [Fact]
        public void AddEmitsWithinTheCountsAndParticlesDieAfterTheirLifetime()
        {
            Sparks sparks = new Sparks(10);
            Assert.Equal(40, sparks.AvailableCount);

            for (int i = 0; i < 20; i++)
            {
                int before = sparks.AvailableCount;
                sparks.Add(Vector2.Zero);
                Assert.InRange(before - sparks.AvailableCount, 2, 4);
                // Clear returns each burst, so every Add starts from a full pool of 40.
                sparks.Clear();
            }

            sparks.Add(Vector2.Zero, Color.White, Color.Red, 0, MathHelper.PiOver2);
            int alive = 40 - sparks.AvailableCount;
            // At 0.4 seconds no particle has reached the 0.5-second minimum lifetime; by 1.1
            // seconds all have passed the 1-second maximum.
            sparks.Update(TimeSpan.FromSeconds(0.4));
            Assert.Equal(40 - alive, sparks.AvailableCount);
            sparks.Update(TimeSpan.FromSeconds(0.7));
            Assert.Equal(40, sparks.AvailableCount);
        }

        [Fact]
        public void IntersectionRules()
        {
            Circle unit = new Circle(Vector2.Zero, 1);
            // Centres 1.5 apart lie within the radii sum of 2; 2.5 apart do not.
            Assert.True(XNMath.CirclesIntersect(unit, new Circle(new Vector2(1.5f, 0), 1)));
            Assert.False(XNMath.CirclesIntersect(unit, new Circle(new Vector2(2.5f, 0), 1)));

            RectangleF box = new RectangleF(0, 0, 10, 10);
            Assert.True(XNMath.CircleRectangleIntersect(new Circle(new Vector2(-0.5f, 5), 1), box));
            // This centre is within 1 of the box on each axis, yet about 1.13 from the corner at
            // the origin, so there is no intersection.
            Assert.False(XNMath.CircleRectangleIntersect(new Circle(new Vector2(-0.8f, -0.8f), 1), box));

            // a overlaps b's right side by 2: pushed right along X only; from above by 1: pushed up
            Assert.Equal(new Vector2(2, 0), XNMath.GetIntersectionDepthSingleAxis(new RectangleF(8, 0, 10, 10), box));
            Assert.Equal(new Vector2(0, -1), XNMath.GetIntersectionDepthSingleAxis(new RectangleF(0, -9, 10, 10), box));
            // Rectangles that do not overlap give a zero depth.
            Assert.Equal(Vector2.Zero, XNMath.GetIntersectionDepthSingleAxis(new RectangleF(20, 0, 10, 10), box));
        }
    }
}
