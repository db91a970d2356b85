using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Relation;

namespace PELDEBEX.Client.Access.Proxy
{
	/// <summary>
	/// The server's projects and their participants.
	/// </summary>
	public interface IProjectServer
	{
		ProjectLong Read(Guid projectId);

		Project ProjectFromProjectId(Guid projectId);

		/// <summary>
		/// The projects the user owns or that are shared to the user.
		/// </summary>
		IList<Project> LoadAllProjectsByUserId(Guid userId, bool sendNotify);

		IList<ProjectParticipant> FindAllProjectParticipants(Guid userId);

		IList<ProjectParticipant> FindAllParticipantsFromProjectId(Guid projectId);

		IList<Guid> FindAllUsersFromProjectId(Guid projectId);

		bool GetSendNotifyEmail();

		ProjectLong Insert(ProjectLong project);

		void Update(ProjectLong project);

		void SetDisable(IList<Guid> projectIds, bool isDisable);

		void Delete(Guid projectId);

		void InsertParticipants(Project project, IList<ProjectParticipant> participants);

		void RemoveParticipants(Project project, IList<ProjectParticipant> participants);

		void MoveParticipants(Project source, Project target, IList<ProjectParticipant> participants);

		/// <summary>
		/// Puts the target participant in the place of the source participant.
		/// </summary>
		void MoveProject(Project project, ProjectParticipant source, ProjectParticipant target);

		/// <summary>
		/// The participant leaves the project; the project is filed under the relation's entity instead.
		/// </summary>
		void MoveParticipantFromEntity(Guid projectId, ProjectParticipant participant, EntityRelation relation);

		/// <summary>
		/// The participant leaves the project and is linked by the relation instead.
		/// </summary>
		void MoveProjectParticipantFromProject(Guid projectId, ProjectParticipant participant, EntityRelation relation);
	}
}
