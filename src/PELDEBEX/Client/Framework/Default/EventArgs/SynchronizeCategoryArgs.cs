using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Relation;

namespace PELDEBEX.Client.Framework.Default.EventArgs
{
	/// <summary>
	/// A pushed category change: the folder, or for a link change the new and the old link.
	/// </summary>
	public class SynchronizeCategoryArgs : System.EventArgs
	{
		public CategoryMessageType MessageType { get; set; }

		public Category Category { get; set; }

		public EntityRelation Relation { get; set; }

		public EntityRelation OldRelation { get; set; }
	}
}
