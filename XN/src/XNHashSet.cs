using System.Collections.Generic;

namespace XN
{
    /// <summary>
    /// A set of distinct items (the Xbox 360 framework had no HashSet). Adding an item it holds already
    /// does nothing; it enumerates its items, so LINQ (Count, ElementAt) works on it.
    /// </summary>
    public class XNHashSet<T> : HashSet<T>
    {
        public XNHashSet()
        {
        }

        /// <summary>
        /// Sets room for this many items up front, so the set need not grow.
        /// </summary>
        public XNHashSet(int capacity)
            : base(capacity)
        {
        }
    }
}
