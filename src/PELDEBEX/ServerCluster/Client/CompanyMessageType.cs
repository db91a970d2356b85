namespace PELDEBEX.ServerCluster.Client;

/// <summary>
/// Kinds of company sync message.
/// </summary>
public enum CompanyMessageType
{
	Insert,
	Update,
	Delete,
	InsertBusiness,
	RemoveBusiness
}
