using System.Linq;

namespace Dungeon
{
    /// <summary>
    /// A struct containing booleans indicating what status effects the player currently has.
    /// </summary>
    public struct StatusEffects
    {
        /// <summary>
        /// Add and Remove change the struct they are called on, so calling them on a copy leaves
        /// the original unchanged.
        /// </summary>
        public bool Fire;
        public bool Poison;
        public bool Dazed;

        public StatusEffects(bool fire, bool poison, bool dazed)
        {
            Fire = fire;
            Poison = poison;
            Dazed = dazed;
        }

        /// <summary>
        /// Adds the status effects to this struct. Returns a StatusEffects object containing what effects were flagged.
        /// </summary>
        public StatusEffects Add(StatusEffects effects)
        {
            // Only effects that were off before are flagged: with Fire set, adding Fire and Poison
            // returns just Poison.
            StatusEffects flaggedEffects = new StatusEffects();

            if (effects.Fire && !Fire)
            {
                Fire = true;
                flaggedEffects.Fire = true;
            }

            if (effects.Poison && !Poison)
            {
                Poison = true;
                flaggedEffects.Poison = true;
            }

            if (effects.Dazed && !Dazed)
            {
                Dazed = true;
                flaggedEffects.Dazed = true;
            }

            return flaggedEffects;
        }

        /// <summary>
        /// Removes the status effects from this struct.
        /// </summary>
        public void Remove(StatusEffects effects)
        {
            // A false flag leaves that effect unchanged; Remove never sets anything true.
            if (effects.Fire)
                Fire = false;

            if (effects.Poison)
                Poison = false;

            if (effects.Dazed)
                Dazed = false;
        }
    }
}
