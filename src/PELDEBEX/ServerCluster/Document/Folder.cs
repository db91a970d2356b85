using System;

namespace PELDEBEX.ServerCluster.Document
{
	/// <summary>
	/// A depot folder of an entity; the root folder is its own parent.
	/// </summary>
	[Serializable]
	public class Folder
	{
		public Guid Id { get; set; }

		public Guid ParentId { get; set; }

		public string Name { get; set; }
	}
}
