/*
 * The two states a spike can be in: out or in.
 */
namespace Dungeon
{
    public enum SpikeState
    {
        Out,
        In,
    }
}
