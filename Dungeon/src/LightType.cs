/*
 * The three kinds of Light; Spot draws only its glow mask.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Dungeon
{
    public enum LightType
    {
        Spot,
        Torch,
        Switch
    }
}
