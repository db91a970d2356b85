/*
 * Tests the cache's category store as Alice sees it, acting through Db and checking both the cache
 * and Server.Categories. The tests cover the full insert, rename, move and delete cycle, reads and
 * lookups, cloning into a display tree, and the refusals that raise AccessCacheException with a
 * type and a message. Changes must reach the server as well as the cache, and EventLog records
 * what the cache announced. Sep and Filed are internal so CategorySyncTests builds its expected
 * paths and links the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using Crownwood.DotNetMagic.Controls;
using Resources;
using Xunit;

namespace PELDEBEX.Client.Access.Cache.Tests
{
    public class CategoryTests : World
    {
        /// <summary>
        /// Separator from the string table that joins folder names in Path, giving "Root" + Sep +
        /// "Customers" + Sep + "VIP".
        /// </summary>
        internal static readonly string Sep = StringTable.GetString(136);

        private static ICategoryDB Db => Shared.CategoryDB;

        /// <summary>
        /// The Default relation from a folder to an entity, which is the form the cache keeps for
        /// an entity filed into a folder.
        /// </summary>
        internal static EntityRelationItem Filed(Guid category, EntityType type, Guid id) =>
            new EntityRelationItem(EntityType.Category, category, type, id, EntityRelationType.Default);

        /// <summary>
        /// Checks the exception type and its message; the message is the conflicting folder's name,
        /// or null when a move targets the folder itself or its subtree.
        /// </summary>
        private static void Throws(AccessCacheExceptionType type, string name, Action action)
        {
            var e = Assert.Throws<AccessCacheException>(action);
            Assert.Equal(type, e.ExceptionType);
            Assert.Equal(name, e.ExceptionMessage);
        }

        /// <summary>
        /// A bare CategoryLong with only id, parent and name; inserts pass Guid.Empty and take the
        /// id Insert returns.
        /// </summary>
        private static CategoryLong Named(Guid id, Guid parent, string name) =>
            new CategoryLong { Category = new Category { Id = id, ParentId = parent, Name = name } };

        [Fact]
        public void FolderIsInsertedRenamedMovedAndDeleted()
        {
            Login(Alice);

            var id = Db.Insert(this, Named(Guid.Empty, Customers, "Gold"));
            Db.Update(this, Named(id, Customers, "Platinum"));
            Db.Move(this, id, Suppliers);
            // The path shows both the rename and the move before the delete.
            Assert.Equal("Root" + Sep + "Suppliers" + Sep + "Platinum", Db.CategoryFromCategoryId(id).Path);
            Db.Delete(this, id);

            Assert.Null(Db.CategoryFromCategoryId(id));
            // The delete must also reach the server, not just the cache.
            Assert.False(Server.Categories.ContainsKey(id));
        }

        [Fact]
        public void ReadingGivesTheTreeAndLooksUpById()
        {
            Login(Alice);

            // Five folders are visible to Alice, with BobPrivate absent; both sides are sorted
            // because ReadAll's order is not fixed.
            Assert.Equal(new[] { Root, Customers, Vip, Suppliers, BobShared }.OrderBy(g => g), Db.ReadAll().Select(c => c.Id).OrderBy(g => g));
            Assert.Equal(Root, Db.GetCategoryRoot().Id);
            Assert.Equal(Root, Db.GetRootCategoryId());
            Assert.Equal("Root" + Sep + "Customers" + Sep + "VIP", Db.CategoryFromCategoryId(Vip).Path);
            Assert.Equal(Customers, Db.GetParentId(Vip));
            Assert.Equal("VIP", Db.GetCategoryName(Vip));
            // An unknown id yields Guid.Empty as parent and null as name instead of an exception.
            Assert.Equal(Guid.Empty, Db.GetParentId(Guid.NewGuid()));
            Assert.Null(Db.GetCategoryName(Guid.NewGuid()));
            // Name lookup ignores case but is scoped to one parent, so "VIP" under Root is not
            // found.
            Assert.Equal(Vip, Db.GetCategoryId("vip", Customers));
            Assert.Equal(Guid.Empty, Db.GetCategoryId("VIP", Root));
            Assert.Equal(new[] { Acme }, Db.Read(Customers).BusinessEntities.Where(e => e.EntityType == EntityType.Company).Select(e => e.Id));
        }

        [Fact]
        public void CloneIsSortedByTheComparerAndStandsApart()
        {
            Login(Alice);
            // Compares node texts ordinally with the arguments swapped, so children sort
            // descending: Suppliers, Partners, Customers.
            var descending = Comparer<object>.Create((a, b) => string.CompareOrdinal(((Node)b).Text, ((Node)a).Text));

            var clone = Db.Clone(descending);
            var root = clone.RootItem;
            Assert.Equal(new[] { "Suppliers", "Partners", "Customers" }, clone.GetChildItems(root).Select(n => n.Text));
            // Removing Customers from the clone must leave the cache untouched, as the next two
            // lines check.
            clone.RemoveItem(new CategoryItem(Customers));

            Assert.NotNull(Db.CategoryFromCategoryId(Customers));
            Assert.Equal(Customers, Db.GetCategoryId("Customers", Root));
        }

        [Fact]
        public void InsertStoresTheFolderUnderItsParentAndLinksItsEntities()
        {
            Login(Alice);
            var category = Named(Guid.Empty, Customers, "Gold");
            category.BusinessEntities.Add(new Entity(EntityType.Company, Acme));

            Guid id;
            using (var events = new EventLog())
            {
                id = Db.Insert(this, category);
                // The link to Acme is announced before the folder's Add.
                Assert.Equal(new[] { "NewLink " + Filed(id, EntityType.Company, Acme), "Add " + id }, events.Log);
            }

            Assert.Equal(Customers, Server.Categories[id].Category.ParentId);
            Assert.Equal("Root" + Sep + "Customers" + Sep + "Gold", Db.CategoryFromCategoryId(id).Path);
            Assert.True(Shared.EntityRelationDB.Contains(Filed(id, EntityType.Company, Acme)));
        }

        [Fact]
        public void InsertRefusesASiblingNameInAnyCase()
        {
            Login(Alice);
            var count = Server.Categories.Count;

            // "vip" clashes with the existing "VIP" under Customers; the message carries the
            // existing name, and the server count stays the same.
            Throws(AccessCacheExceptionType.DuplicateName, "VIP", () => Db.Insert(this, Named(Guid.Empty, Customers, "vip")));
            Assert.Equal(count, Server.Categories.Count);
        }

        [Fact]
        public void RenameTakesTheServerCopyAndRebuildsDescendantPaths()
        {
            var gold = AddCategory(Alice.Id, Vip, "Gold");
            Login(Alice);

            using (var events = new EventLog())
            {
                Db.Update(this, Named(Customers, Root, "Clients"));
                // The renamed folder and each descendant are updated in turn, parent first, since
                // every descendant path contains the name.
                Assert.Equal(new[] { "Update " + Customers, "Update " + Vip, "Update " + gold }, events.Log);
            }

            Assert.Equal("Clients", Server.Categories[Customers].Category.Name);
            Assert.Equal("Clients", Db.GetCategoryName(Customers));
            Assert.Equal("Root" + Sep + "Clients" + Sep + "VIP" + Sep + "Gold", Db.CategoryFromCategoryId(gold).Path);
            // "SUPPLIERS" clashes with the sibling Suppliers regardless of case.
            Throws(AccessCacheExceptionType.DuplicateName, "Suppliers", () => Db.Update(this, Named(Customers, Root, "SUPPLIERS")));
            // Renaming to its own name in another case is allowed, because the folder is not
            // compared with itself.
            Db.Update(this, Named(Customers, Root, "CLIENTS"));
            Assert.Equal("CLIENTS", Db.GetCategoryName(Customers));
        }

        [Fact]
        public void MoveRefusesItselfItsSubtreeAndATakenName()
        {
            // Suppliers gets a "vip" child so that moving VIP there must hit a name clash.
            AddCategory(Alice.Id, Suppliers, "vip");
            Login(Alice);

            Throws(AccessCacheExceptionType.TargetSameAsSource, null, () => Db.Move(this, Customers, Customers));
            Throws(AccessCacheExceptionType.TargetIsChildOfSource, null, () => Db.Move(this, Customers, Vip));
            Throws(AccessCacheExceptionType.DuplicateName, "vip", () => Db.Move(this, Vip, Suppliers));
            // None of the refused moves changed VIP's parent on the server.
            Assert.Equal(Customers, Server.Categories[Vip].Category.ParentId);
        }

        [Fact]
        public void MoveCarriesTheSubtreeOnServerAndInTree()
        {
            var gold = AddCategory(Alice.Id, Vip, "Gold");
            Login(Alice);

            using (var events = new EventLog())
            {
                Db.Move(this, Vip, Suppliers);
                Assert.Contains("Move " + Vip, events.Log);
            }

            Assert.Equal(Suppliers, Server.Categories[Vip].Category.ParentId);
            Assert.Equal(Suppliers, Db.GetParentId(Vip));
            Assert.Equal(Vip, Db.GetCategoryId("VIP", Suppliers));
            // Lookup under the old parent no longer finds VIP.
            Assert.Equal(Guid.Empty, Db.GetCategoryId("VIP", Customers));
            Assert.Equal("Root" + Sep + "Suppliers" + Sep + "VIP", Db.CategoryFromCategoryId(Vip).Path);
            Assert.Equal("Root" + Sep + "Suppliers" + Sep + "VIP" + Sep + "Gold", Db.CategoryFromCategoryId(gold).Path);
        }

        [Fact]
        public void DeleteRefusesAFolderTheUserDoesNotOwn()
        {
            Login(Alice);

            // Alice owns neither Root nor Partners, so both deletes are refused and each message
            // is the folder name.
            Throws(AccessCacheExceptionType.NotOwnEntity, "Root", () => Db.Delete(this, Root));
            Throws(AccessCacheExceptionType.NotOwnEntity, "Partners", () => Db.Delete(this, BobShared));
            Assert.True(Server.Categories.ContainsKey(BobShared));
            Assert.NotNull(Db.CategoryFromCategoryId(BobShared));
        }

        [Fact]
        public void DeleteDropsTheSubtreeItsLinksEverywhere()
        {
            // Hooli is filed under VIP, so deleting Customers must also drop a link held by a
            // subfolder.
            var hooli = AddCompany(Alice.Id, "Hooli", "info@hooli.com", new[] { Vip });
            Login(Alice);
            var link = new EntityRelationItem(EntityType.Company, Acme, EntityType.Category, Customers, EntityRelationType.Default);
            var vipLink = new EntityRelationItem(EntityType.Company, hooli, EntityType.Category, Vip, EntityRelationType.Default);

            using (var events = new EventLog())
            {
                Db.Delete(this, Customers);
                Assert.Contains("Remove " + Customers, events.Log);
                Assert.Contains("RemoveLink " + vipLink, events.Log);
            }

            Assert.False(Server.Categories.ContainsKey(Customers) || Server.Categories.ContainsKey(Vip));
            Assert.Null(Db.CategoryFromCategoryId(Customers));
            Assert.Null(Db.CategoryFromCategoryId(Vip));
            Assert.Null(Db.GetCategoryName(Vip));
            Assert.DoesNotContain(Db.ReadAll(), c => c.Id == Vip);
            // Links of the folder itself (Acme) and of its subfolder (Hooli) are both gone.
            Assert.False(Shared.EntityRelationDB.Contains(link) || Shared.EntityRelationDB.Contains(vipLink));
        }

        [Fact]
        public void ShareToAllUsersSendsOnlyWhenSomeoneIsMissing()
        {
            var carol = AddUser("Carol", Staff).Id;
            // VIP already lists every user, Alice included.
            Server.Categories[Vip].SharedToUsers = new List<Guid> { Bob.Id, carol, Alice.Id };
            Login(Alice);

            Db.ShareToAllUsers(Suppliers);
            Db.ShareToAllUsers(Vip);

            // Suppliers ends up shared with Bob and Carol but not with Alice, who is logged in.
            Assert.Equal(new[] { Bob.Id, carol }.OrderBy(g => g), Server.Categories[Suppliers].SharedToUsers.OrderBy(g => g));
            // VIP's list is unchanged, order included, because no user was missing from it.
            Assert.Equal(new[] { Bob.Id, carol, Alice.Id }, Server.Categories[Vip].SharedToUsers);
        }
    }
}
