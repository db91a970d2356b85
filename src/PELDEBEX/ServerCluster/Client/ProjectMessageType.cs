namespace PELDEBEX.ServerCluster.Client;

/// <summary>
/// Kinds of project sync message.
/// </summary>
public enum ProjectMessageType
{
	Get,
	Unshare,
	Share,
	UnsubscribeShare,
	Publish,
	Subscribe,
	getall,
	RefreshProjectParticipants
}
