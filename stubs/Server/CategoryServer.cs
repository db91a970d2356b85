// Part of the stand-in for the PELDEBEX server (see InMemoryServer.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using Resources;

namespace Stubs.Server
{
    internal class CategoryServer : ICategoryServer
    {
        private readonly InMemoryServer server;

        public CategoryServer(InMemoryServer server)
        {
            this.server = server;
        }

        public CategoryLong Read(Guid categoryId)
        {
            if (!server.Categories.TryGetValue(categoryId, out var stored))
            {
                return null;
            }
            var category = InMemoryServer.Copy(stored);
            category.Category.Path = PathOf(categoryId);
            category.BusinessEntities = server.EntityRelationDB.ListAllEntities(EntityType.Category, categoryId, EntityRelationType.Default);
            return category;
        }

        public Category CategoryFromCategoryId(Guid categoryId)
        {
            return Read(categoryId)?.Category;
        }

        public Category CategoryRoot()
        {
            var root = server.Categories.Values.FirstOrDefault(c => c.Category.ParentId == c.Category.Id);
            return root == null ? null : CategoryFromCategoryId(root.Category.Id);
        }

        public IList<Category> LoadAllCategoriesByUserId(Guid userId)
        {
            return server.Categories.Keys
                .Where(id => server.IsVisible(userId, new Entity(EntityType.Category, id)))
                .Select(CategoryFromCategoryId).ToList();
        }

        public Guid Insert(CategoryLong category)
        {
            if (!server.Categories.ContainsKey(category.Category.ParentId))
            {
                throw new ApplicationException("Parent category not found");
            }
            var stored = InMemoryServer.Copy(category);
            stored.Category.Id = Guid.NewGuid();
            if (stored.Category.OwnerId == Guid.Empty)
            {
                stored.Category.OwnerId = InMemoryServer.SessionUserId;
            }
            server.Categories.Add(stored.Category.Id, stored);
            server.RelateAll(EntityType.Category, stored.Category.Id, category.BusinessEntities, EntityRelationType.Default);
            return stored.Category.Id;
        }

        public void Update(CategoryLong category)
        {
            var stored = Find(category.Category.Id);
            stored.Category.Name = category.Category.Name;
            stored.SharedToUsers = category.SharedToUsers.ToList();
        }

        public void Move(Guid categoryId, Guid targetId)
        {
            Find(targetId);
            Find(categoryId).Category.ParentId = targetId;
        }

        /// <summary>
        /// Deletes the folder with its subfolders and their links; a folder already gone is left.
        /// </summary>
        public void Delete(Guid categoryId, Entity user)
        {
            if (!server.Categories.ContainsKey(categoryId))
            {
                return;
            }
            foreach (var child in server.Categories.Values.Where(c => c.Category.ParentId == categoryId && c.Category.Id != categoryId).ToList())
            {
                Delete(child.Category.Id, user);
            }
            server.Categories.Remove(categoryId);
            server.RemoveRelations(r => InMemoryServer.Touches(r, EntityType.Category, categoryId));
        }

        private CategoryLong Find(Guid categoryId)
        {
            if (!server.Categories.TryGetValue(categoryId, out var stored))
            {
                throw new ApplicationException("Category not found");
            }
            return stored;
        }

        /// <summary>
        /// The parent's path, the separator and the name; the root's path is its name.
        /// </summary>
        private string PathOf(Guid categoryId)
        {
            var category = server.Categories[categoryId].Category;
            return category.ParentId == category.Id || !server.Categories.ContainsKey(category.ParentId)
                ? category.Name
                : PathOf(category.ParentId) + StringTable.GetString(136) + category.Name;
        }
    }
}
