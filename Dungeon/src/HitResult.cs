/*
 * Three hit outcomes; Hit is zero and so the default.
 */
using Microsoft.Xna.Framework;
using System.IO.Compression;

namespace Dungeon
{
    public enum HitResult
    {
        Hit,
        Blocked,
        Deflected
    }
}
