using System.Collections.Generic;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Relation;

namespace PELDEBEX.Client.Framework.Default.EventArgs
{
	/// <summary>
	/// A pushed project change: the project, its participants (all, or those that changed), the
	/// entities it is filed under, and the server's error text when the change failed.
	/// </summary>
	public class SynchronizeProjectArgs : System.EventArgs
	{
		public ProjectMessageType ProjectMessageType { get; set; }

		public Project Project { get; set; }

		public IList<ProjectParticipant> AllProjectParticipants { get; set; } = new List<ProjectParticipant>();

		public IList<ProjectParticipant> ChangedProjectParticipants { get; set; } = new List<ProjectParticipant>();

		public IList<ServerCluster.Object.Entity> BusinessEntities { get; set; } = new List<ServerCluster.Object.Entity>();

		public string ExceptionMessage { get; set; }
	}
}
