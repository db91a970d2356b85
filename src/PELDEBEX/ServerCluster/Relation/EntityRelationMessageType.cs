namespace PELDEBEX.ServerCluster.Relation;

/// <summary>
/// Kinds of link sync message.
/// </summary>
public enum EntityRelationMessageType
{
	Synchronize
}
