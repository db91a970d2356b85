using System;

namespace PELDEBEX.ServerCluster.Entity
{
	/// <summary>
	/// A kind of project and the icon it is shown with.
	/// </summary>
	[Serializable]
	public class ProjectType
	{
		public Guid Id { get; set; }

		public string Name { get; set; }

		public int IconIndex { get; set; }
	}
}
