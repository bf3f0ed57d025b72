namespace Dungeon
{
    /// <summary>
    /// One gamer's score in a top score list
    /// </summary>
    public class TopScoreEntry
    {
        public string Gamertag { get; private set; }
        public int Score { get; private set; }

        /// <summary>
        /// Set only here. Lists match entries on the gamertag.
        /// </summary>
        public TopScoreEntry(string gamertag, int score)
        {
            Gamertag = gamertag;
            Score = score;
        }
    }
}
