namespace PELDEBEX.ServerCluster.Client;

/// <summary>
/// Kinds of contact sync message.
/// </summary>
public enum ContactMessageType
{
	AutoAdd,
	Updated,
	Deleted
}
