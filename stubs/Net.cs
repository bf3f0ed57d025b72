// Stand-in for Microsoft.Xna.Framework.Net (XNA 4.0 System Link / Xbox LIVE sessions): PacketWriter and
// PacketReader are working binary writers/readers over a packet buffer; NetworkSession is a session that no
// peer ever joins, since there is no LIVE here: what it sends reaches nobody and it never receives anything.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>Writes one packet. NetworkSession.SendData sends it and empties the writer.</summary>
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        /// <summary>The bytes written so far.</summary>
        public byte[] ToArray()
        {
            return ((MemoryStream)BaseStream).ToArray();
        }
    }

    /// <summary>Reads one received packet.</summary>
    public class PacketReader : BinaryReader
    {
        public PacketReader(byte[] packet)
            : base(new MemoryStream(packet))
        {
        }
    }

    /// <summary>A network session hosted by this machine, with no other peer.</summary>
    public sealed class NetworkSession : IDisposable
    {
        /// <summary>Hosts a session for other peers of this game to join (none do here).</summary>
        public static NetworkSession Create()
        {
            return new NetworkSession();
        }

        private NetworkSession()
        {
        }

        /// <summary>Raised when a peer joins the session: never, here.</summary>
        public event EventHandler<EventArgs> GamerJoined
        {
            add { }
            remove { }
        }

        /// <summary>True when a peer's packet waits to be received: never, here.</summary>
        public bool IsDataAvailable
        {
            get { return false; }
        }

        /// <summary>Pumps the session (joins, leaves, packets); with no peers there is nothing to pump.</summary>
        public void Update()
        {
        }

        /// <summary>Sends the writer's packet to every peer (there are none) and empties the writer.</summary>
        public void SendData(PacketWriter data)
        {
            data.BaseStream.SetLength(0);
        }

        /// <summary>Takes the next peer's packet. No peer sends here, so there is never one to take.</summary>
        public PacketReader ReceiveData()
        {
            throw new InvalidOperationException("No data available: this session has no peers.");
        }

        public void Dispose()
        {
        }
    }
}
