using System;

namespace PELDEBEX.ServerCluster.Entity
{
	/// <summary>
	/// A user role with the rights it grants on owned and on shared entities and items.
	/// </summary>
	[Serializable]
	public class Role
	{
		public Guid Id { get; set; }

		public string Name { get; set; }

		public AccessRight OwnedEntity { get; set; }

		public AccessRight SharedEntity { get; set; }

		public AccessRight OwnedItem { get; set; }

		public AccessRight SharedItem { get; set; }

		public bool RunAs { get; set; }

		public bool SystemConfig { get; set; }
	}
}
