// Stand-in for the sign-in part of Microsoft.Xna.Framework.GamerServices (XNA 4.0 Xbox LIVE profiles):
// Gamer.SignedInGamers, SignedInGamer, GamerPrivileges, SignedOutEventArgs and GamerServicesComponent.
// There are no profiles or LIVE here: nobody is signed in unless a test adds a gamer to Gamer.SignedInGamers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        /// <summary>The gamers signed in on this machine (none unless a test adds one).</summary>
        public static readonly SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();

        public string Gamertag { get; private set; }

        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }
    }

    /// <summary>What a profile may do on LIVE: only a profile signed in to LIVE may play online and buy.</summary>
    public class GamerPrivileges
    {
        public bool AllowOnlineSessions { get; private set; }
        public bool AllowPurchaseContent { get; private set; }

        internal GamerPrivileges(bool live)
        {
            AllowOnlineSessions = live;
            AllowPurchaseContent = live;
        }
    }

    /// <summary>A profile signed in on one pad.</summary>
    public class SignedInGamer : Gamer
    {
        /// <summary>Raised when a gamer leaves Gamer.SignedInGamers.</summary>
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsSignedInToLive { get; private set; }
        public GamerPrivileges Privileges { get; private set; }

        public SignedInGamer(string gamertag, PlayerIndex playerIndex, bool isSignedInToLive)
            : base(gamertag)
        {
            PlayerIndex = playerIndex;
            IsSignedInToLive = isSignedInToLive;
            Privileges = new GamerPrivileges(isSignedInToLive);
        }

        internal static void OnSignedOut(SignedInGamer gamer)
        {
            if (SignedOut != null)
                SignedOut(null, new SignedOutEventArgs(gamer));
        }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; private set; }

        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }
    }

    /// <summary>The signed-in gamers, at most one per pad. Add signs a gamer in, Remove signs them out.</summary>
    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        List<SignedInGamer> gamers = new List<SignedInGamer>();

        /// <summary>The gamer signed in on that pad, or null when nobody is.</summary>
        public SignedInGamer this[PlayerIndex playerIndex]
        {
            get { return gamers.Find(g => g.PlayerIndex == playerIndex); }
        }

        /// <summary>Signs the gamer in on their pad.</summary>
        public void Add(SignedInGamer gamer)
        {
            gamers.Add(gamer);
        }

        /// <summary>Signs the gamer out, raising SignedInGamer.SignedOut.</summary>
        public void Remove(SignedInGamer gamer)
        {
            if (gamers.Remove(gamer))
                SignedInGamer.OnSignedOut(gamer);
        }

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            return gamers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>XNA pumped the LIVE services through this component; there are none here, so it does nothing.</summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
