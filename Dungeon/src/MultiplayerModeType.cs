namespace Dungeon
{
    /// <summary>
    /// The score list of each mode in DataManager.Scores (list 0 holds the story results).
    /// </summary>
    public static class MultiplayerModeType
    {
        /// <summary>
        /// Must differ from 0, which holds the story results.
        /// </summary>
        public const int Mayhem = 1;
    }
}
