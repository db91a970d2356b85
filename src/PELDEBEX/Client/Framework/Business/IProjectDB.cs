/*
 * Declares the client's access to the login user's projects. A project is read in full as
 * ProjectLong or briefly as ProjectItem, and projects can be listed all together or by their
 * relation to an entity. Projects can be inserted, updated, enabled or disabled in bulk and
 * deleted, and participants can be found, inserted, removed and moved. The participant inserts and
 * every move call take a sendNotifyEmail flag, and GetSendNotifyEmail returns a bool of the same
 * meaning.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// The login user's projects and their participants.
	/// </summary>
	public interface IProjectDB
	{
		ProjectLong Read(Guid projectId);

		ProjectItem ProjectFromProjectId(Guid projectId);

		IList<ProjectItem> LoadAllProjects();

		/// <summary>
		/// relationType narrows which kind of link between the project and the entity is looked at.
		/// </summary>
		IList<ProjectItem> ProjectsFromEntity(IEntityItem e, EntityRelationType relationType);

		ProjectLong Insert(object obj, ProjectLong project);

		void Update(object obj, ProjectLong project);

		void EnableDisable(object obj, IList<Guid> projectIdList, bool isDisable);

		void Delete(object obj, Guid projectId);

		IEntityItem[] FindProjectParticipants(Guid projectId, EntityType entityType);

		void MoveProjectParticipant(ProjectItem projectOption, ProjectItem toOption, IEntityItem eItem, bool sendNotifyEmail);

		void InsertProjectParticipants(ProjectItem projectItem, IList<IEntityItem> entityList, bool sendNotifyEmail);

		void InsertProjectParticipant(ProjectItem projectItem, IEntityItem entityItem, bool sendNotifyEmail);

		void RemoveProjectParticipant(ProjectItem projectItem, IEntityItem entityItem);

		bool GetSendNotifyEmail();

		void MoveProject(ProjectItem projectItem, IEntityItem fromOption, IEntityItem toOption, bool sendNotifyEmail);

		void MoveParticipantFromEntity(object obj, ProjectItem projectItem, IEntityItem entityItem, IEntityItem relateEntityItem, bool sendNotifyEmail);

		void MoveParticipantFromProject(object obj, ProjectItem projectItem, IEntityItem entityItem, IEntityItem relateEntityItem, bool sendNotifyEmail);

		Guid ProjectFromName(string oldName);

		void Load();
	}
}
