// Stand-in for Crownwood.DotNetMagic.Controls.Node, the node of a commercial Windows Forms tree
// control that can't be had here. Only the members the library calls, as plain data.
namespace Crownwood.DotNetMagic.Controls
{
    public class Node
    {
        public Node()
        {
            Nodes = new NodeCollection(this, null);
        }

        public string Text { get; set; }

        public NodeCollection Nodes { get; }

        /// <summary>
        /// The parent node; null for a node at the top (of a tree control or of no collection).
        /// </summary>
        public Node Parent { get; internal set; }

        public TreeControl TreeControl { get; internal set; }

        internal NodeCollection Owner { get; set; }

        /// <summary>
        /// Position among its siblings; -1 when the node is in no collection.
        /// </summary>
        public int Index => Owner == null ? -1 : Owner.IndexOf(this);

        public bool Checked { get; set; }

        public bool Expanded { get; set; }

        public int ImageIndex { get; set; }

        public int SelectedImageIndex { get; set; }
    }
}
