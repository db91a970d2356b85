using System;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// The document category tree on the server.
	/// </summary>
	public interface IDocumentCategoryDB
	{
		bool Delete(object sender, Guid documentCategoryId);

		Guid Insert(object sender, DocumentCategoryItem item);

		bool Update(object sender, DocumentCategoryItem item);

		IItemTree ReadTree();
	}
}
