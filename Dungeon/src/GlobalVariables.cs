using Microsoft.Xna.Framework;

namespace Dungeon
{
    /// <summary>
    /// The size of the back buffer Main asks for, for screens that draw in screen space.
    /// </summary>
    public static class GlobalVariables
    {
        public const int ScreenWidth = 1280;
        public const int ScreenHeight = 720;

        /// <summary>
        /// Integer division gives (640, 360).
        /// </summary>
        public static readonly Vector2 ScreenCentre = new Vector2(ScreenWidth / 2, ScreenHeight / 2);
    }
}
