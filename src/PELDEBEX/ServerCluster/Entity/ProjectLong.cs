using System;
using System.Collections.Generic;

namespace PELDEBEX.ServerCluster.Entity
{
	/// <summary>
	/// A project with the entities it is filed under, its members and the users it is shared to.
	/// </summary>
	[Serializable]
	public class ProjectLong
	{
		public Project Project { get; set; } = new Project();

		public IList<Object.Entity> BusinessEntities { get; set; } = new List<Object.Entity>();

		public IList<Object.Entity> MemberEntities { get; set; } = new List<Object.Entity>();

		public IList<Guid> SharedToUsers { get; set; } = new List<Guid>();
	}
}
