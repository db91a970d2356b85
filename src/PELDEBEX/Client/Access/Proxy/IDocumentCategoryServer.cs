/*
 * Reads, inserts, updates and deletes document categories by Guid id; Insert answers with the new
 * category's id.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Document;

namespace PELDEBEX.Client.Access.Proxy
{
	/// <summary>
	/// The server's document categories.
	/// </summary>
	public interface IDocumentCategoryServer
	{
		IList<DocumentCategory> ReadAll();

		DocumentCategory Read(Guid id);

		Guid Insert(DocumentCategory category);

		void Update(DocumentCategory category);

		void Delete(Guid id);
	}
}
