/*
 * Sprite holding a section, a grid point and a doorway flag, with no behaviour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XN;

namespace Dungeon
{
    public class Wall : XNSprite
    {
        public Section Section;
        public Point GridPoint;
        public bool AllowDoorway;
    }
}
