using System;

namespace PELDEBEX.ServerCluster.Document
{
	/// <summary>
	/// What a depot view shows of a document.
	/// </summary>
	public class Document
	{
		public Document(DocumentMid document)
		{
			Id = document.Id;
			FolderId = document.FolderId;
			Name = document.Name;
		}

		public Guid Id { get; }

		public Guid FolderId { get; }

		public string Name { get; }
	}
}
