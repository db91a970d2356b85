/*
 * Carries a pushed link change as two settable parts: the kind of message and the affected
 * relation.
 */
using PELDEBEX.ServerCluster.Relation;

namespace PELDEBEX.Client.Framework.Default.EventArgs
{
	/// <summary>
	/// A pushed link change.
	/// </summary>
	public class SynchronizeEntityRelationArgs : System.EventArgs
	{
		public EntityRelationMessageType MessageType { get; set; }

		public EntityRelation Relation { get; set; }
	}
}
