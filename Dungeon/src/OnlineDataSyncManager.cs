using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Dungeon
{
    /// <summary>
    /// Shares a sync target (the top score lists) with the other LIVE peers of a network session: each packet is the
    /// data version followed by the target's transfer records. The lists go to every peer that joins and again after
    /// each local change; every packet received is merged into the target.
    /// </summary>
    public class OnlineDataSyncManager : GameComponent
    {
        // Peers only merge packets of the same data version
        int dataVersion;

        NetworkSession session;
        IOnlineSyncTarget target;
        bool sendRequested;

        public OnlineDataSyncManager(int dataVersion, Game game)
            : base(game)
        {
            this.dataVersion = dataVersion;
        }

        /// <summary>
        /// Shares the target through a session hosted here (the session runs under the signed-in gamer's LIVE profile)
        /// </summary>
        public void start(SignedInGamer gamer, TopScoreListContainer target)
        {
            // Any earlier session is left first, with no callback and no exit, so its GamerJoined
            // handler isn't left attached.
            stop(null, false);

            this.target = target;
            session = NetworkSession.Create();
            session.GamerJoined += GamerJoined;
        }

        /// <summary>
        /// Leaves the session if one is running, then calls the callback; with exitGame the game then exits.
        /// Leaving is immediate either way.
        /// </summary>
        public void stop(Action callback, bool exitGame)
        {
            if (session != null)
            {
                // The handler is detached before disposing so the old session can't set
                // sendRequested again.
                session.GamerJoined -= GamerJoined;
                session.Dispose();
                session = null;
                // target is cleared along with session; Update returns early while session is
                // null, so it never touches a null target.
                target = null;
                sendRequested = false;
            }

            // The callback runs even when no session was running.
            if (callback != null)
                callback();

            // Leaving the game: the callback can't always do it (DataManager only knows the screen manager
            // once the live manager has been started)
            if (exitGame)
                Game.Exit();
        }

        /// <summary>
        /// Has the lists sent to the peers at the next update
        /// </summary>
        public void requestSend()
        {
            sendRequested = true;
        }

        void GamerJoined(object sender, EventArgs e)
        {
            // A join only sets the flag, and several joins or requests before the next Update
            // produce a single packet.
            sendRequested = true;
        }

        public override void Update(GameTime gameTime)
        {
            if (session == null)
                return;

            // The session is pumped before sending and receiving each update.
            session.Update();

            if (sendRequested)
            {
                sendRequested = false;

                PacketWriter writer = new PacketWriter();
                // The version goes first so receivers can check it before reading any records.
                writer.Write(dataVersion);
                target.prepareForSending();
                // writeTransferRecord writes one record per call and returns false when none are
                // left; the loop body is empty on purpose.
                while (target.writeTransferRecord(writer))
                {
                }
                session.SendData(writer);
            }

            // Every queued packet is drained in the same update.
            while (session.IsDataAvailable)
            {
                PacketReader reader = session.ReceiveData();
                // A packet with another version is dropped without reading its records.
                if (reader.ReadInt32() == dataVersion)
                {
                    // Each packet's records are merged between startSynchronization and
                    // endSynchronization.
                    target.startSynchronization();
                    while (target.readTransferRecord(reader))
                    {
                    }
                    target.endSynchronization();
                }
            }
        }
    }
}
