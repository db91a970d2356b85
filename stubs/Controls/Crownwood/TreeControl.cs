// Stand-in for Crownwood.DotNetMagic.Controls.TreeControl (see Node.cs): only its top-level nodes.
namespace Crownwood.DotNetMagic.Controls
{
    public class TreeControl
    {
        public TreeControl()
        {
            Nodes = new NodeCollection(null, this);
        }

        public NodeCollection Nodes { get; }
    }
}
