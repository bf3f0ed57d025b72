using Microsoft.Xna.Framework;

namespace XN
{
    /// <summary>
    /// What every drawable of the engine shares: its sort level, and the sorted drawing that orders them.
    /// Between StartSortedDrawing and EndSortedDrawing (inside a SpriteBatch begun with
    /// SpriteSortMode.BackToFront) drawables are drawn by SortLevel, higher levels further back; those with
    /// DepthSort are ordered within their level by their Y in the depth sort bounds, lower on screen nearer.
    /// </summary>
    public class XNSpriteBase
    {
        /// <summary>
        /// Levels 0 to 9 each take a tenth of the depth range; a SortLevel outside that is clamped
        /// to the nearest end.
        /// </summary>
        public const int SortLevels = 10;

        static bool sortedDrawing;
        static Rectangle depthSortBounds;

        public int SortLevel;
        public bool DepthSort;

        public static void Initialise()
        {
            sortedDrawing = false;
        }

        public static void SetDepthSortBounds(Rectangle bounds)
        {
            depthSortBounds = bounds;
        }

        public static void StartSortedDrawing()
        {
            sortedDrawing = true;
        }

        public static void EndSortedDrawing()
        {
            sortedDrawing = false;
        }

        /// <summary>
        /// The layer depth to draw at: 0 outside sorted drawing, else in [0, 1], higher for further back.
        /// </summary>
        public float LayerDepth(float y)
        {
            if (!sortedDrawing)
                return 0f;

            float inLevel = 0.5f;
            // Without a positive height there is nothing to divide by, and the drawable sits mid
            // level.
            if (DepthSort && depthSortBounds.Height > 0)
                inLevel = 1f - MathHelper.Clamp((y - depthSortBounds.Top) / depthSortBounds.Height, 0f, 1f);

            // The 0.999 keeps levels apart: level 3 spans 0.3 to 0.3999, below level 4's 0.4.
            // Level 3 at mid level gives (3 + 0.4995) / 10 = 0.34995.
            return MathHelper.Clamp((SortLevel + inLevel * 0.999f) / SortLevels, 0f, 1f);
        }
    }
}
