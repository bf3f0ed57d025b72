using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Dungeon
{
    /// <summary>
    /// Top score lists (one per leaderboard), best score first, one entry per gamertag, each cut at a maximum.
    /// Saved through EasyStorage and shared with LIVE peers through the OnlineDataSyncManager.
    /// </summary>
    public class TopScoreListContainer : IOnlineSyncTarget
    {
        /// <summary>
        /// One list per leaderboard. merge keeps each list sorted by score from best down, with at
        /// most maxEntries entries and one entry per gamertag.
        /// </summary>
        List<TopScoreEntry>[] lists;
        int maxEntries;

        // Sending: the next record to write
        int sendList;
        /// <summary>
        /// Cursor over (list, entry) for writeTransferRecord; prepareForSending resets it.
        /// </summary>
        int sendIndex;

        // Set when a record read from a peer changed the lists
        bool changedBySync;

        #region Initialisation

        public TopScoreListContainer(int listCount, int maxEntries)
        {
            this.maxEntries = maxEntries;
            lists = new List<TopScoreEntry>[listCount];
            for (int i = 0; i < listCount; i++)
                lists[i] = new List<TopScoreEntry>();
        }

        /// <summary>
        /// Reads the lists written by save
        /// </summary>
        public TopScoreListContainer(BinaryReader reader)
            : this(reader.ReadInt32(), reader.ReadInt32())
        {
            // Arguments are evaluated left to right, so the list count is read before maxEntries,
            // matching save. Entries are added as stored, without merge, so the saved order and
            // limits are taken as they are.
            foreach (List<TopScoreEntry> list in lists)
            {
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                    list.Add(new TopScoreEntry(reader.ReadString(), reader.ReadInt32()));
            }
        }

        public void save(BinaryWriter writer)
        {
            // Layout: list count, maxEntries, then for each list its entry count followed by
            // (gamertag, score) pairs.
            writer.Write(lists.Length);
            writer.Write(maxEntries);
            foreach (List<TopScoreEntry> list in lists)
            {
                writer.Write(list.Count);
                foreach (TopScoreEntry entry in list)
                {
                    writer.Write(entry.Gamertag);
                    writer.Write(entry.Score);
                }
            }
        }

        #endregion

        #region Entries

        /// <summary>
        /// Adds a local score, and has the sync manager share the lists when they change
        /// </summary>
        public void addEntry(int listIndex, TopScoreEntry entry, OnlineDataSyncManager syncManager)
        {
            // Only a change is saved and shared. A null syncManager saves without sending.
            if (merge(listIndex, entry))
            {
                DataManager.NotifyDataToSave();
                if (syncManager != null)
                    syncManager.requestSend();
            }
        }

        /// <summary>
        /// Keeps the better score of the gamertag, in order, within the maximum. True if the list changed.
        /// </summary>
        private bool merge(int listIndex, TopScoreEntry entry)
        {
            List<TopScoreEntry> list = lists[listIndex];

            int old = list.FindIndex(e => e.Gamertag == entry.Gamertag);
            if (old >= 0)
            {
                // A score equal to or below the gamer's own keeps the existing entry.
                if (list[old].Score >= entry.Score)
                    return false;
                // The old entry is removed before the insertion point is found, so it does not
                // take up a slot. A higher score always lands at or above the old spot, so the
                // maxEntries check below cannot then drop the gamer.
                list.RemoveAt(old);
            }

            // After the equal scores: the first to reach a score keeps the higher rank
            int index = list.FindIndex(e => e.Score < entry.Score);
            // No lower score exists, so the entry goes last.
            if (index < 0)
                index = list.Count;
            // Example: maxEntries 10 and ten scores all at least as high gives index 10, and the
            // entry is rejected.
            if (index >= maxEntries)
                return false;

            list.Insert(index, entry);
            // Insertion into a full list pushes the last entry out. Example: inserting at 3 into
            // 10 entries makes 11, and index 10 is dropped.
            if (list.Count > maxEntries)
                list.RemoveAt(maxEntries);
            return true;
        }

        public bool containsEntryForGamertag(int listIndex, string gamertag)
        {
            return lists[listIndex].Exists(e => e.Gamertag == gamertag);
        }

        /// <summary>
        /// The gamer and their friends. The sign-in service has no friends list here, so only the gamer.
        /// </summary>
        private List<TopScoreEntry> filteredList(int listIndex, SignedInGamer gamer)
        {
            return lists[listIndex].FindAll(e => e.Gamertag == gamer.Gamertag);
        }

        #endregion

        #region Pages

        // A page is as long as the array it is filled into; the slots past the end of the list are null
        private static void fillPage(List<TopScoreEntry> list, int pageIndex, TopScoreEntry[] page)
        {
            for (int i = 0; i < page.Length; i++)
            {
                // Example: with a 10-slot page, page 2 starts at position 20.
                int position = pageIndex * page.Length + i;
                page[i] = (position < list.Count ? list[position] : null);
            }
        }

        private static int fillPageThatContainsGamertag(List<TopScoreEntry> list, TopScoreEntry[] page, string gamertag)
        {
            // If the gamertag is absent, FindIndex gives -1 and -1 / length truncates to 0, so the
            // first page is filled. Example: index 23 with 10 slots gives page 2. The page needs
            // at least one slot, or the division throws.
            int pageIndex = list.FindIndex(e => e.Gamertag == gamertag) / page.Length;
            fillPage(list, pageIndex, page);
            return pageIndex;
        }

        public void fillPageFromFullList(int listIndex, int pageIndex, TopScoreEntry[] page)
        {
            fillPage(lists[listIndex], pageIndex, page);
        }

        public void fillPageFromFilteredList(int listIndex, int pageIndex, TopScoreEntry[] page, SignedInGamer gamer)
        {
            fillPage(filteredList(listIndex, gamer), pageIndex, page);
        }

        /// <summary>
        /// Fills the page holding the gamertag's entry and returns its index
        /// </summary>
        public int fillPageThatContainsGamertagFromFullList(int listIndex, TopScoreEntry[] page, string gamertag)
        {
            return fillPageThatContainsGamertag(lists[listIndex], page, gamertag);
        }

        public int fillPageThatContainsGamertagFromFilteredList(int listIndex, TopScoreEntry[] page, SignedInGamer gamer)
        {
            return fillPageThatContainsGamertag(filteredList(listIndex, gamer), page, gamer.Gamertag);
        }

        #endregion

        #region IOnlineSyncTarget

        public void startSynchronization()
        {
            // A sync may merge many records. The flag collects the changes so endSynchronization
            // saves once.
            changedBySync = false;
        }

        public void endSynchronization()
        {
            if (changedBySync)
                DataManager.NotifyDataToSave();
        }

        public void prepareForSending()
        {
            sendList = 0;
            sendIndex = 0;
        }

        /// <summary>
        /// Writes the next entry (list, gamertag, score); false when every entry has been written
        /// </summary>
        public bool writeTransferRecord(PacketWriter writer)
        {
            // Skips empty and finished lists. The record order (list index, gamertag, score) must
            // match readTransferRecord.
            while (sendList < lists.Length && sendIndex >= lists[sendList].Count)
            {
                sendList++;
                sendIndex = 0;
            }
            if (sendList >= lists.Length)
                return false;

            TopScoreEntry entry = lists[sendList][sendIndex++];
            writer.Write(sendList);
            writer.Write(entry.Gamertag);
            writer.Write(entry.Score);
            return true;
        }

        /// <summary>
        /// Reads a peer's entry and merges it as addEntry does (one for a list not held here is skipped); false when the packet holds no more
        /// </summary>
        public bool readTransferRecord(PacketReader reader)
        {
            // The end of the records is found only by reaching the end of the packet stream.
            if (reader.BaseStream.Position >= reader.BaseStream.Length)
                return false;

            int listIndex = reader.ReadInt32();
            TopScoreEntry entry = new TopScoreEntry(reader.ReadString(), reader.ReadInt32());
            // An out-of-range list index is still read in full, so the next record stays aligned;
            // it is just not merged.
            if (listIndex >= 0 && listIndex < lists.Length && merge(listIndex, entry))
                changedBySync = true;
            return true;
        }

        #endregion
    }
}
