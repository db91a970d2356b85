namespace PELDEBEX.ServerCluster.Object;

/// <summary>
/// What an entity stands for: a system entity (a user's own record), a user or a contact.
/// </summary>
public enum UserEntityType
{
	User,
	Contact,
	System
}
