/*
 * Three floating-text styles; None is zero and so the default.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Dungeon
{
    public enum FloatingTextStyle
    {
        None,
        Expand,
        Bounce,
    }
}
