using System;
using System.Collections.Generic;

namespace PELDEBEX.ServerCluster.Entity
{
	/// <summary>
	/// A category with the entities filed under it and the users it is shared to.
	/// </summary>
	[Serializable]
	public class CategoryLong
	{
		public Category Category { get; set; } = new Category();

		public IList<Object.Entity> BusinessEntities { get; set; } = new List<Object.Entity>();

		public IList<Guid> SharedToUsers { get; set; } = new List<Guid>();
	}
}
