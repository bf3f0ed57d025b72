/*
 * Names what an entity collided with; Blob reacts only to Player.
 */
using Microsoft.Xna.Framework;

namespace Dungeon
{
    public enum CollisionType
    {
        Wall,
        Container,
        Chest,
        Enemy,
        Player,
    }
}
