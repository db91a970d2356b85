using System;

namespace PELDEBEX.ServerCluster.Object;

/// <summary>
/// Something that belongs to a user.
/// </summary>
public interface IOwnerBase
{
	Guid OwnerId { get; }
}
