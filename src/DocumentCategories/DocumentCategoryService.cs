/*
 * Turns the flat list of document categories read from the server into an item tree, and maps tree
 * edits back onto server calls. ReadTree finds the root (the category whose Id equals its
 * ParentId), gives it a localized caption and attaches every descendant depth-first. Delete calls
 * ReadTree first to find the descendants to remove. All four public operations log failures and
 * return false, Guid.Empty or null instead of throwing. One lazily created instance shares a
 * single server connection.
 */
using ItemTreeModel;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Language;
using PELDEBEX.ServerCluster.Document;
using PELDEBEX.Utils.Common;

namespace DocumentCategories
{
    class DocumentCategoryService : IDocumentCategoryDB
    {
        static readonly ILogger _logger = AppLogger.CreateLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Web service access
        /// </summary>
        private readonly IClientImpl _webService;

        private static DocumentCategoryService _instance;
        public static DocumentCategoryService GetInstance()
        {
            // The first call creates the instance and every later call reuses it.
            return _instance ?? (_instance = new DocumentCategoryService());
        }

        private DocumentCategoryService()
        {
            _webService = ServerProvider.Server;
        }


        /// <summary>
        /// Returns only the direct children of id. An item whose ParentId
        /// equals its own Id is the root and is skipped, so the root is never listed as its own
        /// child.
        /// </summary>
        private static IList<DocumentCategory> GetChildItems(Guid id, IList<DocumentCategory> listCategory)
        {
            var childItems = new List<DocumentCategory>();
            for (var index = 0; index < listCategory.Count; index++)
            {
                if (listCategory[index].ParentId == id && listCategory[index].Id != id)
                    childItems.Add(listCategory[index]);
            }
            return childItems;
        }

        /// <summary>
        /// Depth-first: each child is added under parentItem before its own children are attached.
        /// GetChildItems rescans the whole list for every node, so the cost grows with the square
        /// of the category count.
        /// </summary>
        private static void AddTreeViewItem(ItemTree itemTree, DocumentCategoryItem parentItem, IList<DocumentCategory> listCategory)
        {
            var childItems = GetChildItems(parentItem.CategoryId, listCategory);
            for (var index = 0; index < childItems.Count; index++)
            {
                var treeItem = new DocumentCategoryItem(childItems[index]);
                itemTree.AddItem(treeItem, parentItem);
                AddTreeViewItem(itemTree, treeItem, listCategory);
            }
        }

        private static DocumentCategory GetRootFromListCategory(IEnumerable<DocumentCategory> listCategory)
        {
            // Yields null when no category points at itself. If several do, the first one in list
            // order wins.
            return listCategory.FirstOrDefault(category => category.Id == category.ParentId);
        }


        public bool Delete(object sender, Guid documentCategoryId)
        {
            // ReadTree returns null on failure. The resulting NullReferenceException on the next
            // line is caught inside the try, so Delete then returns false.
            var tree = ReadTree();
            try
            {
                var items = (DocumentCategoryItem[])new ArrayList(tree.GetChildItemsRecursive(new DocumentCategoryItem(documentCategoryId))).ToArray(typeof(DocumentCategoryItem));
                // Descendants are deleted in reverse of the order GetChildItemsRecursive returns
                // them, and the category itself is deleted last. If one delete throws, the deletes
                // already made stay in place.
                for (var i = items.Length - 1; i >= 0; i--)
                {
                    _webService.DocumentCategoryDB.Delete(items[i].CategoryId);
                }

                _webService.DocumentCategoryDB.Delete(documentCategoryId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "DataBaseAccess.DocumentCategoryDB.Delete (id='{0}')", documentCategoryId);
                return false;
            }
            return true;
        }

        public Guid Insert(object sender, DocumentCategoryItem item)
        {
            var category = new DocumentCategory();
            try
            {
                // The server assigns the real Id and returns it. Guid.Empty therefore also serves
                // as the failure result below.
                category.Id = Guid.Empty;
                category.CategoryName = item.CategoryName;
                category.ParentId = item.ParentId;
                category.IconIndex = item.IconIndex;
                category.Id = _webService.DocumentCategoryDB.Insert(category);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "DataBaseAccess.DocumentCategoryDB.Insert (categoryName='{0}')", item.CategoryName);
                return Guid.Empty;
            }
            return category.Id;
        }

        public bool Update(object sender, DocumentCategoryItem item)
        {
            var categoryId = item.CategoryId;
            try
            {
                // The stored record is read first so only the name and icon change. ParentId and
                // any other fields keep their server values, so Update never moves a category.
                var category = _webService.DocumentCategoryDB.Read(categoryId);

                category.CategoryName = item.CategoryName;
                category.IconIndex = item.IconIndex;

                _webService.DocumentCategoryDB.Update(category);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "DataBaseAccess.DocumentCategoryDB.Update (categoryName='{0}')", item.CategoryName);
                return false;
            }
            return true;
        }

        public IItemTree ReadTree()
        {
            var tree = new ItemTree();
            try
            {
                var listCategory = _webService.DocumentCategoryDB.ReadAll();
                var root = GetRootFromListCategory(listCategory.ToArray());
                if (root == null)
                    throw new ApplicationException("DataBaseAccess.DocumentCategoryDB.GetRoot: The DocumentCategories are corrupted !!\r\n");
                // The localized caption replaces the root's name only in the returned tree. It is
                // not written back to the server.
                root.CategoryName = LanguageService.GetString("peldebex.document.treeviewItemCategory");
                tree.RootItem = new DocumentCategoryItem(root);
                AddTreeViewItem(tree, (DocumentCategoryItem)tree.RootItem, listCategory);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "DataBaseAccess.DocumentCategoryDB.GetTreeView");
                // Both a server failure and a list with no root end here, and the caller receives
                // null.
                tree = null;
            }
            return tree;
        }
    }
}
