using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using Xunit;

namespace PELDEBEX.Client.Access.Cache.Tests
{
    /// <summary>
    /// Project sync messages, raised the way the push channel raises them, after the stand-in's
    /// tables were changed the way the server would have changed them.
    /// </summary>
    public class ProjectSyncTests : World
    {
        private readonly List<string> events = new List<string>();

        private void Push(ProjectMessageType type, Guid project, IList<ProjectParticipant> changed = null)
        {
            var args = new SynchronizeProjectArgs
            {
                ProjectMessageType = type,
                Project = Server.ProjectDB.ProjectFromProjectId(project) ?? new ServerCluster.Entity.Project { Id = project },
                AllProjectParticipants = Server.ProjectDB.FindAllParticipantsFromProjectId(project),
                ChangedProjectParticipants = changed ?? new List<ProjectParticipant>(),
                BusinessEntities = Server.ProjectDB.Read(project)?.BusinessEntities ?? new List<Entity>()
            };
            AddEntityItemEventHandler onAdd = (s, item, parent) => events.Add("add " + item.Name);
            UpdateEntityItemEventHandler onUpdate = (s, item) => events.Add("update " + item.Name);
            RemoveEntityItemEventHandler onRemove = (s, item, parent) => events.Add("remove " + item.Name);
            LinkEventHandler onNewLink = (s, e) => events.Add("new " + e.EntityRelation);
            LinkEventHandler onRemoveLink = (s, e) => events.Add("drop " + e.EntityRelation);
            EntityItemEvents.AddEntityItem += onAdd;
            EntityItemEvents.UpdateEntityItem += onUpdate;
            EntityItemEvents.RemoveEntityItem += onRemove;
            EntityRelationEvents.NewLink += onNewLink;
            EntityRelationEvents.RemoveLink += onRemoveLink;
            try
            {
                ModuleInfoCollection.DefaultModule.RaiseSupportedEvent(EventConstString.EVENT_SYNCHRONIZEPROJECT, this, args);
            }
            finally
            {
                EntityItemEvents.AddEntityItem -= onAdd;
                EntityItemEvents.UpdateEntityItem -= onUpdate;
                EntityItemEvents.RemoveEntityItem -= onRemove;
                EntityRelationEvents.NewLink -= onNewLink;
                EntityRelationEvents.RemoveLink -= onRemoveLink;
            }
        }

        private static EntityRelationItem Link(Guid project, EntityType type, Guid id, EntityRelationType relation = EntityRelationType.RelateProject) =>
            new EntityRelationItem(EntityType.Project, project, type, id, relation);

        private static Guid[] Participants(Guid project) =>
            Shared.ProjectDB.FindProjectParticipants(project, EntityType.Contact).Select(c => c.Id).ToArray();

        private Guid AddBobsDeal()
        {
            return AddProject(Bob.Id, "Deal", new[] { new Entity(EntityType.Category, BobShared) }, new[] { new Entity(EntityType.Contact, BobSelf) }, Alice.Id);
        }

        [Fact]
        public void GetBringsInTheProjectWithParticipantsAndLinks()
        {
            Login(Alice);
            var deal = AddBobsDeal();

            Push(ProjectMessageType.Get, deal);
            Push(ProjectMessageType.Get, deal);

            Assert.Equal("Deal", Shared.ProjectDB.ProjectFromProjectId(deal).Name);
            Assert.Equal(new[] { BobSelf }, Participants(deal));
            Assert.True(Shared.EntityRelationDB.Contains(Link(deal, EntityType.Category, BobShared, EntityRelationType.Default)));
            Assert.Equal(new[] { "add Deal", "new " + Link(deal, EntityType.Contact, BobSelf), "new " + Link(deal, EntityType.Category, BobShared, EntityRelationType.Default) }, events);
        }

        [Fact]
        public void ShareRemovesTheProjectAndItsLinks()
        {
            Login(Alice);

            Push(ProjectMessageType.Share, Merger);

            Assert.Null(Shared.ProjectDB.ProjectFromProjectId(Merger));
            Assert.Empty(Participants(Merger));
            Assert.Equal(new[] { "drop " + Link(Merger, EntityType.Contact, Peter), "remove Merger" }, events);
        }

        [Fact]
        public void SubscribeBringsInTheProjectAndItsParticipants()
        {
            Login(Alice);
            var deal = AddBobsDeal();

            Push(ProjectMessageType.Subscribe, deal);

            Assert.Equal("Deal", Shared.ProjectDB.ProjectFromProjectId(deal).Name);
            Assert.Equal(new[] { BobSelf }, Participants(deal));
            Assert.Equal("Bob Self", Shared.GetEntityName(new Entity(EntityType.Contact, BobSelf)));
            Assert.Equal(new[] { "new " + Link(deal, EntityType.Contact, BobSelf) }, events);
        }

        [Fact]
        public void GetAllDropsTheChangedParticipantsAndAllWhenTheUserLeft()
        {
            ProjectTests.Join(Merger, AliceSelf);
            Login(Alice);
            var johnLeft = new ProjectParticipant(Launch, new Entity(EntityType.Contact, John), Guid.Empty);
            var aliceLeft = new ProjectParticipant(Merger, new Entity(EntityType.Contact, AliceSelf), Guid.Empty);

            Push(ProjectMessageType.getall, Launch, new[] { johnLeft });
            Push(ProjectMessageType.getall, Merger, new[] { aliceLeft });

            Assert.Empty(Participants(Launch));
            Assert.Empty(Participants(Merger));
            Assert.Equal(new[] { "drop " + Link(Launch, EntityType.Contact, John), "drop " + Link(Merger, EntityType.Contact, AliceSelf), "drop " + Link(Merger, EntityType.Contact, Peter) }, events);
        }

        [Fact]
        public void RefreshProjectParticipantsFollowsTheServer()
        {
            Login(Alice);
            Server.Projects[Launch].Data.Project.Name = "Relaunch";
            Server.Participants.RemoveAll(p => p.ProjectId == Launch && p.ParticipantEntity.Id == John);
            ProjectTests.Join(Launch, AliceSelf);

            Push(ProjectMessageType.RefreshProjectParticipants, Launch);

            Assert.Equal("Relaunch", Shared.ProjectDB.ProjectFromProjectId(Launch).Name);
            Assert.Equal(new[] { AliceSelf }, Participants(Launch));
            Assert.Equal(new[] { "update Relaunch", "drop " + Link(Launch, EntityType.Contact, John), "new " + Link(Launch, EntityType.Contact, AliceSelf) }, events);
        }
    }
}
