// Part of the stand-in for the PELDEBEX server (see InMemoryServer.cs).
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Document;
using PELDEBEX.ServerCluster.Object;

namespace Stubs.Server
{
    internal class FolderServer : IFolderServer
    {
        private readonly InMemoryServer server;

        public FolderServer(InMemoryServer server)
        {
            this.server = server;
        }

        public IList<Folder> ReadAll(Entity owner)
        {
            return server.Folders.TryGetValue(owner, out var folders) ? folders.Select(InMemoryServer.Copy).ToList() : new List<Folder>();
        }

        public IList<DocumentMid> DocumentItemsFromEntity(Entity owner)
        {
            return server.Documents.TryGetValue(owner, out var documents) ? documents.Select(InMemoryServer.Copy).ToList() : new List<DocumentMid>();
        }
    }
}
