using System;

namespace PELDEBEX.ServerCluster.Document
{
	/// <summary>
	/// A document category; the root is its own parent.
	/// </summary>
	[Serializable]
	public class DocumentCategory
	{
		public Guid Id { get; set; }

		public Guid ParentId { get; set; }

		public string CategoryName { get; set; }

		public int IconIndex { get; set; }
	}
}
