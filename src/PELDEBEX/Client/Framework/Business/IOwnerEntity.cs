using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Framework.Business;

/// <summary>
/// An entity that a user owns, as permission checks see it.
/// </summary>
public interface IOwnerEntity : IOwnerBase
{
}
