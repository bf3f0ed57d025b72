/*
 * Tests the top score lists: a container of numbered lists that keeps each gamertag's better
 * score, caps each list, and fills fixed-size pages by offset, by gamertag, or filtered for a
 * signed-in gamer. A container is saved and reloaded through binary streams, then sent record by
 * record to a peer that merges it. The last test drives the static DataManager, so the class joins
 * the "DataManager" collection, whose tests xUnit runs one at a time.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace Dungeon.Tests
{
    [Collection("DataManager")]
    public class HighScoreTests
    {
        static string[] Tags(TopScoreEntry[] page)
        {
            // An empty page slot maps to null, so an unfilled tail compares as nulls.
            return page.Select(e => e == null ? null : e.Gamertag).ToArray();
        }

        [Fact]
        public void ListsKeepTheBetterScoreInOrderWithinTheMaximumAndPage()
        {
            TopScoreListContainer scores = new TopScoreListContainer(2, 12);
            // Thirteen gamers scoring 10 to 130 overflow the twelve places, so G1 at 10 is
            // dropped.
            for (int i = 1; i <= 13; i++)
                scores.addEntry(1, new TopScoreEntry("G" + i, i * 10), null);
            // A worse score for a listed gamer is ignored (G5 keeps 50), and a better one replaces
            // it (G2 moves from 20 to the top at 1000).
            scores.addEntry(1, new TopScoreEntry("G5", 20), null);
            scores.addEntry(1, new TopScoreEntry("G2", 1000), null);

            TopScoreEntry[] page = new TopScoreEntry[10];
            scores.fillPageFromFullList(1, 0, page);
            Assert.Equal(new[] { "G2", "G13", "G12", "G11", "G10", "G9", "G8", "G7", "G6", "G5" }, Tags(page));
            Assert.Equal(50, page[9].Score);
            Assert.False(scores.containsEntryForGamertag(1, "G1"));
            Assert.False(scores.containsEntryForGamertag(0, "G2"));

            // At ten per page, G4 and G3, the eleventh and twelfth, fall on page 1, and the rest
            // of that page is null.
            Assert.Equal(1, scores.fillPageThatContainsGamertagFromFullList(1, page, "G3"));
            Assert.Equal(new[] { "G4", "G3", null, null, null, null, null, null, null, null }, Tags(page));

            SignedInGamer gamer = new SignedInGamer("G4", PlayerIndex.One, true);
            // Filtered for G4, only G4's own entry is listed, on page 0.
            scores.fillPageFromFilteredList(1, 0, page, gamer);
            Assert.Equal(new[] { "G4", null, null, null, null, null, null, null, null, null }, Tags(page));
            Assert.Equal(0, scores.fillPageThatContainsGamertagFromFilteredList(1, page, gamer));
        }

        [Fact]
        public void ListsSurviveSavingAndMergeFromAPeer()
        {
            // (a third list, which the peer doesn't keep: its entries are passed over)
            TopScoreListContainer scores = new TopScoreListContainer(3, 10);
            scores.addEntry(2, new TopScoreEntry("D", 5), null);
            scores.addEntry(0, new TopScoreEntry("A", 3), null);
            scores.addEntry(1, new TopScoreEntry("A", 500), null);
            scores.addEntry(1, new TopScoreEntry("B", 700), null);

            MemoryStream file = new MemoryStream();
            scores.save(new BinaryWriter(file));
            // Rewinding lets the reader start at the first saved byte rather than at the stream's
            // end.
            file.Position = 0;
            scores = new TopScoreListContainer(new BinaryReader(file));

            // The peer has a better score for B, and C
            TopScoreListContainer peer = new TopScoreListContainer(2, 10);
            peer.addEntry(1, new TopScoreEntry("B", 900), null);
            peer.addEntry(1, new TopScoreEntry("C", 600), null);

            PacketWriter writer = new PacketWriter();
            scores.prepareForSending();
            // Each call writes one record and returns false when none is left, so the empty loop
            // drains the whole container.
            while (scores.writeTransferRecord(writer))
            {
            }
            PacketReader reader = new PacketReader(writer.ToArray());
            peer.startSynchronization();
            while (peer.readTransferRecord(reader))
            {
            }
            peer.endSynchronization();

            TopScoreEntry[] page = new TopScoreEntry[3];
            peer.fillPageFromFullList(1, 0, page);
            // B keeps the peer's better 900 over the sent 700, and A's 500 joins from the sent
            // list.
            Assert.Equal(new[] { "B", "C", "A" }, Tags(page));
            Assert.Equal(new[] { 900, 600, 500 }, page.Select(e => e.Score));
            // List 0 exists on both sides, so A's 3 arrives, while list 2's D has no list to go
            // to.
            peer.fillPageFromFullList(0, 0, page);
            Assert.Equal(new[] { "A", null, null }, Tags(page));
            Assert.Equal(3, page[0].Score);
        }

        [Fact]
        public void LiveScoreIsSavedAndLoadedAgain()
        {
            // Trial mode goes off for this test, and the finally turns it back on, the state the
            // other tests start from.
            Guide.SimulateTrialMode = false;
            try
            {
                DataManager.SaveDevice = StorageTests.FreshDevice();
                DataManager.ActiveGamer = new SignedInGamer("Tester", PlayerIndex.One, true);
                DataManager.LiveManager = new OnlineDataSyncManager(0, null);
                DataManager.StartLiveManager(null);
                DataManager.AddLiveEntry(1, 4200);
                DataManager.SaveLiveEntries();

                // The second start loads again from the device SaveLiveEntries wrote to, so 4200
                // must come back from there.
                DataManager.StartLiveManager(null);
                Assert.True(DataManager.AllowLiveSharing);
                Assert.Equal(4200, DataManager.GetLiveEntry(1).Score);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }
    }
}
