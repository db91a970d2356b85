namespace PELDEBEX.ServerCluster.Object;

/// <summary>
/// Kinds of entity that the server stores and links.
/// </summary>
public enum EntityType
{
	Category,
	Company,
	Contact,
	Project,
	User,
	Staff,
	Shared,
	AddressBook,
	Document,
	Template
}
