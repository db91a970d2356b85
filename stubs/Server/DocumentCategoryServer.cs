// Part of the stand-in for the PELDEBEX server (see InMemoryServer.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Document;

namespace Stubs.Server
{
    internal class DocumentCategoryServer : IDocumentCategoryServer
    {
        private readonly InMemoryServer server;

        public DocumentCategoryServer(InMemoryServer server)
        {
            this.server = server;
        }

        public IList<DocumentCategory> ReadAll() => server.DocumentCategories.Values.Select(InMemoryServer.Copy).ToList();

        public DocumentCategory Read(Guid id) => InMemoryServer.Copy(Find(id));

        /// <summary>
        /// Refuses a category whose parent does not exist.
        /// </summary>
        public Guid Insert(DocumentCategory category)
        {
            Find(category.ParentId);
            var stored = InMemoryServer.Copy(category);
            stored.Id = Guid.NewGuid();
            server.DocumentCategories.Add(stored.Id, stored);
            return stored.Id;
        }

        public void Update(DocumentCategory category)
        {
            Find(category.Id);
            server.DocumentCategories[category.Id] = InMemoryServer.Copy(category);
        }

        /// <summary>
        /// Refuses a category that still has subcategories.
        /// </summary>
        public void Delete(Guid id)
        {
            Find(id);
            if (server.DocumentCategories.Values.Any(c => c.ParentId == id && c.Id != id))
            {
                throw new ApplicationException("Document category has subcategories");
            }
            server.DocumentCategories.Remove(id);
        }

        private DocumentCategory Find(Guid id)
        {
            if (!server.DocumentCategories.TryGetValue(id, out var category))
            {
                throw new ApplicationException("Document category not found");
            }
            return category;
        }
    }
}
