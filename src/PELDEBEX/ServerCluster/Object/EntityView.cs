using System;

namespace PELDEBEX.ServerCluster.Object
{
	/// <summary>
	/// An entity as a list view shows it.
	/// </summary>
	public class EntityView
	{
		public EntityType Type { get; set; }

		public Guid Id { get; set; }
	}
}
