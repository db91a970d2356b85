using System;
using System.Collections.Generic;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Document;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Access.Cache
{
    /// <summary>
    /// Class DepotLoader.
    /// </summary>
    public class DepotLoader
    {
        private readonly IClientImpl server;

        private IList<DocumentMid> documents;

        private IList<Folder> folders;

        /// <summary>
        /// Initializes a new instance of the <see cref="DepotLoader"/> class.
        /// </summary>
        /// <param name="entity">The entity.</param>
        public DepotLoader(Entity entity) 
        {
            // All folders and documents for the entity are read once, in the constructor. Later
            // queries filter these in-memory lists and do not see changes made on the server
            // afterward.
            this.server = ServerProvider.Server;
            this.folders = this.server.FolderDB.ReadAll(entity);
            this.documents = this.server.FolderDB.DocumentItemsFromEntity(entity);
        }

        /// <summary>
        /// Gets the folder root.
        /// </summary>
        /// <value>The folder root.</value>
        public FolderShort FolderRoot
        {
            get
            {
                foreach (Folder folder in this.folders)
                {
                    // A folder whose ParentId equals its own Id is the root. The first such folder
                    // found is used.
                    if (folder.ParentId.Equals(folder.Id))
                    {
                        return new FolderShort(folder);
                    }
                }

                // Raised each time the property is read if no folder refers to itself.
                throw new ApplicationException("Depot has no root folder");
            }
        }

        /// <summary>
        /// Folders from parent id.
        /// </summary>
        /// <param name="parentId">The parent id.</param>
        /// <returns>IList&lt;FolderShort&gt;.</returns>
        public IList<FolderShort> FoldersFromParentId(Guid parentId)
        {
            List<FolderShort> list = new List<FolderShort>();

            foreach (Folder folder in this.folders)
            {
                // The root refers to itself as parent, so it is excluded here to avoid listing it
                // as its own child.
                if (!folder.Id.Equals(parentId) && folder.ParentId.Equals(parentId))
                {
                    list.Add(new FolderShort(folder));
                }
            }

            return list;
        }

        /// <summary>
        /// Documents the items from folder id.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <returns>IList&lt;Document&gt;.</returns>
        public IList<Document> DocumentItemsFromFolderId(Guid folderId)
        {
            List<Document> list = new List<Document>();

            foreach (DocumentMid document in this.documents)
            {
                // Direct matches only. Documents in subfolders are not included.
                if (document.FolderId.Equals(folderId))
                {
                    list.Add(new Document(document));
                }
            }

            return list;
        }
    }
}
