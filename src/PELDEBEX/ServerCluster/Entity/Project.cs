/*
 * Serializable project record; ProjectItem copies every field of it except TypeName and keeps the
 * type only by TypeId. Status, PercentComplete and Priority are plain ints with no range enforced
 * here.
 */
using System;

namespace PELDEBEX.ServerCluster.Entity
{
	[Serializable]
	public class Project
	{
		public Guid Id { get; set; }

		public Guid OwnerId { get; set; }

		public string Name { get; set; }

		public Guid TypeId { get; set; }

		public string TypeName { get; set; }

		public int IconIndex { get; set; }

		public bool AllowEditStatus { get; set; }

		public bool AllowEditPercentComplete { get; set; }

		public bool AllowEditAll { get; set; }

		public bool AllowItemPanels { get; set; }

		public bool ShareProjectParticipants { get; set; }

		public DateTime StartDate { get; set; }

		public DateTime DueDate { get; set; }

		public int Status { get; set; }

		public int PercentComplete { get; set; }

		public int Priority { get; set; }
	}
}
