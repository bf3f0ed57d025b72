/*
 * Lists fifteen pickup kinds; Light stores them and spawns each through Pickup.Add when hit.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XN;

namespace Dungeon
{
    public enum PickupType
    {
        Key,
        Heart,
        GoldKey,
        Betty,
        Houdini,
        Heartbreaker,
        Dash,
        Slash,
        Toasty,
        Kaboom,
        Scatter,
        Knives,
        Voodoo,
        Fireproof,
        IronGrip,
    }
}
