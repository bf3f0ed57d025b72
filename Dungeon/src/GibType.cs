/*
 * Colours of gib; Blob asks for Red through SetGibType.
 */
namespace Dungeon
{
    public enum GibType
    {
        Red,
        Green,
        Purple,
        White,
    }
}
