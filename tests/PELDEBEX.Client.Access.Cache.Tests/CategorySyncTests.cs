/*
 * Tests that the client cache's category tree follows server changes delivered as category sync
 * messages. Each test prepares data on the server, logs in Alice and changes the server copy. It
 * then raises a SynchronizeCategoryArgs event through the default module and checks two things:
 * the events EventLog records, and what the Shared stores hold afterwards. The server is always
 * changed before Raise, so a message built with Copy carries the server's current state. Some
 * tests edit that copy to send a message that disagrees with the cache and check that the cache
 * refuses it or leaves things as they were.
 */
using System;
using System.Linq;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using Resources;
using Xunit;

namespace PELDEBEX.Client.Access.Cache.Tests
{
    public class CategorySyncTests : World
    {
        /// <summary>
        /// Taken from CategoryTests so expected paths here are joined exactly as in that class.
        /// </summary>
        private static readonly string Sep = CategoryTests.Sep;

        /// <summary>
        /// The client-side cache store under test, as opposed to Server.CategoryDB, which holds the
        /// server's state.
        /// </summary>
        private static ICategoryDB Db => Shared.CategoryDB;

        /// <summary>
        /// Reads the server's category, so a message carries what the server holds at the moment of
        /// the call; tests may edit the result, for example its ParentId.
        /// </summary>
        private static Category Copy(Guid id) => Server.CategoryDB.CategoryFromCategoryId(id);

        /// <summary>
        /// Packs the message type, category and relations into SynchronizeCategoryArgs and raises
        /// the event named by the string-table key with a null sender. Only
        /// UpdateRelation_Folder_Entity passes both relation and old, so both default to null.
        /// </summary>
        private static void Raise(CategoryMessageType type, Category category, EntityRelation relation = null, EntityRelation old = null)
        {
            ModuleInfoCollection.DefaultModule.RaiseSupportedEvent(StringTable.GetString(58), null,
                new SynchronizeCategoryArgs { MessageType = type, Category = category, Relation = relation, OldRelation = old });
        }

        /// <summary>
        /// An entity counts as cached when the shared store can name it; a null name means it is
        /// absent.
        /// </summary>
        private static bool Cached(EntityType type, Guid id) => Shared.GetEntityName(new Entity(type, id)) != null;

        private Guid AddContact(Guid owner, string first, Guid category, params Guid[] sharedTo) =>
            AddContact(owner, first, "Kaneda", first.ToLowerInvariant() + "@x.test", new[] { new Entity(EntityType.Category, category) }, sharedTo);

        [Fact]
        public void NewFolderComesWithItsSubtreeAndWhatItHolds()
        {
            // Login comes before the data is added, so Alliances, Asia, Umbrella, Ken and Common
            // reach the cache only through the messages; hence an Add event is expected for each.
            Login(Alice);
            var alliances = AddCategory(Bob.Id, Root, "Alliances", Alice.Id);
            var asia = AddCategory(Bob.Id, alliances, "Asia", Alice.Id);
            var umbrella = AddCompany(Bob.Id, "Umbrella", "info@umbrella.com", new[] { alliances }, Alice.Id);
            var ken = AddContact(Bob.Id, "Ken", asia, Alice.Id);
            var shared = AddCategory(Bob.Id, Root, "Common", Alice.Id);
            Global.Global.LoginUserId = Alice.Id;

            using (var events = new EventLog())
            {
                // Only Alliances is announced, yet Asia, Umbrella and Ken are expected too: a new
                // folder brings its subfolders and the entities filed in them.
                Raise(CategoryMessageType.New, Copy(alliances));
                Raise(CategoryMessageType.ShareWithAll, Copy(shared));
                // Both sides are sorted because the order of Add events is not fixed; non-Add
                // lines such as NewLink are filtered out.
                Assert.Equal(new[] { "Add " + alliances, "Add " + umbrella, "Add " + asia, "Add " + ken, "Add " + shared }.OrderBy(l => l),
                    events.Log.Where(l => l.StartsWith("Add")).OrderBy(l => l));
                // Ken's filing in Asia arrives as a link of its own, in the form built by
                // CategoryTests.Filed.
                Assert.Contains("NewLink " + CategoryTests.Filed(asia, EntityType.Contact, ken), events.Log);
            }

            Assert.Equal("Root" + Sep + "Alliances" + Sep + "Asia", Db.CategoryFromCategoryId(asia).Path);
            Assert.Equal(alliances, Db.GetParentId(asia));
            // The lowercase "common" finds "Common", so name lookup ignores case.
            Assert.Equal(shared, Db.GetCategoryId("common", Root));
            Assert.Equal(new[] { umbrella }, Shared.EntityRelationDB.ListAllIds(EntityType.Category, alliances, EntityType.Company, EntityRelationType.Default));
            Assert.Equal(new[] { ken }, Shared.EntityRelationDB.ListAllIds(EntityType.Category, asia, EntityType.Contact, EntityRelationType.Default));
        }

        /// <summary>
        /// Moves VIP (with its child Gold) under Suppliers on the server, raises the message and
        /// checks the move event and the tree.
        /// </summary>
        private void AssertVipMovedBy(CategoryMessageType type, Guid gold, string name)
        {
            // The move happens on the server first, so Copy(Vip) below already carries Suppliers
            // as its parent.
            Server.CategoryDB.Move(Vip, Suppliers);
            using (var events = new EventLog())
            {
                Raise(type, Copy(Vip));
                Assert.Contains("Move " + Vip, events.Log);
            }
            Assert.Equal(Suppliers, Db.GetParentId(Vip));
            // The name is lowercased to show that case is ignored; it is a parameter because the
            // update test renames VIP to Premium before moving it.
            Assert.Equal(Vip, Db.GetCategoryId(name.ToLowerInvariant(), Suppliers));
            Assert.Equal("Root" + Sep + "Suppliers" + Sep + name + Sep + "Gold", Db.CategoryFromCategoryId(gold).Path);
        }

        [Fact]
        public void ReceivedFolderIsMovedWithItsSubtree()
        {
            // Gold is added before login, so it is cached under VIP and must travel with it.
            var gold = AddCategory(Alice.Id, Vip, "Gold");
            Login(Alice);
            // Neither under its own child nor under a folder that is not cached.
            var customers = Copy(Customers);
            // Customers is given its own child VIP as parent, which must be refused with
            // TargetIsChildOfSource.
            customers.ParentId = Vip;
            Assert.Equal(AccessCacheExceptionType.TargetIsChildOfSource,
                Assert.Throws<AccessCacheException>(() => Raise(CategoryMessageType.NewRelation_Entity_Folder_Receive, customers)).ExceptionType);
            var lost = Copy(gold);
            lost.ParentId = BobPrivate;
            // BobPrivate is not cached for Alice, so this message raises nothing and changes
            // nothing, as the next assertion shows.
            Raise(CategoryMessageType.NewRelation_Entity_Folder_Receive, lost);
            Assert.Equal((Root, Customers, Vip), (Db.GetParentId(Customers), Db.GetParentId(Vip), Db.GetParentId(gold)));

            // Only now does a valid move come through the same message type.
            AssertVipMovedBy(CategoryMessageType.NewRelation_Entity_Folder_Receive, gold, "VIP");
        }

        [Fact]
        public void DeletedFolderTakesItsSubtreeAndWhatOnlyItHeld()
        {
            // Sub lies under Partners and holds Ken, so the delete must reach a second level.
            var sub = AddCategory(Bob.Id, BobShared, "Sub", Alice.Id);
            var ken = AddContact(Bob.Id, "Ken", sub, Alice.Id);
            // Jane also gets a link to Customers, which stays cached, so she must survive the
            // delete.
            Server.Relations.Add(new EntityRelation(EntityType.Contact, Jane, EntityType.Category, Customers, EntityRelationType.Default));
            Login(Alice);
            // The copy is taken while the folder still exists on the server, before it is deleted
            // there.
            var partners = Copy(BobShared);
            Server.CategoryDB.Delete(BobShared, new Entity(EntityType.User, Bob.Id));

            using (var events = new EventLog())
            {
                Raise(CategoryMessageType.Delete, partners);
                // The folder, Globex and Ken must each be removed; their order is not fixed.
                events.Unordered("Remove " + BobShared, "Remove " + Globex, "Remove " + ken);
            }
            // A Moved_Old_Parent message for Suppliers also takes Suppliers out of the cache, as
            // checked below.
            Raise(CategoryMessageType.Moved_Old_Parent, Copy(Suppliers));

            Assert.Null(Db.CategoryFromCategoryId(BobShared));
            Assert.Null(Db.CategoryFromCategoryId(sub));
            Assert.Null(Db.CategoryFromCategoryId(Suppliers));
            // Globex and Ken were held only by the deleted subtree, whereas Jane is still held
            // through Customers.
            Assert.False(Cached(EntityType.Company, Globex) || Cached(EntityType.Contact, ken));
            Assert.True(Cached(EntityType.Contact, Jane));
        }

        [Fact]
        public void UpdateRenamesAndMovesWhenTheParentChanged()
        {
            var gold = AddCategory(Alice.Id, Vip, "Gold");
            Login(Alice);
            // The rename is made straight on the server's record, so only the message can bring it
            // to the cache.
            Server.Categories[Customers].Category.Name = "Clients";

            using (var events = new EventLog())
            {
                Raise(CategoryMessageType.Update, Copy(Customers));
                // The renamed folder is updated first, then each descendant in turn, because every
                // descendant path contains the changed name.
                Assert.Equal(new[] { "Update " + Customers, "Update " + Vip, "Update " + gold }, events.Log);
            }
            Assert.Equal("Clients", Db.GetCategoryName(Customers));
            Assert.Equal("Root" + Sep + "Clients" + Sep + "VIP" + Sep + "Gold", Db.CategoryFromCategoryId(gold).Path);

            Server.Categories[Vip].Category.Name = "Premium";
            // One Update message both renames VIP to Premium and moves it, because its parent
            // changed too.
            AssertVipMovedBy(CategoryMessageType.Update, gold, "Premium");

            // A new parent that is not cached leaves the folder where it is.
            var lost = Copy(gold);
            lost.ParentId = BobPrivate;
            Raise(CategoryMessageType.Update, lost);
            Assert.Equal(Vip, Db.GetParentId(gold));
        }

        [Fact]
        public void EntityFiledIntoAFolderIsBroughtInWithItsParticipants()
        {
            // Ken is filed in BobPrivate and shared with no one, so Alice can reach him only as a
            // project participant.
            var ken = AddContact(Bob.Id, "Ken", BobPrivate);
            var venture = AddProject(Bob.Id, "Venture", new Entity[0], new[] { new Entity(EntityType.Contact, ken), new Entity(EntityType.Company, Initech) }, Alice.Id);
            Server.Projects[venture].Data.Project.AllowEditAll = true;
            Login(Alice);
            var link = new EntityRelation(EntityType.Project, venture, EntityType.Category, BobShared, EntityRelationType.Default);
            // The link is stored on the server before the message, which carries only the relation
            // and no category.
            Server.EntityRelationDB.Insert(link);

            using (var events = new EventLog())
            {
                Raise(CategoryMessageType.NewRelation_Entity_Folder_Notify, null, link);
                Assert.Contains("Add " + venture, events.Log);
                Assert.Contains("NewLink " + new EntityRelationItem(link), events.Log);
            }

            // The project's participants Ken and Initech come into the cache along with the
            // project.
            Assert.True(Cached(EntityType.Project, venture) && Cached(EntityType.Contact, ken) && Cached(EntityType.Company, Initech));
            Assert.True(Shared.EntityRelationDB.Contains(new EntityRelationItem(link)));
            // The participant link is stored from the project to the company with type
            // RelateProject.
            Assert.True(Shared.EntityRelationDB.Contains(new EntityRelationItem(EntityType.Project, venture, EntityType.Company, Initech, EntityRelationType.RelateProject)));

            // A company that is already cached keeps one entry under its name.
            var acme = new EntityRelation(EntityType.Company, Acme, EntityType.Category, Suppliers, EntityRelationType.Default);
            Server.EntityRelationDB.Insert(acme);
            Raise(CategoryMessageType.NewRelation_Entity_Folder_Notify, null, acme);
            // Acme was already cached, so the name lookup must return its id once rather than
            // twice.
            Assert.Equal(new[] { Acme }, Shared.CompanyDB.GetCompaniesFromName("acme"));
        }

        [Fact]
        public void EntityIsDroppedWhenTheUserLostAccess()
        {
            // Merger is linked to Partners before login, so it starts out cached through that
            // folder.
            Server.Relations.Add(new EntityRelation(EntityType.Category, BobShared, EntityType.Project, Merger, EntityRelationType.Default));
            Login(Alice);
            // Sharing is cleared after login, so the cache still holds Jane and Merger until the
            // messages arrive.
            Server.Contacts[Jane].Data.SharedToUsers.Clear();
            Server.Projects[Merger].Data.SharedToUsers.Clear();
            var mergerLink = new EntityRelation(EntityType.Category, BobShared, EntityType.Project, Merger, EntityRelationType.Default);

            using (var events = new EventLog())
            {
                // Jane is no longer shared with Alice, so this notification removes her instead of
                // adding her.
                Raise(CategoryMessageType.NewRelation_Folder_Entity_Notify, null,
                    new EntityRelation(EntityType.Category, BobPrivate, EntityType.Contact, Jane, EntityRelationType.Default));
                // Globex is still shared, so the same kind of notification keeps it cached.
                Raise(CategoryMessageType.NewRelation_Folder_Entity_Notify, null,
                    new EntityRelation(EntityType.Category, BobPrivate, EntityType.Company, Globex, EntityRelationType.Default));
                // This message drops Merger and its link to Partners, expected as Remove and
                // RemoveLink lines.
                Raise(CategoryMessageType.RemoveFor_NewRelation_Folder_Entity_Notify, null, mergerLink);
                Assert.Contains("Remove " + Jane, events.Log);
                Assert.Contains("Remove " + Merger, events.Log);
                Assert.Contains("RemoveLink " + new EntityRelationItem(mergerLink), events.Log);
            }

            Assert.False(Cached(EntityType.Contact, Jane) || Cached(EntityType.Project, Merger));
            Assert.True(Cached(EntityType.Company, Globex));
            Assert.False(Shared.EntityRelationDB.Contains(new EntityRelationItem(mergerLink)));

            // Globex leaves too once it is no longer shared, and Partners, still linked to it, lists nothing.
            Server.Companies[Globex].Data.SharedToUsers.Clear();
            Raise(CategoryMessageType.NewRelation_Folder_Entity_Notify, null,
                new EntityRelation(EntityType.Category, BobPrivate, EntityType.Company, Globex, EntityRelationType.Default));
            Assert.False(Cached(EntityType.Company, Globex));
            // Partners' bulk item list comes out empty once Globex has left the cache.
            Assert.Empty(Shared.CommonDB.GetBulkEntityItems(new CategoryItem(BobShared)));
        }

        [Fact]
        public void UpdatedLinkReplacesTheOldOne()
        {
            Login(Alice);
            var old = new EntityRelation(EntityType.Company, Acme, EntityType.Category, Customers, EntityRelationType.Default);
            var moved = new EntityRelation(EntityType.Company, Acme, EntityType.Category, Suppliers, EntityRelationType.Default);
            // The link is moved on the server first; the message then passes the new link as
            // relation and the old one as old relation.
            Server.EntityRelationDB.MoveLink(old, moved);

            using (var events = new EventLog())
            {
                Raise(CategoryMessageType.UpdateRelation_Folder_Entity, null, moved, old);
                // The exact order is checked: the old link is removed before the new one is added.
                Assert.Equal(new[] { "RemoveLink " + new EntityRelationItem(old), "NewLink " + new EntityRelationItem(moved) }, events.Log);
            }

            Assert.False(Shared.EntityRelationDB.Contains(new EntityRelationItem(old)));
            Assert.True(Shared.EntityRelationDB.Contains(new EntityRelationItem(moved)));
        }
    }
}
