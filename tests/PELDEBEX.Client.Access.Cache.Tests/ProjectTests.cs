/*
 * Tests the cached project store, Shared.ProjectDB. It covers listing and lookups, the notify
 * setting, insert and update, enable and delete, and the permission rules for changing
 * participants. Participant changes made through the cache are checked on the server's participant
 * list. There, a system contact copy such as Alice's copy of Bob is expected to appear under the
 * id it stands for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Global;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using PELDEBEX.Utils.Common;
using Xunit;

namespace PELDEBEX.Client.Access.Cache.Tests
{
    public class ProjectTests : World
    {
        /// <summary>
        /// The static property reads Shared.ProjectDB on each use, so it reflects any reload.
        /// </summary>
        private static IProjectDB Projects => Shared.ProjectDB;

        /// <summary>
        /// Resolves items through the cache, so the id must already be known to it after login.
        /// </summary>
        private static IEntityItem Item(EntityType type, Guid id) => Shared.CommonDB.GetEntityItem(new Entity(type, id));
        /// <summary>
        /// Lists server participant ids in stored order, which the asserts compare exactly.
        /// </summary>
        private IEnumerable<Guid> ServerParticipants(Guid project) =>
            Server.Participants.Where(p => p.ProjectId == project).Select(p => p.ParticipantEntity.Id);

        /// <summary>Alice's address-book copy of Bob's own contact: a system contact standing for BobSelf.</summary>
        private Guid AddBobCopy()
        {
            var id = AddContact(Alice.Id, "Bob", "Copy", "bob@peldebex.test", new Entity[0]);
            Server.Contacts[id].UserEntityType = UserEntityType.System;
            Server.Contacts[id].SystemId = BobSelf;
            return id;
        }

        /// <summary>Puts the contact into the project on the stand-in, as if done before the test.</summary>
        internal static void Join(Guid project, Guid contact)
        {
            Server.ProjectDB.InsertParticipants(new Project { Id = project }, new[] { new ProjectParticipant(project, new Entity(EntityType.Contact, contact), Guid.Empty) });
        }

        private static void Refused(AccessCacheExceptionType type, Action action)
        {
            // Asserts both that the call throws AccessCacheException and that it carries the given
            // type.
            Assert.Equal(type, Assert.Throws<AccessCacheException>(action).ExceptionType);
        }

        [Fact]
        public void ListsAndLooksUpProjects()
        {
            var copy = AddBobCopy();
            Join(Launch, BobSelf);
            Login(Alice);

            Assert.Equal(new[] { "Launch", "Merger" }, Projects.LoadAllProjects().Select(p => p.Name).OrderBy(n => n));
            Assert.Equal(Launch, Projects.ProjectFromName("Launch"));
            // ProjectFromName is case-sensitive: "launch" gives Guid.Empty, while the insert
            // duplicate check further on ignores case.
            Assert.Equal(Guid.Empty, Projects.ProjectFromName("launch"));
            Assert.Equal("Launch", Projects.ProjectFromProjectId(Launch).Name);
            // The project record holds BobSelf, the server id, while the participant listing below
            // shows Alice's copy in its place.
            Assert.Equal(new[] { John, BobSelf }, Projects.Read(Launch).MemberEntities.Select(e => e.Id));
            Assert.Equal(new[] { Launch }, Projects.ProjectsFromEntity(Item(EntityType.Category, Customers), EntityRelationType.Default).Select(p => p.Id));
            Assert.Equal(new[] { Launch }, Projects.ProjectsFromEntity(Item(EntityType.Contact, John), EntityRelationType.RelateProject).Select(p => p.Id));
            // The copy also finds Launch, because it stands for BobSelf, who joined Launch above.
            Assert.Equal(new[] { Launch }, Projects.ProjectsFromEntity(Item(EntityType.Contact, copy), EntityRelationType.RelateProject).Select(p => p.Id));
            // The Member relation covers both projects John is in.
            Assert.Equal(2, Projects.ProjectsFromEntity(Item(EntityType.Contact, John), EntityRelationType.Member).Count);
            Assert.Equal(new[] { John, copy }, Projects.FindProjectParticipants(Launch, EntityType.Contact).Select(e => e.Id));
            Assert.Empty(Projects.FindProjectParticipants(Launch, EntityType.Company));
        }

        [Fact]
        public void NotifySettingIsReadFromTheUsersSettings()
        {
            Login(Alice);
            // Before any setting is stored, the notify flag is expected to be true.
            Assert.True(Projects.GetSendNotifyEmail());

            // The key joins the two constants with a dot, and the value is written in the
            // "<boolean>...</boolean>" form. Shared.Reload is needed so the cache reads the new
            // setting.
            Server.Settings[Alice.Id] = new Dictionary<string, string> { [PELDEBEXConstStrings._QUERY_MODE_IN_COMMON + "." + PELDEBEXConstStrings.USER_SEND_PROJECT_NOFITY] = "<boolean>false</boolean>" };
            Shared.Reload();

            Assert.False(Projects.GetSendNotifyEmail());
            Assert.Equal(2, Projects.LoadAllProjects().Count);
        }

        [Fact]
        public void InsertStoresTheProjectWithItsLinksAndAnnouncesThem()
        {
            var carol = Guid.NewGuid();
            // As with contacts, SharedToUsers is expected to collect the users of every category
            // the project is filed under: Bob and carol.
            Server.Categories[Suppliers].SharedToUsers.Add(carol);
            Login(Alice);
            var project = new ProjectLong
            {
                Project = new Project { Name = "Alpha" },
                BusinessEntities = { new Entity(EntityType.Category, BobShared), new Entity(EntityType.Category, Suppliers) },
                MemberEntities = { new Entity(EntityType.Contact, John) }
            };
            Guid id;
            using (var events = new EventLog())
            {
                // Expected order: "Add", then the category links with Default in the order given,
                // then the member link with RelateProject.
                id = Projects.Insert(this, project).Project.Id;
                Assert.Equal(new[] { "Add " + id, "NewLink " + ProjectSyncTests.Link(id, EntityType.Category, BobShared, EntityRelationType.Default),
                    "NewLink " + ProjectSyncTests.Link(id, EntityType.Category, Suppliers, EntityRelationType.Default), "NewLink " + ProjectSyncTests.Link(id, EntityType.Contact, John) }, events.Log);
            }

            Assert.Equal(new[] { Bob.Id, carol }, Server.Projects[id].Data.SharedToUsers);
            // The owner is set to the logged-in user even though the inserted project names none.
            Assert.Equal(Alice.Id, Projects.ProjectFromProjectId(id).OwnerId);
            Assert.Equal(new[] { id }, Projects.ProjectsFromEntity(Item(EntityType.Category, BobShared), EntityRelationType.Default).Select(p => p.Id));
            Assert.Equal(new[] { John }, Projects.FindProjectParticipants(id, EntityType.Contact).Select(e => e.Id));
        }

        [Fact]
        public void InsertRefusesTheNameOfAnOwnProjectOnly()
        {
            Login(Alice);

            // "LAUNCH" matches Alice's own "Launch" ignoring case, and the message carries the
            // stored name. Merger is not hers, so the same name is accepted below.
            var error = Assert.Throws<AccessCacheException>(() => Projects.Insert(this, new ProjectLong { Project = new Project { Name = "LAUNCH" } }));
            Assert.Equal(AccessCacheExceptionType.DuplicateName, error.ExceptionType);
            Assert.Equal("Launch", error.ExceptionMessage);
            Assert.Equal(2, Server.Projects.Count);

            Projects.Insert(this, new ProjectLong { Project = new Project { Name = "Merger" } });
            Assert.Equal(3, Server.Projects.Count);
        }

        [Fact]
        public void UpdateChangesServerAndCacheWithTheTypesIcon()
        {
            Login(Alice);
            var type = new ProjectType { Id = Guid.NewGuid(), Name = "Sales", IconIndex = 7 };
            // The icon comes from the project type the project points to: type icon 7 becomes the
            // cached project's IconIndex.
            ProjectGlobal.ProjectTypes = new List<ProjectType> { type };
            var project = Projects.Read(Launch);
            project.Project.Name = "Relaunch";
            project.Project.TypeId = type.Id;

            Projects.Update(this, project);

            Assert.Equal("Relaunch", Server.Projects[Launch].Data.Project.Name);
            Assert.Equal("Relaunch", Projects.ProjectFromProjectId(Launch).Name);
            Assert.Equal(7, Projects.ProjectFromProjectId(Launch).IconIndex);

            Server.Projects.Remove(Launch);
            project.Project.Name = "Gone";
            // With the server record gone the update throws, and the cache must keep the last good
            // name.
            Assert.ThrowsAny<Exception>(() => Projects.Update(this, project));
            Assert.Equal("Relaunch", Projects.ProjectFromProjectId(Launch).Name);
        }

        [Fact]
        public void EnableDisableAndDeleteChangeTheServerOnly()
        {
            Login(Alice);

            Projects.EnableDisable(this, new[] { Launch }, true);
            Assert.True(Server.Projects[Launch].Disabled);

            Projects.Delete(this, Launch);
            Assert.False(Server.Projects.ContainsKey(Launch));
            // Delete changes only the server, so the cached project is still found.
            Assert.NotNull(Projects.ProjectFromProjectId(Launch));
        }

        [Fact]
        public void ParticipantsReachTheServerBySystemId()
        {
            var copy = AddBobCopy();
            var other = AddProject(Alice.Id, "Other", new Entity[0], new Entity[0]);
            Login(Alice);
            var launch = Projects.ProjectFromProjectId(Launch);

            // Adding the copy puts BobSelf on the server, and new participants are appended in
            // order.
            Projects.InsertProjectParticipant(launch, Item(EntityType.Contact, copy), true);
            Projects.InsertProjectParticipants(launch, new[] { Item(EntityType.Contact, AliceSelf), Item(EntityType.Company, Acme) }, true);
            Assert.Equal(new[] { John, BobSelf, AliceSelf, Acme }, ServerParticipants(Launch));

            Projects.RemoveProjectParticipant(launch, Item(EntityType.Contact, copy));
            // Removing the copy removes BobSelf. Moving Acme takes it out of Launch and into
            // Other.
            Projects.MoveProjectParticipant(launch, Projects.ProjectFromProjectId(other), Item(EntityType.Company, Acme), false);
            Assert.Equal(new[] { John, AliceSelf }, ServerParticipants(Launch));
            Assert.Equal(new[] { Acme }, ServerParticipants(other));
        }

        [Fact]
        public void OnlyTheOwnerOrAnEditorChangesParticipants()
        {
            Login(Alice);
            var merger = Projects.ProjectFromProjectId(Merger);
            var launch = Projects.ProjectFromProjectId(Launch);
            var john = Item(EntityType.Contact, John);
            var peter = Item(EntityType.Contact, Peter);
            const AccessCacheExceptionType notAuthor = AccessCacheExceptionType.ProjectAuthorIsNotCurrentUser;

            // Merger is not Alice's and allows no editing, so each participant call is refused
            // with the same type.
            Refused(notAuthor, () => Projects.InsertProjectParticipant(merger, john, false));
            Refused(notAuthor, () => Projects.InsertProjectParticipants(merger, new[] { john }, false));
            Refused(notAuthor, () => Projects.RemoveProjectParticipant(merger, peter));
            Refused(notAuthor, () => Projects.MoveProject(merger, peter, john, false));
            Refused(notAuthor, () => Projects.MoveParticipantFromEntity(this, merger, john, merger, false));
            Refused(notAuthor, () => Projects.MoveParticipantFromProject(this, merger, peter, merger, false));
            Refused(notAuthor, () => Projects.MoveProjectParticipant(launch, merger, john, false));

            // The flags are set on the cached item that is passed in; with both set, the same
            // calls go through.
            merger.AllowEditAll = true;
            merger.ShareProjectParticipants = true;
            Projects.InsertProjectParticipant(merger, john, false);
            Projects.MoveProjectParticipant(launch, merger, john, false);
            Assert.Equal(new[] { Peter, John }, ServerParticipants(Merger));
        }

        [Fact]
        public void OwnAndOwnersContactsStayInTheProject()
        {
            Join(Launch, AliceSelf);
            Join(Merger, AliceSelf);
            Login(Alice);
            var launch = Projects.ProjectFromProjectId(Launch);
            var merger = Projects.ProjectFromProjectId(Merger);
            merger.AllowEditAll = true;
            var self = Item(EntityType.Contact, AliceSelf);
            var john = Item(EntityType.Contact, John);

            // Alice's own contact cannot be removed or moved out of her own project Launch
            // (MemberIsOwner). In Merger, which allows editing, the refusal is MemberIsCurrentUser
            // instead.
            Refused(AccessCacheExceptionType.MemberIsOwner, () => Projects.RemoveProjectParticipant(launch, self));
            Refused(AccessCacheExceptionType.MemberIsOwner, () => Projects.MoveProject(launch, self, john, false));
            Refused(AccessCacheExceptionType.MemberIsOwner, () => Projects.MoveParticipantFromProject(this, launch, self, launch, false));
            Refused(AccessCacheExceptionType.MemberIsCurrentUser, () => Projects.MoveParticipantFromProject(this, merger, self, merger, false));
            Assert.Contains(AliceSelf, ServerParticipants(Launch));
            Assert.Contains(AliceSelf, ServerParticipants(Merger));
        }

        [Fact]
        public void MovingTheOwnersContactToAnotherUserHandsTheProjectOver()
        {
            var copy = AddBobCopy();
            Join(Launch, AliceSelf);
            Login(Alice);

            // Replacing the owner's own contact with the copy of Bob's, with true as the last
            // argument, is expected to make Bob the owner. BobSelf takes AliceSelf's place in the
            // participants.
            Projects.MoveProject(Projects.ProjectFromProjectId(Launch), Item(EntityType.Contact, AliceSelf), Item(EntityType.Contact, copy), true);

            Assert.Equal(Bob.Id, Server.Projects[Launch].Data.Project.OwnerId);
            Assert.Equal(new[] { John, BobSelf }, ServerParticipants(Launch));
        }

        [Fact]
        public void ParticipantMovesBetweenProjectAndLink()
        {
            Login(Alice);
            var launch = Projects.ProjectFromProjectId(Launch);
            var john = Item(EntityType.Contact, John);
            var link = ProjectSyncTests.Link(Launch, EntityType.Contact, John, EntityRelationType.Default);
            using (var events = new EventLog())
            {
                // Moving within the same project turns the participant into a Default link. Moving
                // back from the entity makes John a participant again and removes that link, as
                // the two messages show.
                Projects.MoveParticipantFromProject(this, launch, john, launch, false);
                Assert.Empty(ServerParticipants(Launch));
                Assert.True(Shared.EntityRelationDB.Contains(link));

                Projects.MoveParticipantFromEntity(this, launch, john, launch, false);
                Assert.Equal(new[] { John }, ServerParticipants(Launch));
                Assert.False(Shared.EntityRelationDB.Contains(link));
                Assert.Equal(new[] { "NewLink " + link, "RemoveLink " + link }, events.Log);
            }
        }
    }
}
