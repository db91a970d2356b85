using System;

namespace PELDEBEX.ServerCluster.Document
{
	/// <summary>
	/// A document as the server lists it for a depot.
	/// </summary>
	[Serializable]
	public class DocumentMid
	{
		public Guid Id { get; set; }

		public Guid FolderId { get; set; }

		public string Name { get; set; }
	}
}
