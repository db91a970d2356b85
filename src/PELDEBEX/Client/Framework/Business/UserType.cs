namespace PELDEBEX.Client.Framework.Business;

/// <summary>
/// Whose an entity is, seen from the login user.
/// </summary>
public enum UserType
{
	/// <summary>The login user's own.</summary>
	Owner,
	/// <summary>Someone else's, shared to the login user.</summary>
	Shared,
	/// <summary>Loaded only because it takes part in a project.</summary>
	Participant
}
