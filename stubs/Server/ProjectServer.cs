// Part of the stand-in for the PELDEBEX server (see InMemoryServer.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using PELDEBEX.Utils.Common;

namespace Stubs.Server
{
    internal class ProjectServer : IProjectServer
    {
        private readonly InMemoryServer server;

        public ProjectServer(InMemoryServer server)
        {
            this.server = server;
        }

        public ProjectLong Read(Guid projectId)
        {
            if (!server.Projects.TryGetValue(projectId, out var stored))
            {
                return null;
            }
            var project = InMemoryServer.Copy(stored.Data);
            project.BusinessEntities = server.EntityRelationDB.ListAllEntities(EntityType.Project, projectId, EntityRelationType.Default);
            project.MemberEntities = FindAllParticipantsFromProjectId(projectId).Select(p => p.ParticipantEntity).ToList();
            return project;
        }

        public Project ProjectFromProjectId(Guid projectId)
        {
            return Read(projectId)?.Project;
        }

        public IList<Project> LoadAllProjectsByUserId(Guid userId, bool sendNotify)
        {
            return server.Projects.Keys.Where(id => server.IsVisible(userId, new Entity(EntityType.Project, id)))
                .Select(ProjectFromProjectId).ToList();
        }

        public IList<ProjectParticipant> FindAllProjectParticipants(Guid userId)
        {
            return server.Participants.Where(p => server.IsVisible(userId, new Entity(EntityType.Project, p.ProjectId)))
                .Select(InMemoryServer.Copy).ToList();
        }

        public IList<ProjectParticipant> FindAllParticipantsFromProjectId(Guid projectId)
        {
            return server.Participants.Where(p => p.ProjectId == projectId).Select(InMemoryServer.Copy).ToList();
        }

        /// <summary>
        /// The users the project is shared to.
        /// </summary>
        public IList<Guid> FindAllUsersFromProjectId(Guid projectId)
        {
            return Find(projectId).Data.SharedToUsers.ToList();
        }

        /// <summary>
        /// The session user's notify setting, an XML boolean; true when there is none.
        /// </summary>
        public bool GetSendNotifyEmail()
        {
            var setting = server.ServerSettingDB.Get(PELDEBEXConstStrings._QUERY_MODE_IN_COMMON + "." + PELDEBEXConstStrings.USER_SEND_PROJECT_NOFITY);
            return setting == null || XmlDataClass.FromXml<bool>(setting.Value);
        }

        public ProjectLong Insert(ProjectLong project)
        {
            var stored = new Stored<ProjectLong>(InMemoryServer.Copy(project)) { Modified = server.NextStamp() };
            var id = stored.Data.Project.Id = Guid.NewGuid();
            if (stored.Data.Project.OwnerId == Guid.Empty)
            {
                stored.Data.Project.OwnerId = InMemoryServer.SessionUserId;
            }
            server.Projects.Add(id, stored);
            server.RelateAll(EntityType.Project, id, project.BusinessEntities, EntityRelationType.Default);
            foreach (var member in project.MemberEntities)
            {
                AddParticipant(new ProjectParticipant(id, member, Guid.Empty));
            }
            return Read(id);
        }

        public void Update(ProjectLong project)
        {
            var stored = Find(project.Project.Id);
            stored.Data.Project = InMemoryServer.Copy(project.Project);
            stored.Modified = server.NextStamp();
        }

        public void SetDisable(IList<Guid> projectIds, bool isDisable)
        {
            foreach (var id in projectIds)
            {
                Find(id).Disabled = isDisable;
            }
        }

        public void Delete(Guid projectId)
        {
            Find(projectId);
            server.Projects.Remove(projectId);
            server.Participants.RemoveAll(p => p.ProjectId == projectId);
            server.RemoveRelations(r => InMemoryServer.Touches(r, EntityType.Project, projectId));
        }

        public void InsertParticipants(Project project, IList<ProjectParticipant> participants)
        {
            Find(project.Id);
            foreach (var participant in participants)
            {
                AddParticipant(participant);
            }
        }

        public void RemoveParticipants(Project project, IList<ProjectParticipant> participants)
        {
            foreach (var participant in participants)
            {
                RemoveParticipant(project.Id, participant.ParticipantEntity);
            }
        }

        public void MoveParticipants(Project source, Project target, IList<ProjectParticipant> participants)
        {
            Find(target.Id);
            foreach (var participant in participants)
            {
                RemoveParticipant(source.Id, participant.ParticipantEntity);
                AddParticipant(new ProjectParticipant(target.Id, participant.ParticipantEntity, Guid.Empty) { SendNotification = participant.SendNotification });
            }
        }

        /// <summary>
        /// The target takes the source's place; the project's owner is the one the client sends.
        /// </summary>
        public void MoveProject(Project project, ProjectParticipant source, ProjectParticipant target)
        {
            Find(project.Id).Data.Project.OwnerId = project.OwnerId;
            RemoveParticipant(project.Id, source.ParticipantEntity);
            AddParticipant(target);
        }

        public void MoveParticipantFromEntity(Guid projectId, ProjectParticipant participant, EntityRelation relation)
        {
            Find(projectId);
            server.RemoveRelations(r => InMemoryServer.SameRelation(r, relation));
            AddParticipant(participant);
        }

        public void MoveProjectParticipantFromProject(Guid projectId, ProjectParticipant participant, EntityRelation relation)
        {
            RemoveParticipant(projectId, participant.ParticipantEntity);
            server.AddRelation(relation);
        }

        private void AddParticipant(ProjectParticipant participant)
        {
            if (!server.Participants.Any(p => p.ProjectId == participant.ProjectId && p.ParticipantEntity.Equals(participant.ParticipantEntity)))
            {
                server.Participants.Add(InMemoryServer.Copy(participant));
            }
            server.AddRelation(new EntityRelation(EntityType.Project, participant.ProjectId, participant.ParticipantEntity.EntityType,
                participant.ParticipantEntity.Id, EntityRelationType.RelateProject));
        }

        private void RemoveParticipant(Guid projectId, Entity entity)
        {
            server.Participants.RemoveAll(p => p.ProjectId == projectId && p.ParticipantEntity.Equals(entity));
            server.RemoveRelations(r => r.Type == EntityRelationType.RelateProject && r.LeftType == EntityType.Project && r.LeftId == projectId &&
                                        r.RightType == entity.EntityType && r.RightId == entity.Id);
        }

        private Stored<ProjectLong> Find(Guid projectId)
        {
            if (!server.Projects.TryGetValue(projectId, out var stored))
            {
                throw new ApplicationException("Project not found");
            }
            return stored;
        }
    }
}
