using System;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.ServerCluster.Relation
{
	/// <summary>
	/// An entity taking part in a project. A user's participation is made through its
	/// ParticipantEntity; a contact's through LinkEntity.
	/// </summary>
	[Serializable]
	public class ProjectParticipant
	{
		public ProjectParticipant()
		{
		}

		public ProjectParticipant(Guid projectId, Object.Entity participantEntity, Guid ownerId)
		{
			ProjectId = projectId;
			ParticipantEntity = participantEntity;
			LinkEntity = participantEntity;
			OwnerId = ownerId;
		}

		public Guid ProjectId { get; set; }

		public Object.Entity ParticipantEntity { get; set; }

		public Object.Entity LinkEntity { get; set; }

		public UserEntityType ParticipantType { get; set; }

		public Guid OwnerId { get; set; }

		public bool SendNotification { get; set; }
	}
}
