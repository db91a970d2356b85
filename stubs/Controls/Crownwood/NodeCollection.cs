// Stand-in for the node collection of the Crownwood.DotNetMagic tree control (see Node.cs).
using System.Collections;
using System.Collections.Generic;

namespace Crownwood.DotNetMagic.Controls
{
    public class NodeCollection : ICollection
    {
        private readonly List<Node> nodes = new List<Node>();
        private readonly Node parent;
        private readonly TreeControl treeControl;

        internal NodeCollection(Node parent, TreeControl treeControl)
        {
            this.parent = parent;
            this.treeControl = treeControl;
        }

        public int Count => nodes.Count;

        public Node this[int index] => nodes[index];

        public Node Add(Node node)
        {
            Insert(nodes.Count, node);
            return node;
        }

        /// <summary>
        /// A node that sits in another collection is taken out of it first.
        /// </summary>
        public void Insert(int index, Node node)
        {
            node.Owner?.Remove(node);
            nodes.Insert(index, node);
            node.Owner = this;
            node.Parent = parent;
            node.TreeControl = treeControl ?? parent?.TreeControl;
        }

        public void Remove(Node node)
        {
            if (!nodes.Remove(node)) return;
            node.Owner = null;
            node.Parent = null;
            node.TreeControl = null;
        }

        public void Clear()
        {
            foreach (Node node in nodes.ToArray()) Remove(node);
        }

        internal int IndexOf(Node node) => nodes.IndexOf(node);

        public IEnumerator GetEnumerator() => nodes.GetEnumerator();

        public void CopyTo(System.Array array, int index) => ((ICollection)nodes).CopyTo(array, index);

        public bool IsSynchronized => false;

        public object SyncRoot => this;
    }
}
