using System;

namespace PELDEBEX.ServerCluster.Entity;

/// <summary>
/// Rights a role grants, combined as flags.
/// </summary>
[Flags]
public enum AccessRight
{
	None = 0,
	Read = 1,
	Write = 2,
	Delete = 4,
	Share = 8
}
