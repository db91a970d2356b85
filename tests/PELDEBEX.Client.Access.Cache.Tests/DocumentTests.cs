/*
 * Tests the document category store, Shared.DocumentCategoryDB, and DepotLoader's folder and
 * document listing against the server tables. Category tests build a stored root, insert children
 * through the cache and read the tree back. They check that updates, deletes and invalid calls
 * report their result through return values. The depot test builds a folder tree for one company
 * and checks root discovery and parent-child listings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.ServerCluster.Document;
using PELDEBEX.ServerCluster.Object;
using Xunit;

namespace PELDEBEX.Client.Access.Cache.Tests
{
    public class DocumentTests : World
    {
        /// <summary>
        /// A category whose ParentId equals its own id counts as a root, so Guid.Empty here means
        /// "make a root".
        /// </summary>
        private static Guid AddDocumentCategory(Guid parent, string name)
        {
            var id = Guid.NewGuid();
            Server.DocumentCategories.Add(id, new DocumentCategory { Id = id, ParentId = parent == Guid.Empty ? id : parent, CategoryName = name });
            return id;
        }

        /// <summary>
        /// Inserts pass Guid.Empty as the id and get the new id back from Insert.
        /// </summary>
        private static DocumentCategoryItem Item(Guid id, Guid parent, string name, int icon = 0) =>
            new DocumentCategoryItem(new DocumentCategory { Id = id, ParentId = parent, CategoryName = name, IconIndex = icon });

        private static string[] Names(ItemTreeNode[] items) => items.Select(i => i.Text).ToArray();

        [Fact]
        public void DocumentCategoriesAreReadInsertedUpdatedAndDeleted()
        {
            var root = AddDocumentCategory(Guid.Empty, "Stored root");
            var db = Shared.DocumentCategoryDB;
            var contracts = db.Insert(this, Item(Guid.Empty, root, "Contracts"));
            var offers = db.Insert(this, Item(Guid.Empty, contracts, "Offers"));
            db.Insert(this, Item(Guid.Empty, offers, "Old offers"));
            var invoices = db.Insert(this, Item(Guid.Empty, root, "Invoices"));

            var tree = db.ReadTree();
            // The tree's top item is a fixed caption, and the stored root's children hang directly
            // under it.
            Assert.Equal("Document categories", tree.RootItem.Text);
            Assert.Equal(new[] { "Contracts", "Invoices" }, Names(tree.GetChildItems(tree.RootItem)));
            // Only direct children are listed: "Old offers" sits under Offers, not under
            // Contracts.
            Assert.Equal(new[] { "Offers" }, Names(tree.GetChildItems(new DocumentCategoryItem(contracts))));

            // The item asks for the parent contracts, yet the stored parent stays root. Update is
            // expected to change only the name and the icon.
            Assert.True(db.Update(this, Item(invoices, contracts, "Bills", 3)));
            var stored = Server.DocumentCategories[invoices];
            Assert.Equal(("Bills", 3, root), (stored.CategoryName, stored.IconIndex, stored.ParentId));

            // Deleting Contracts also removes Offers and Old offers, leaving just root and
            // Invoices on the server.
            Assert.True(db.Delete(this, contracts));
            Assert.Equal(new[] { root, invoices }.OrderBy(g => g), Server.DocumentCategories.Keys.OrderBy(g => g));
        }

        [Fact]
        public void DocumentCategoryFailuresAreReported()
        {
            var db = Shared.DocumentCategoryDB;
            // Failures are reported by values, not exceptions: Guid.Empty for an insert under an
            // unknown parent, and false for an unknown update or delete.
            Assert.Equal(Guid.Empty, db.Insert(this, Item(Guid.Empty, Guid.NewGuid(), "Orphan")));
            Assert.False(db.Update(this, Item(Guid.NewGuid(), Guid.Empty, "Unknown")));
            Assert.False(db.Delete(this, Guid.NewGuid()));
            // This category has an unknown parent and no category refers to itself, so there is no
            // root and ReadTree returns null.
            AddDocumentCategory(Guid.NewGuid(), "Not a root");
            Assert.Null(db.ReadTree());
        }

        [Fact]
        public void DepotListsFoldersAndDocumentsOfTheEntity()
        {
            var entity = new Entity(EntityType.Company, Acme);
            var root = new Folder { Id = Guid.NewGuid(), Name = "Depot" };
            // The root folder is marked by pointing ParentId at itself, the same rule the category
            // tree uses.
            root.ParentId = root.Id;
            var letters = new Folder { Id = Guid.NewGuid(), ParentId = root.Id, Name = "Letters" };
            var old = new Folder { Id = Guid.NewGuid(), ParentId = letters.Id, Name = "Old" };
            Server.Folders[entity] = new List<Folder> { root, letters, old };
            Server.Documents[entity] = new List<DocumentMid>
            {
                new DocumentMid { Id = Guid.NewGuid(), FolderId = root.Id, Name = "Offer.pdf" },
                new DocumentMid { Id = Guid.NewGuid(), FolderId = letters.Id, Name = "Letter.doc" }
            };
            // Globex gets only Letters, whose parent is not in its list, so it has no root and
            // FolderRoot throws below.
            Server.Folders[new Entity(EntityType.Company, Globex)] = new List<Folder> { letters };

            var depot = new DepotLoader(entity);

            Assert.Equal(root.Id, depot.FolderRoot.Id);
            Assert.Equal(new[] { "Letters" }, depot.FoldersFromParentId(root.Id).Select(f => f.Name));
            Assert.Equal(new[] { "Old" }, depot.FoldersFromParentId(letters.Id).Select(f => f.Name));
            // Documents are listed only for the folder given: Letter.doc belongs to Letters and
            // does not appear under root.
            Assert.Equal(new[] { "Offer.pdf" }, depot.DocumentItemsFromFolderId(root.Id).Select(d => d.Name));
            Assert.Empty(depot.DocumentItemsFromFolderId(old.Id));
            Assert.Throws<ApplicationException>(() => new DepotLoader(new Entity(EntityType.Company, Globex)).FolderRoot);
        }
    }
}
