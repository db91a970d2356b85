/*
 * Groups one server service per kind of data behind read-only properties; ServerProvider.Server
 * holds the instance the client uses.
 */
namespace PELDEBEX.Client.Access.Proxy
{
	/// <summary>
	/// The PELDEBEX server as the client reaches it.
	/// </summary>
	public interface IClientImpl
	{
		ICategoryServer CategoryDB { get; }

		ICompanyServer CompanyDB { get; }

		IContactServer ContactDB { get; }

		IProjectServer ProjectDB { get; }

		IUserServer UserDB { get; }

		IAccountServer AccountDB { get; }

		IEmailAddressServer EmailAddressDB { get; }

		IEntityRelationServer EntityRelationDB { get; }

		IFolderServer FolderDB { get; }

		IDocumentCategoryServer DocumentCategoryDB { get; }

		IServerSettingServer ServerSettingDB { get; }
	}
}
