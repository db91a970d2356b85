namespace PELDEBEX.ServerCluster.Object;

/// <summary>
/// Kinds of link between two entities.
/// </summary>
public enum EntityRelationType
{
	/// <summary>The entity belongs to, or is filed under, the other one.</summary>
	Default,
	/// <summary>The entity takes part in the project.</summary>
	RelateProject,
	Member,
	Staff,
	/// <summary>The entity is the system twin of another of the same type.</summary>
	OwnerLink
}
