// Stand-in for Microsoft.Xna.Framework.GamerServices.Guide (XNA 4.0 Xbox LIVE Guide).
// There is no Guide overlay, sign-in, marketplace or licence service here: this copy is unpaid,
// so IsTrialMode answers true; only a test's own call to SimulateTrialMode may change it.
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        static bool trialMode = true;

        /// <summary>True: this copy is unpaid. Only a test may change it (as XNA's SimulateTrialMode did).</summary>
        public static bool IsTrialMode
        {
            get { return trialMode; }
        }

        /// <summary>For tests only, as in XNA: simulates the trial (true) or the full game (false).</summary>
        public static bool SimulateTrialMode
        {
            get { return trialMode; }
            set { trialMode = value; }
        }

        /// <summary>No Guide overlay is ever shown here.</summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>Nothing to show here: signs nobody in.</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        /// <summary>Nothing to show here: buys nothing.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }
}
