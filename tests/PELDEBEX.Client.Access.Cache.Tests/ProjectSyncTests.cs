/*
 * Tests how the cached project and link stores react to project sync messages. Each test changes
 * the server tables first, then raises the sync event with arguments read back from the server. It
 * checks the messages sent, the cached project and the cached participants. Message types Get,
 * Share, Subscribe, getall and RefreshProjectParticipants each have one test.
 */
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
        /// <summary>
        /// Builds the message from the server's current state. When the server has no such project,
        /// it sends a bare project carrying only the id, with empty lists, as a share removal
        /// needs.
        /// </summary>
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
            ModuleInfoCollection.DefaultModule.RaiseSupportedEvent(EventConstString.EVENT_SYNCHRONIZEPROJECT, this, args);
        }

        /// <summary>
        /// Participant links use RelateProject by default; category filings pass Default.
        /// ProjectTests also uses this helper.
        /// </summary>
        internal static EntityRelationItem Link(Guid project, EntityType type, Guid id, EntityRelationType relation = EntityRelationType.RelateProject) =>
            new EntityRelationItem(EntityType.Project, project, type, id, relation);

        /// <summary>
        /// Reads participants from the cache, not the server, so the result shows what the sync
        /// handler did.
        /// </summary>
        private static Guid[] Participants(Guid project) =>
            Shared.ProjectDB.FindProjectParticipants(project, EntityType.Contact).Select(c => c.Id).ToArray();

        private Guid AddBobsDeal()
        {
            // Bob owns the project, files it under BobShared and has BobSelf as a participant.
            // Alice is passed as the last argument, the user it is shared with here.
            return AddProject(Bob.Id, "Deal", new[] { new Entity(EntityType.Category, BobShared) }, new[] { new Entity(EntityType.Contact, BobSelf) }, Alice.Id);
        }

        [Fact]
        public void GetBringsInTheProjectWithParticipantsAndLinks()
        {
            Login(Alice);
            var deal = AddBobsDeal();

            using (var events = new EventLog())
            {
                Push(ProjectMessageType.Get, deal);
                // A second Get must add nothing: the log holds one "Add" and one pair of links.
                Push(ProjectMessageType.Get, deal);
                Assert.Equal(new[] { "Add " + deal, "NewLink " + Link(deal, EntityType.Contact, BobSelf), "NewLink " + Link(deal, EntityType.Category, BobShared, EntityRelationType.Default) }, events.Log);
                Assert.Equal("Deal", events.Items.Single().Name);
            }

            Assert.Equal("Deal", Shared.ProjectDB.ProjectFromProjectId(deal).Name);
            Assert.Equal(new[] { BobSelf }, Participants(deal));
            Assert.True(Shared.EntityRelationDB.Contains(Link(deal, EntityType.Category, BobShared, EntityRelationType.Default)));
        }

        [Fact]
        public void ShareRemovesTheProjectAndItsLinks()
        {
            Login(Alice);

            using (var events = new EventLog())
            {
                // Merger exists in the cache, so sharing it away removes its participant link
                // before the project itself.
                Push(ProjectMessageType.Share, Merger);
                Assert.Equal(new[] { "RemoveLink " + Link(Merger, EntityType.Contact, Peter), "Remove " + Merger }, events.Log);
                Assert.Equal("Merger", events.Items.Single().Name);
            }

            Assert.Null(Shared.ProjectDB.ProjectFromProjectId(Merger));
            Assert.Empty(Participants(Merger));
        }

        [Fact]
        public void SubscribeBringsInTheProjectAndItsParticipants()
        {
            Login(Alice);
            var deal = AddBobsDeal();

            using (var events = new EventLog())
            {
                Push(ProjectMessageType.Subscribe, deal);
                // Unlike Get, Subscribe sends only the participant link: no "Add" and no category
                // link. The project is still expected in the cache.
                Assert.Equal(new[] { "NewLink " + Link(deal, EntityType.Contact, BobSelf) }, events.Log);
            }

            Assert.Equal("Deal", Shared.ProjectDB.ProjectFromProjectId(deal).Name);
            Assert.Equal(new[] { BobSelf }, Participants(deal));
            // The participant's name becomes resolvable through the cache after the subscribe.
            Assert.Equal("Bob Self", Shared.GetEntityName(new Entity(EntityType.Contact, BobSelf)));
        }

        [Fact]
        public void GetAllDropsTheChangedParticipantsAndAllWhenTheUserLeft()
        {
            // The server gets AliceSelf in Merger before login, so the cache starts with her as a
            // participant.
            ProjectTests.Join(Merger, AliceSelf);
            Login(Alice);
            var johnLeft = new ProjectParticipant(Launch, new Entity(EntityType.Contact, John), Guid.Empty);
            var aliceLeft = new ProjectParticipant(Merger, new Entity(EntityType.Contact, AliceSelf), Guid.Empty);

            using (var events = new EventLog())
            {
                // For Launch only the changed participant, John, is dropped. For Merger the
                // changed one is Alice's own contact, so every participant goes, Peter included.
                Push(ProjectMessageType.getall, Launch, new[] { johnLeft });
                Push(ProjectMessageType.getall, Merger, new[] { aliceLeft });
                Assert.Equal(new[] { "RemoveLink " + Link(Launch, EntityType.Contact, John), "RemoveLink " + Link(Merger, EntityType.Contact, AliceSelf), "RemoveLink " + Link(Merger, EntityType.Contact, Peter) }, events.Log);
            }

            Assert.Empty(Participants(Launch));
            Assert.Empty(Participants(Merger));
        }

        [Fact]
        public void RefreshProjectParticipantsFollowsTheServer()
        {
            Login(Alice);
            // The rename and the membership change are made on the server only; the refresh
            // message must carry both into the cache.
            Server.Projects[Launch].Data.Project.Name = "Relaunch";
            Server.Participants.RemoveAll(p => p.ProjectId == Launch && p.ParticipantEntity.Id == John);
            ProjectTests.Join(Launch, AliceSelf);

            using (var events = new EventLog())
            {
                Push(ProjectMessageType.RefreshProjectParticipants, Launch);
                // Expected order: the project update first, then the dropped participant's link,
                // then the new one.
                Assert.Equal(new[] { "Update " + Launch, "RemoveLink " + Link(Launch, EntityType.Contact, John), "NewLink " + Link(Launch, EntityType.Contact, AliceSelf) }, events.Log);
                Assert.Equal("Relaunch", events.Items.Single().Name);
            }

            Assert.Equal("Relaunch", Shared.ProjectDB.ProjectFromProjectId(Launch).Name);
            Assert.Equal(new[] { AliceSelf }, Participants(Launch));
        }
    }
}
