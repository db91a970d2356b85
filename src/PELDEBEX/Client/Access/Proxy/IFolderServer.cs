using System.Collections.Generic;
using PELDEBEX.ServerCluster.Document;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Access.Proxy
{
	/// <summary>
	/// The server's depots: the folders and documents of an entity.
	/// </summary>
	public interface IFolderServer
	{
		IList<Folder> ReadAll(Entity owner);

		IList<DocumentMid> DocumentItemsFromEntity(Entity owner);
	}
}
