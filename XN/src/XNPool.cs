using System.Collections.Generic;

namespace XN
{
    /// <summary>
    /// A fixed set of reusable items, made once up front. Get hands out a free node and makes it active;
    /// active nodes are flagged while they are iterated, and go back to the free nodes together on
    /// ReturnAllFlagged. ActiveNodes keeps the order the nodes were got in, oldest first.
    /// </summary>
    public class XNPool<T> where T : new()
    {
        /// <summary>
        /// A slot of the pool, holding its item for the pool's whole life.
        /// </summary>
        public class Node
        {
            public T Item;
            internal bool Flagged;
        }

        public List<Node> AllNodes;
        public List<Node> ActiveNodes;

        List<Node> freeNodes;

        public XNPool(int capacity)
        {
            AllNodes = new List<Node>(capacity);
            ActiveNodes = new List<Node>(capacity);
            freeNodes = new List<Node>(capacity);

            for (int i = 0; i < capacity; i++)
            {
                Node node = new Node();
                node.Item = new T();
                AllNodes.Add(node);
            }

            // Hand the nodes out in the order they were made
            for (int i = capacity - 1; i >= 0; i--)
                freeNodes.Add(AllNodes[i]);
        }

        public int AvailableCount
        {
            get { return freeNodes.Count; }
        }

        public int ActiveCount
        {
            get { return ActiveNodes.Count; }
        }

        /// <summary>
        /// Takes a free node and makes it active; null when none is free (check AvailableCount first).
        /// </summary>
        public Node Get()
        {
            if (freeNodes.Count == 0)
                return null;

            Node node = freeNodes[freeNodes.Count - 1];
            freeNodes.RemoveAt(freeNodes.Count - 1);
            node.Flagged = false;
            ActiveNodes.Add(node);
            return node;
        }

        /// <summary>
        /// Marks an active node to go back on the next ReturnAllFlagged. Doesn't touch ActiveNodes, so it
        /// may be called while iterating them.
        /// </summary>
        public void FlagForReturn(Node node)
        {
            node.Flagged = true;
        }

        /// <summary>
        /// Moves every flagged node from ActiveNodes back to the free nodes.
        /// </summary>
        public void ReturnAllFlagged()
        {
            int kept = 0;
            for (int i = 0; i < ActiveNodes.Count; i++)
            {
                Node node = ActiveNodes[i];
                if (node.Flagged)
                {
                    node.Flagged = false;
                    freeNodes.Add(node);
                }
                else
                {
                    ActiveNodes[kept++] = node;
                }
            }
            ActiveNodes.RemoveRange(kept, ActiveNodes.Count - kept);
        }

        /// <summary>
        /// Returns every active node.
        /// </summary>
        public void Clear()
        {
            for (int i = ActiveNodes.Count - 1; i >= 0; i--)
            {
                ActiveNodes[i].Flagged = false;
                freeNodes.Add(ActiveNodes[i]);
            }
            ActiveNodes.Clear();
        }
    }
}
