using System;
using Microsoft.Xna.Framework;

namespace Dungeon
{
    /// <summary>
    /// Provides data for PlayerIndex enabled events.
    /// </summary>
    class PlayerIndexEventArgs : EventArgs
    {
        /// <summary>
        /// Returns the PlayerIndex of the player involved in the event.
        /// </summary>
        PlayerIndex playerIndex;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            // The index is set only here, and the class exposes it only through a read-only
            // property, so handlers cannot change it.
            this.playerIndex = playerIndex;
        }

        /// <summary>
        /// Returns the PlayerIndex of the player involved in the event.
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }
    }
}
