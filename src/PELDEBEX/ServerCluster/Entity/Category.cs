using System;

namespace PELDEBEX.ServerCluster.Entity
{
	/// <summary>
	/// A category folder; the root is its own parent.
	/// </summary>
	[Serializable]
	public class Category
	{
		public Guid Id { get; set; }

		public Guid ParentId { get; set; }

		public Guid OwnerId { get; set; }

		public string Name { get; set; }

		public string Path { get; set; }
	}
}
