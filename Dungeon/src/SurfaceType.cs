/*
 * Five surface kinds, ending with Any after four specific ones.
 */
using Microsoft.Xna.Framework.Net;

namespace Dungeon
{
    public enum SurfaceType
    {
        Normal,
        Dust,
        Water,
        Doorway,
        Any
    }
}
