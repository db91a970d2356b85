/*
 * Keeps an in-memory cache of categories, companies, contacts, projects and users, plus the
 * relations between them, and answers id lookups, name searches and relation walks over that
 * cache. The lookup, search, add, remove and update methods each hold one shared ReaderWriterLock
 * for their whole run: a reader lock for queries and a writer lock for changes. Items returned by
 * GetEntity and FindEntities come from Clone(). The private relation helpers read related ids from
 * the relation store and resolve each one through GetEntity, so their results are clones too.
 * ownerId and currentContactId drive ownership filtering and IsOwner, and ClearCache empties every
 * store and resets both ids to Guid.Empty.
 */
namespace EntityCache
{
    /// <summary>
    /// One instance owns all the stores below and the lock that guards them. The public id fields
    /// and the getters take no lock, so code that works on a store obtained from a getter has to
    /// take GetLock() itself.
    /// </summary>
    class EntityRepository
    {
        /// <summary>
        ///   This is the entity which is logged in
        /// </summary>
        public System.Guid currentContactId;

        /// <summary>
        ///   This is the user which is logged in.
        /// </summary>
        public System.Guid ownerId;

        #region Data

        /// <summary>
        /// This single lock covers every store at once. A writer anywhere blocks every reader, even
        /// readers of unrelated stores. Methods here acquire it with a 10000 ms timeout. Each
        /// acquire sits before its try block, so if the acquire times out and throws, the finally
        /// block never releases a lock that was not taken.
        /// </summary>
        private readonly System.Threading.ReaderWriterLock repositoryLock;

        /// <summary>
        /// This is the shared category tree. GetEntity, FindEntities, AddEntity, RemoveEntity,
        /// UpdateEntity and the category relation walks all use this tree, never privateCategories.
        /// </summary>
        private readonly ItemTreeModel.ItemTree
            categories;

        /// <summary>
        /// The field is declared as the generic indexed store, but the constructor fills it with a
        /// CompanyItems.ActiveCompanies instance. Code here only calls the members of the declared
        /// store type.
        /// </summary>
        private readonly Indexing.IndexedEntityStore
            <
                PELDEBEX.Client.Framework.Business.CompanyItem>
            companies;

        private readonly Indexing.IndexedEntityStore
            <
                PELDEBEX.Client.Framework.Business.ContactItem>
                contacts;

        private readonly ItemTreeModel.ItemTree
            privateCategories;

        /// <summary>
        /// This store holds typed links between entities. Each query names a source type and id, a
        /// target type and a relation type, and gets back an array of target ids.
        /// </summary>
        private readonly EntityRelations.EntityRelationStore
            relations;

        /// <summary>
        /// Projects and users sit in plain EntityStore instances rather than indexed ones. No add,
        /// update or remove path in this class touches users.
        /// </summary>
        private readonly
            EntityStores.EntityStore
                <
                    PELDEBEX.Client.Framework.Business.ProjectItem>
            projects;

        private readonly
            EntityStores.EntityStore
                <
                    PELDEBEX.Client.Framework.Business.UserItem>
            users;

        private readonly
            ItemTreeModel.ItemTree
            roleTree;

        #endregion

        /// <summary>
        /// Every store starts empty, and both identity ids start as Guid.Empty, the same state
        /// ClearCache returns to.
        /// </summary>
        public EntityRepository()
        {
            // Until these are set, GetOwnerEntity yields a User entity with Guid.Empty. The
            // ownedOnly filter then keeps only items whose OwnerId is also Guid.Empty.
            currentContactId = System.Guid.Empty;
            ownerId = System.Guid.Empty;
            repositoryLock = new System.Threading.ReaderWriterLock();
            categories = new ItemTreeModel.ItemTree();
            roleTree = new ItemTreeModel.ItemTree();
            privateCategories = new ItemTreeModel.ItemTree();
            companies =
                new CompanyItems.ActiveCompanies();
            contacts =
                new ContactItems.ActiveContacts();
            projects =
                new EntityStores.EntityStore
                    <
                        PELDEBEX.Client.Framework.Business.ProjectItem>();
            users =
                new EntityStores.EntityStore
                    <
                        PELDEBEX.Client.Framework.Business.UserItem>();
            relations =
                new EntityRelations.EntityRelationStore();
        }

        /// <summary>
        /// The method builds a fresh reference from ownerId on each call and does not consult the
        /// users store, so it succeeds even when no matching user is cached.
        /// </summary>
        public PELDEBEX.ServerCluster.Object.Entity GetOwnerEntity()
        {
            return new PELDEBEX.ServerCluster.Object.Entity(
                PELDEBEX.ServerCluster.Object.EntityType.User,
                this.ownerId);
        }

        /// <summary>
        /// This hands out the lock object itself, not a copy. Callers that take it must release it
        /// the same number of times they acquired it.
        /// </summary>
        public System.Threading.ReaderWriterLock GetLock()
        {
            return repositoryLock;
        }

        public ItemTreeModel.ItemTree GetCategories()
        {
            return categories;
        }

        public ItemTreeModel.ItemTree GetRoleTree()
        {
            return roleTree;
        }

        public ItemTreeModel.ItemTree
            GetPrivateCategories()
        {
            return privateCategories;
        }

        public
            Indexing.IndexedEntityStore
                <
                    PELDEBEX.Client.Framework.Business.CompanyItem>
            GetCompanies()
        {
            return companies;
        }

        public
            Indexing.IndexedEntityStore
                <
                    PELDEBEX.Client.Framework.Business.ContactItem>
                GetContacts()
        {
            return contacts;
        }

        public
            EntityStores.EntityStore
                <
                    PELDEBEX.Client.Framework.Business.ProjectItem>
            GetProjects()
        {
            return projects;
        }

        public
            EntityStores.EntityStore
                <
                    PELDEBEX.Client.Framework.Business.UserItem>
            GetUsers()
        {
            return users;
        }

        public EntityRelations.EntityRelationStore GetRelations()
        {
            return relations;
        }

        /// <summary>
        /// Every store and both identity ids are reset here, but unlike the query and update
        /// methods this method does not acquire the repository lock.
        /// </summary>
        public void ClearCache()
        {
            GetCategories().Reset();
            GetPrivateCategories().Reset();
            GetRoleTree().Reset();
            GetCompanies().Reset();
            GetContacts().Reset();
            GetProjects().Reset();
            GetUsers().Reset();
            // The relation store is cleared alongside the item stores. Otherwise relation walks
            // would return ids that now resolve to null in GetEntity and would simply be skipped.
            GetRelations().Clear();
            ownerId = System.Guid.Empty;
            currentContactId = System.Guid.Empty;
        }

        /// <summary>
        ///   Retrieves an entity item from the repository
        ///   It returns a clone so that editing it does not affect the version
        ///   stored in the repository
        /// </summary>
        /// <param name = "e">Entity reference</param>
        /// <returns>Entity item or null if not found</returns>
        public PELDEBEX.Client.Framework.Business.IEntityItem GetEntity(PELDEBEX.ServerCluster.Object.Entity e)
        {
            // A timeout of 10000 ms is passed. If another thread holds the writer lock longer than
            // that, the call throws instead of waiting. GetEntity is also called while a reader
            // lock is already held, from the private relation helpers. ReaderWriterLock counts
            // such nested reader acquisitions per thread, and each ReleaseReaderLock undoes one.
            GetLock().AcquireReaderLock(10000);
            try
            {
                switch (e.EntityType)
                {
                    case PELDEBEX.ServerCluster.Object.EntityType.Category:
                        // The category tree is searched by passing a new CategoryItem that carries
                        // only the requested id. The tree's GetItem decides what counts as a
                        // match. The result is cast to IEntityItem so it can be cloned like the
                        // other types.
                        var categoryItem = (PELDEBEX.Client.Framework.Business.IEntityItem)this.GetCategories().GetItem(new PELDEBEX.Client.Framework.Business.CategoryItem(e.Id));
                        return
                            categoryItem == null
                                ? null
                                : categoryItem.Clone();
                    case PELDEBEX.ServerCluster.Object.EntityType.Company:
                        var companyItem = (PELDEBEX.Client.Framework.Business.IEntityItem)this.GetCompanies().GetItem(e.Id);
                        return
                            companyItem == null
                                ? null
                                : companyItem.Clone();
                    case PELDEBEX.ServerCluster.Object.EntityType.Contact:
                        var contactItem = (PELDEBEX.Client.Framework.Business.IEntityItem)this.GetContacts().GetItem(e.Id);
                        return
                            contactItem == null
                                ? null
                                : contactItem.Clone();
                    case PELDEBEX.ServerCluster.Object.EntityType.Project:
                        var projectItem = (PELDEBEX.Client.Framework.Business.IEntityItem)this.GetProjects().GetItem(e.Id);
                        return
                            projectItem == null
                                ? null
                                : projectItem.Clone();
                    // User is the only type GetEntity can read that has no matching case in
                    // AddEntity, RemoveEntity or UpdateEntity.
                    case PELDEBEX.ServerCluster.Object.EntityType.User:
                        var userItem = (PELDEBEX.Client.Framework.Business.IEntityItem)this.GetUsers().GetItem(e.Id);
                        return
                            userItem == null
                                ? null
                                : userItem.Clone();
                    // Any other entity type gives null, the same result as an id that is not
                    // cached. Callers cannot tell the two cases apart.
                    default:
                        return null;
                }
            }
            finally
            {
                // The release runs on every return path, including the early returns inside the
                // switch.
                GetLock().ReleaseReaderLock();
            }
        }

        /// <summary>
        ///   Retrieve an entity item from the cache and returns its name (or null
        ///   if the entity is not found)
        /// </summary>
        public string GetEntityName(PELDEBEX.ServerCluster.Object.Entity e)
        {
            // The name comes from the clone that GetEntity returns, so it reflects the cached item
            // at the time of the call. Both a missing id and an unsupported type give null.
            PELDEBEX.Client.Framework.Business.IEntityItem ei = this.GetEntity(e);
            return ei != null
                       ? ei.Name
                       : null;
        }

        /// <summary>
        ///   Retrieves a list of items with a certain name from the repository
        /// </summary>
        /// <param name = "ownedOnly">If true must use the cache owner to filter the list</param>
        public System.Collections.Generic.IList
            <PELDEBEX.Client.Framework.Business.IEntityItem>
            FindEntities(PELDEBEX.ServerCluster.Object.EntityType type, string name, bool ownedOnly)
        {
            // The reader lock is held for the whole scan and the ownership filter. Stores cannot
            // change between collecting matches and filtering them.
            GetLock().AcquireReaderLock(10000);
            try
            {
                // The result list is always new and mutable, even when nothing matches. It holds
                // clones, so callers may edit or remove entries freely.
                var result =
                    new System.Collections.Generic.List
                        <PELDEBEX.Client.Framework.Business.IEntityItem>();
                switch (type)
                {
                    case PELDEBEX.ServerCluster.Object.EntityType.Category:
                        foreach (
                            PELDEBEX.Client.Framework.Business.ItemTreeNode i in
                                this.GetCategories().GetAllItems())
                        {
                            // Category nodes come from the tree as ItemTreeNode. Each one must
                            // also implement IEntityItem, or this cast throws
                            // InvalidCastException.
                            var c =
                                (PELDEBEX.Client.Framework.Business.IEntityItem)
                                    i;
                            // Names match exactly except for case, using ordinal rules with no
                            // culture and no trimming. For example, "acme" matches "ACME" but not
                            // "Acme Ltd" or " acme". A null name matches only items whose Name is
                            // also null.
                            if (
                                string.Compare(c.Name, name,
                                               System.
                                                   StringComparison.
                                                   OrdinalIgnoreCase) ==
                                0)
                            {
                                result.Add(c.Clone());
                            }
                        }
                        // Categories and companies are not de-duplicated here. If GetAllItems
                        // yields the same item twice, it appears twice in the result.
                        break;
                    case PELDEBEX.ServerCluster.Object.EntityType.Company:
                        foreach (
                            PELDEBEX.Client.Framework.Business.CompanyItem c in
                                this.GetCompanies().GetAllItems())
                        {
                            if (
                                string.Compare(c.Name, name,
                                               System.
                                                   StringComparison.
                                                   OrdinalIgnoreCase) ==
                                0)
                            {
                                result.Add(c.Clone());
                            }
                        }
                        break;
                    case PELDEBEX.ServerCluster.Object.EntityType.Contact:
                        // This local list shadows the contacts field inside the switch. The field
                        // is reached through GetContacts() in this case.
                        System.Collections.
                            Generic.IList
                                <PELDEBEX.Client.Framework.Business.ContactItem>
                            contacts = this.GetContacts().GetAllItems();
                        // Ids of contacts already added are tracked, so a contact that GetAllItems
                        // yields more than once is returned only once. The check is a linear
                        // List.Contains, so cost grows with the square of the number of matches.
                        var contactIds =
                            new System.Collections.Generic.List<System.Guid>
                                ();
                        foreach (PELDEBEX.Client.Framework.Business.ContactItem c in contacts)
                        {
                            if (
                                string.Compare(c.Name, name,
                                               System.
                                                   StringComparison.
                                                   OrdinalIgnoreCase) ==
                                0 &&
                                !contactIds.Contains(c.Id))
                            {
                                result.Add(c.Clone());
                                contactIds.Add(c.Id);
                            }
                        }
                        break;
                    case PELDEBEX.ServerCluster.Object.EntityType.Project:
                        System.Collections.
                            Generic.IList
                                <PELDEBEX.Client.Framework.Business.ProjectItem>
                            projects = GetProjects().GetAllItems();
                        // Projects are de-duplicated by ProjectId. The ownership filter below
                        // matches them by Id instead.
                        var projectIds =
                            new System.Collections.Generic.List<System.Guid>
                                ();
                        foreach (PELDEBEX.Client.Framework.Business.ProjectItem p in projects)
                        {
                            if (
                                string.Compare(p.Name, name,
                                               System.
                                                   StringComparison.
                                                   OrdinalIgnoreCase) ==
                                0 &&
                                !projectIds.Contains(p.ProjectId))
                            {
                                result.Add(p.Clone());
                                projectIds.Add(p.ProjectId);
                            }
                        }
                        break;
                }
                // Filtering runs after all name matches have been collected. It keeps only matches
                // whose Id appears among the items owned by ownerId, taken from the whole store.
                if (ownedOnly)
                {
                    System.Collections.Generic.IDictionary
                        <System.Guid, System.Guid>
                        ownedIds;
                    // With ownedOnly true, a type outside these four throws ArgumentOutOfRangeException.
                    // The same type with ownedOnly false just returns an empty list.
                    switch (type)
                    {
                        // Each case builds a map from owned Id to itself, used only as a fast
                        // membership test. ToDictionary throws ArgumentException if two owned
                        // items share an Id, so owned Ids must be distinct within each store. The
                        // category case also casts every node to IOwnerBase, so any category node
                        // lacking that interface throws InvalidCastException.
                        case PELDEBEX.ServerCluster.Object.EntityType.Category:
                            ownedIds =
                                System.Linq.Enumerable.ToDictionary(
                                    System.Linq.Enumerable.Where(
                                        System.Linq.Enumerable.Cast
                                            <PELDEBEX.Client.Framework.Business.IEntityItem>(
                                                this.GetCategories().
                                                    GetAllItems()),
                                        item => ((PELDEBEX.ServerCluster.Object.IOwnerBase)item).OwnerId == this.ownerId),
                                    item => item.Id, item => item.Id);
                            break;
                        case PELDEBEX.ServerCluster.Object.EntityType.Company:
                            ownedIds =
                                System.Linq.Enumerable.ToDictionary(
                                    System.Linq.Enumerable.Where(
                                        this.GetCompanies().GetAllItems(),
                                        item => item.OwnerId == this.ownerId),
                                    item => item.Id, item => item.Id);
                            break;
                        case PELDEBEX.ServerCluster.Object.EntityType.Contact:
                            ownedIds =
                                System.Linq.Enumerable.ToDictionary(
                                    System.Linq.Enumerable.Where(
                                        this.GetContacts().GetAllItems(),
                                        item => item.OwnerId == this.ownerId),
                                    item => item.Id, item => item.Id);
                            break;
                        case PELDEBEX.ServerCluster.Object.EntityType.Project:
                            ownedIds =
                                System.Linq.Enumerable.ToDictionary(
                                    System.Linq.Enumerable.Where(
                                        this.GetProjects().GetAllItems(),
                                        item => item.OwnerId == this.ownerId),
                                    item => item.Id, item => item.Id);
                            break;
                        default:
                            throw new
                                System.ArgumentOutOfRangeException();
                    }
                    // The loop walks backwards so that removing an element does not shift the
                    // indices still to be visited. Remove drops the first element equal to entity,
                    // which is the current one unless the list holds equal items.
                    for (int index = result.Count - 1; index >= 0; index--)
                    {
                        PELDEBEX.Client.Framework.Business.IEntityItem entity = result[index];
                        // A match is dropped when its Id is not owned by the current user. For
                        // example, with ownerId set to U, a company named "Acme" with OwnerId V is
                        // found by name and then removed here.
                        if (!ownedIds.ContainsKey(entity.Id))
                        {
                            result.Remove(entity);
                        }
                    }
                }
                return result;
            }
            finally
            {
                GetLock().ReleaseReaderLock();
            }
        }

        /// <summary>
        ///   Checks if a certain entity is logged in.
        /// </summary>
        /// <param name = "e">Entity to check</param>
        /// <returns>True if the entity is logged in</returns>
        public bool IsOwner(PELDEBEX.ServerCluster.Object.Entity e)
        {
            // && binds tighter than ||, so this is true when the entity is a User whose id equals
            // ownerId, or a Contact whose id equals currentContactId. Any other entity type is
            // never an owner. No lock is taken, and while both ids are Guid.Empty, a reference
            // with an empty id of either type counts as an owner.
            return
                e.EntityType == PELDEBEX.ServerCluster.Object.EntityType.User &&
                e.Id == this.ownerId ||
                e.EntityType == PELDEBEX.ServerCluster.Object.EntityType.Contact &&
                e.Id ==
                this.
                    currentContactId;
        }

        /// <summary>
        ///   Removes an item
        /// </summary>
        public void RemoveEntity(PELDEBEX.ServerCluster.Object.Entity e)
        {
            // Removal takes the writer lock and waits for all readers to leave. Like the read
            // paths, it gives up with an exception after 10000 ms.
            GetLock().AcquireWriterLock(10000);
            try
            {
                switch (e.EntityType)
                {
                    case PELDEBEX.ServerCluster.Object.EntityType.Category:
                        // A category is removed by passing a probe item that carries only the id,
                        // the same way GetEntity finds one. The tree decides what happens to the
                        // removed category's children.
                        this.GetCategories().RemoveItem(new PELDEBEX.Client.Framework.Business.CategoryItem(e.Id));
                        break;
                    case PELDEBEX.ServerCluster.Object.EntityType.Company:
                        this.GetCompanies().Remove(e.Id);
                        break;
                    case PELDEBEX.ServerCluster.Object.EntityType.Contact:
                        this.GetContacts().Remove(e.Id);
                        break;
                    case PELDEBEX.ServerCluster.Object.EntityType.Project:
                        this.GetProjects().Remove(e.Id);
                        // User and any other type fall through the switch without any change and
                        // without an error.
                        break;
                }
            }
            finally
            {
                GetLock().ReleaseWriterLock();
            }
        }

        /// <summary>
        ///   Adds a new item
        /// </summary>
        public void AddEntity(PELDEBEX.Client.Framework.Business.IEntityItem e)
        {
            // The item passed in is handed to the store itself, not a clone. Whether the store
            // keeps that reference depends on the store's Insert and AddItem.
            GetLock().AcquireWriterLock(10000);
            try
            {
                switch (e.EntityType)
                {
                    case PELDEBEX.ServerCluster.Object.EntityType.Category:
                        // Any item whose EntityType is Category must really be a CategoryItem, or
                        // this cast throws InvalidCastException before anything is added.
                        PELDEBEX.Client.Framework.Business.CategoryItem category =
                            (PELDEBEX.Client.Framework.Business.CategoryItem)
                                e;
                        // The new category is placed under a probe item built from its ParentId,
                        // so the parent is looked up by id in the tree. How the tree handles a
                        // missing parent or a root category is decided by the tree's AddItem.
                        this.GetCategories().AddItem(
                                category, new PELDEBEX.Client.Framework.Business.CategoryItem(category.ParentId));
                        break;
                    case PELDEBEX.ServerCluster.Object.EntityType.Company:
                        // Companies, contacts and projects are keyed by the item's own Id. User
                        // and any other type are ignored, as in RemoveEntity.
                        this.GetCompanies().Insert(e.Id, e);
                        break;
                    case PELDEBEX.ServerCluster.Object.EntityType.Contact:
                        this.GetContacts().Insert(e.Id, e);
                        break;
                    case PELDEBEX.ServerCluster.Object.EntityType.Project:
                        this.GetProjects().Insert(e.Id, e);
                        break;
                }
            }
            finally
            {
                GetLock().ReleaseWriterLock();
            }
        }

        /// <summary>
        ///   Updates an item
        /// </summary>
        public void UpdateEntity(PELDEBEX.Client.Framework.Business.IEntityItem e)
        {
            GetLock().AcquireWriterLock(10000);
            try
            {
                switch (e.EntityType)
                {
                    case PELDEBEX.ServerCluster.Object.EntityType.Category:
                        // A category is updated in place in the tree. This case does not pass
                        // ParentId separately, so any move to another parent is left to the tree's
                        // UpdateItem.
                        this.GetCategories().UpdateItem(
                            (PELDEBEX.Client.Framework.Business.CategoryItem)
                                e);
                        break;
                    case PELDEBEX.ServerCluster.Object.EntityType.Company:
                        // The non-category stores update by key. The key is the item's current Id,
                        // so an item cannot change its Id through this call.
                        this.GetCompanies().Update(e.Id, e);
                        break;
                    case PELDEBEX.ServerCluster.Object.EntityType.Contact:
                        this.GetContacts().Update(e.Id, e);
                        break;
                    case PELDEBEX.ServerCluster.Object.EntityType.Project:
                        this.GetProjects().Update(e.Id, e);
                        break;
                }
            }
            finally
            {
                GetLock().ReleaseWriterLock();
            }
        }

        /// <summary>
        ///   Gets the entities linked to a company, contact, project or category
        /// </summary>
        /// <param name = "e">Source entity to check</param>
        /// <param name = "filterType">Type of the entities to collect when the source is a category</param>
        /// <returns>List of entities matching the request</returns>
        public System.Collections.Generic.IList
            <PELDEBEX.Client.Framework.Business.IEntityItem>
            GetRelatedEntities(PELDEBEX.Client.Framework.Business.IEntityItem e, PELDEBEX.ServerCluster.Object.EntityType filterType)
        {
            // A reader lock is held while the private helpers run. Those helpers call GetEntity,
            // which takes the reader lock again on the same thread.
            GetLock().AcquireReaderLock(10000);
            try
            {
                // Only the category case uses filterType. For companies, projects and contacts the type
                // argument is ignored.
                switch (e.EntityType)
                {
                    case PELDEBEX.ServerCluster.Object.EntityType.Company:
                        return this.GetCompanyEntities(e.Id);
                    case PELDEBEX.ServerCluster.Object.EntityType.Project:
                        return this.GetProjectEntities(e.Id);
                    case PELDEBEX.ServerCluster.Object.EntityType.Contact:
                        return this.GetContactEntities(e.Id);
                    case PELDEBEX.ServerCluster.Object.EntityType.Category:
                        return this.GetCategoryEntitiesOfType(e.Id, filterType);
                    default:
                        // For unsupported types the result is an empty array. Arrays implement
                        // IList but are fixed-size, so calling Add or Remove on it throws
                        // NotSupportedException.
                        return
                            new PELDEBEX.Client.Framework.Business.
                                    IEntityItem[0];
                }
            }
            finally
            {
                GetLock().ReleaseReaderLock();
            }
        }

        /// <summary>
        ///   Gets all the entities linked to the given entity
        /// </summary>
        public System.Collections.Generic.IList
            <PELDEBEX.Client.Framework.Business.IEntityItem>
            GetChildEntities(PELDEBEX.Client.Framework.Business.IEntityItem e)
        {
            // This matches GetRelatedEntities except in the category case, where every linked type
            // is collected instead of one chosen type.
            GetLock().AcquireReaderLock(10000);
            try
            {
                switch (e.EntityType)
                {
                    case PELDEBEX.ServerCluster.Object.EntityType.Company:
                        return this.GetCompanyEntities(e.Id);
                    case PELDEBEX.ServerCluster.Object.EntityType.Project:
                        return this.GetProjectEntities(e.Id);
                    case PELDEBEX.ServerCluster.Object.EntityType.Contact:
                        return this.GetContactEntities(e.Id);
                    case PELDEBEX.ServerCluster.Object.EntityType.Category:
                        // A category gives everything linked to it or to any category below it in
                        // the tree, whatever the target type.
                        return this.GetCategoryEntities(e.Id);
                    default:
                        return
                            new PELDEBEX.Client.Framework.Business.
                                    IEntityItem[0];
                }
            }
            finally
            {
                GetLock().ReleaseReaderLock();
            }
        }


        /// <summary>
        /// The contact itself is the contact's only related entity. The result is a one-element
        /// array holding its clone, or an empty array when the id is not cached. Both are
        /// fixed-size.
        /// </summary>
        private PELDEBEX.Client.Framework.Business.IEntityItem[] GetContactEntities(
            System.
                Guid contactId)
        {
            // GetEntity is called without an outer lock. Callers here already hold the reader
            // lock, so this is a nested acquisition.
            PELDEBEX.Client.Framework.Business.IEntityItem contact = this.GetEntity(new PELDEBEX.ServerCluster.Object.Entity(PELDEBEX.ServerCluster.Object.EntityType.Contact,
                                                                                                              contactId));
            if (contact != null)
            {
                return
                    new PELDEBEX.Client.Framework.Business.IEntityItem[] {contact};
            }
            else
            {
                return new PELDEBEX.Client.Framework.Business.IEntityItem[0];
            }
        }

        /// <summary>
        /// The result is the company's clone followed by clones of every contact linked to it with
        /// the Default relation. Ids that no longer resolve in the contact store are skipped.
        /// </summary>
        private
            System.Collections.Generic.IList
                <PELDEBEX.Client.Framework.Business.IEntityItem>
            GetCompanyEntities(System.Guid companyId)
        {
            // The relation is queried with the company as source, Contact as target type and
            // Default as relation type. The result is the ids of contacts linked to this
            // company.
            System.Guid[] contactIds =
                this.GetRelations().GetRelatedIds
                    (PELDEBEX.ServerCluster.Object.EntityType.Company, companyId,
                     PELDEBEX.ServerCluster.Object.EntityType.Contact,
                     PELDEBEX.ServerCluster.Object.EntityRelationType.Default);
            PELDEBEX.Client.Framework.Business.IEntityItem company =
                this.GetEntity(new PELDEBEX.ServerCluster.Object.Entity(PELDEBEX.ServerCluster.Object.EntityType.Company,
                                                                   companyId));
            // The dictionary serves only to drop repeats; each key maps to itself. ContainsKey
            // relies on the items' Equals and GetHashCode. Because each GetEntity call produces a
            // new clone, repeats are caught only if IEntityItem equality compares by value.
            var dict =
                new System.Collections.Generic.Dictionary
                    <PELDEBEX.Client.Framework.Business.IEntityItem
                    , PELDEBEX.Client.Framework.Business.IEntityItem>();
            // The company itself is put first, so the result starts with the source company
            // before its contacts; a company no longer in the store is left out.
            if (company != null)
                dict.Add(company, company);

            // If the relation store lists the same contact id twice, both lookups produce clones.
            // The second clone is added only if it is not equal to the first.
            for (int i = 0; i < contactIds.Length; i++)
            {
                PELDEBEX.Client.Framework.Business.IEntityItem contact =
                    this.GetEntity(new PELDEBEX.ServerCluster.Object.Entity(
                                       PELDEBEX.ServerCluster.Object.EntityType.Contact,
                                       contactIds[i]));
                if (contact != null && !dict.ContainsKey(contact))
                {
                    dict.Add(contact, contact);
                }
            }
            // The values are copied into a new List, so the caller gets a mutable list that is
            // detached from the dictionary.
            return this.ToList(dict.Values);
        }

        /// <summary>
        /// The result is the contacts and companies linked to the project through RelateProject.
        /// The project item itself is never part of the result. Companies are added alone, without
        /// their own contacts, unlike the category walk.
        /// </summary>
        private
            System.Collections.Generic.IList
                <PELDEBEX.Client.Framework.Business.IEntityItem>
            GetProjectEntities(System.Guid projectId)
        {
            var dict =
                new System.Collections.Generic.Dictionary
                    <PELDEBEX.Client.Framework.Business.IEntityItem
                    , PELDEBEX.Client.Framework.Business.IEntityItem>();
            // The first query collects the related contacts. The same variable is reused below for
            // the related companies, so contacts come before companies in what the dictionary
            // gathers.
            System.Guid[] relatedIds =
                this.GetRelations().GetRelatedIds
                    (PELDEBEX.ServerCluster.Object.EntityType.Project, projectId,
                     PELDEBEX.ServerCluster.Object.EntityType.Contact,
                     PELDEBEX.ServerCluster.Object.EntityRelationType.
                         RelateProject);
            for (int i = 0; i < relatedIds.Length; i++)
            {
                PELDEBEX.Client.Framework.Business.IEntityItem entityItem =
                    this.GetEntity(
                        new PELDEBEX.ServerCluster.Object.Entity(
                            PELDEBEX.ServerCluster.Object.EntityType.Contact,
                            relatedIds[i]));
                if (entityItem != null && !dict.ContainsKey(entityItem))
                {
                    dict.Add(entityItem, entityItem);
                }
            }
            // This second query for companies also uses RelateProject, not Default. A company
            // linked to the project only by a Default relation does not appear.
            relatedIds =
                this.GetRelations().GetRelatedIds
                    (PELDEBEX.ServerCluster.Object.EntityType.Project, projectId,
                     PELDEBEX.ServerCluster.Object.EntityType.Company,
                     PELDEBEX.ServerCluster.Object.EntityRelationType.RelateProject);
            for (int i = 0; i < relatedIds.Length; i++)
            {
                PELDEBEX.Client.Framework.Business.IEntityItem entityItem =
                    this.GetEntity(
                        new PELDEBEX.ServerCluster.Object.Entity(
                            PELDEBEX.ServerCluster.Object.EntityType.Company,
                            relatedIds[i]));
                if (entityItem != null && !dict.ContainsKey(entityItem))
                {
                    dict.Add(entityItem, entityItem);
                }
            }
            // With no related ids at all, the result is an empty but mutable list.
            return this.ToList(dict.Values);
        }

        /// <summary>
        /// The method walks a category and all of its descendants. For each one, it gathers the
        /// companies (with their Default contacts), the contacts, and the contacts and companies of
        /// the projects linked to it by Default relations. No ProjectItem itself is ever added.
        /// </summary>
        private System.Collections.Generic.IList
            <PELDEBEX.Client.Framework.Business.IEntityItem>
            GetCategoryEntities(System.Guid categoryId)
        {
            ItemTreeModel.ItemTree tree =
                this.GetCategories();
            // This local list shadows the categories field. The tree is therefore read through
            // GetCategories() just above, before the shadowing takes effect.
            var
                categories = new System.Collections.Generic.List
                                <PELDEBEX.Client.Framework.Business.IEntityItem>();
            // categoryId must name a category that exists in the tree. The item found here is
            // added as it is, and its CategoryId is read in the loop below.
            var category =
                (PELDEBEX.Client.Framework.Business.CategoryItem)
                    tree.GetItem(new PELDEBEX.Client.Framework.Business.CategoryItem(categoryId));
            categories.Add(category);
            // Descendants are added after the starting category, in the order
            // GetChildItemsRecursive yields them. Each node must be a CategoryItem for the foreach
            // cast below to succeed.
            foreach (
                PELDEBEX.Client.Framework.Business.ItemTreeNode node in
                    tree.GetChildItemsRecursive(category))
            {
                categories.Add((PELDEBEX.Client.Framework.Business.IEntityItem)node);
            }

            var
                result = new System.Collections.Generic.List
                                <PELDEBEX.Client.Framework.Business.IEntityItem>();

            // Entities are gathered category by category. For example, if category A has a child
            // B, A links to company X (which has contact c1), and B links to contact c1, the
            // result is X, c1 from A, and B adds nothing new as long as the two c1 clones compare
            // equal.
            foreach (PELDEBEX.Client.Framework.Business.CategoryItem categoryItem in categories)
            {
                foreach (
                    System.Guid companyId in
                        this.GetRelations().GetRelatedIds
                            (
                            PELDEBEX.ServerCluster.Object.EntityType.Category,
                            categoryItem.CategoryId, PELDEBEX.ServerCluster.Object.EntityType.Company,
                            PELDEBEX.ServerCluster.Object.EntityRelationType.Default))
                {
                    foreach (
                        PELDEBEX.Client.Framework.Business.IEntityItem entityItem in
                            this.GetCompanyEntities(companyId))
                    {
                        // Repeats are dropped with List.Contains, a linear scan that uses the
                        // items' Equals. The total cost grows with the square of the number of
                        // results. Unlike the dictionary-based helpers, first-seen order is kept
                        // explicitly.
                        if (!result.Contains(entityItem))
                        {
                            result.Add(entityItem);
                        }
                    }
                }
                // Directly linked contacts are resolved one at a time. An id that no longer exists
                // in the contact store adds nothing.
                foreach (
                    System.Guid contactId in
                        this.GetRelations().GetRelatedIds
                            (
                            PELDEBEX.ServerCluster.Object.EntityType.Category,
                            categoryItem.CategoryId, PELDEBEX.ServerCluster.Object.EntityType.Contact,
                            PELDEBEX.ServerCluster.Object.EntityRelationType.Default))
                {
                    foreach (
                        PELDEBEX.Client.Framework.Business.IEntityItem entityItem in
                            this.GetContactEntities(contactId))
                    {
                        if (!result.Contains(entityItem))
                        {
                            result.Add(entityItem);
                        }
                    }
                }
                // Only the related contacts and companies of each linked project reach the result,
                // because GetProjectEntities leaves the project out.
                foreach (
                    System.Guid projectId in
                        this.GetRelations().GetRelatedIds
                            (
                            PELDEBEX.ServerCluster.Object.EntityType.Category,
                            categoryItem.CategoryId, PELDEBEX.ServerCluster.Object.EntityType.Project,
                            PELDEBEX.ServerCluster.Object.EntityRelationType.Default))
                {
                    foreach (
                        PELDEBEX.Client.Framework.Business.IEntityItem entityItem in
                            this.GetProjectEntities(projectId))
                    {
                        if (!result.Contains(entityItem))
                        {
                            result.Add(entityItem);
                        }
                    }
                }
            }
            // The returned list is new and mutable. It is empty when no category in the subtree
            // has a relation of the three kinds.
            return result;
        }

        /// <summary>
        /// This follows the same subtree walk as GetCategoryEntities but gathers only relations
        /// whose target type is filterType. Any filterType other than company, contact or project yields an empty
        /// list.
        /// </summary>
        private System.Collections.Generic.IList
            <PELDEBEX.Client.Framework.Business.IEntityItem>
            GetCategoryEntitiesOfType(
            System.Guid categoryId,
            PELDEBEX.ServerCluster.Object.EntityType filterType)
        {
            ItemTreeModel.ItemTree tree =
                this.GetCategories();
            var
                categories = new System.Collections.Generic.List
                                <PELDEBEX.Client.Framework.Business.IEntityItem>();
            // As in GetCategoryEntities, categoryId must exist in the tree, because the category
            // found here is read in the loop below.
            var category =
                (PELDEBEX.Client.Framework.Business.CategoryItem)
                    tree.GetItem(new PELDEBEX.Client.Framework.Business.CategoryItem(categoryId));
            categories.Add(category);
            foreach (
                PELDEBEX.Client.Framework.Business.ItemTreeNode node in
                    tree.GetChildItemsRecursive(category))
            {
                categories.Add((PELDEBEX.Client.Framework.Business.IEntityItem)node);
            }

            // Repeats across the whole subtree are dropped through this dictionary. That works
            // only as far as the items' Equals and GetHashCode treat equal clones as the same
            // item.
            var dict = new System.Collections.Generic.Dictionary
                           <PELDEBEX.Client.Framework.Business.IEntityItem
                               , PELDEBEX.Client.Framework.Business.IEntityItem>();
            // filterType is checked again for every category in the subtree. An unsupported type
            // leaves dict empty after the loop.
            foreach (PELDEBEX.Client.Framework.Business.CategoryItem categoryItem in categories)
            {
                if (filterType == PELDEBEX.ServerCluster.Object.EntityType.Company)
                {
                    foreach (
                        System.Guid companyId in
                            this.GetRelations().GetRelatedIds
                                (
                                PELDEBEX.ServerCluster.Object.EntityType.Category,
                                categoryItem.CategoryId, filterType,
                                PELDEBEX.ServerCluster.Object.EntityRelationType.Default))
                    {
                        // As in GetCategoryEntities, a company brings its Default contacts with
                        // it, so asking for companies can also return contacts.
                        foreach (
                            PELDEBEX.Client.Framework.Business.IEntityItem entityItem in
                                this.GetCompanyEntities(companyId))
                        {
                            if (!dict.ContainsKey(entityItem))
                            {
                                dict.Add(entityItem, entityItem);
                            }
                        }
                    }
                }
                else if (filterType == PELDEBEX.ServerCluster.Object.EntityType.Contact)
                {
                    // Asking for contacts gives only the directly linked contacts, each resolved
                    // through GetContactEntities. Ids missing from the contact store add nothing.
                    foreach (
                        System.Guid contactId in
                            this.GetRelations().GetRelatedIds
                                (
                                PELDEBEX.ServerCluster.Object.EntityType.Category,
                                categoryItem.CategoryId, filterType,
                                PELDEBEX.ServerCluster.Object.EntityRelationType.Default))
                    {
                        foreach (
                            PELDEBEX.Client.Framework.Business.IEntityItem entityItem in
                                this.GetContactEntities(contactId))
                        {
                            if (!dict.ContainsKey(entityItem))
                            {
                                dict.Add(entityItem, entityItem);
                            }
                        }
                    }
                }
                else if (filterType == PELDEBEX.ServerCluster.Object.EntityType.Project)
                {
                    // Asking for projects gives the contacts and companies related to each project
                    // linked to the category, never the projects themselves.
                    foreach (
                        System.Guid projectId in
                            this.GetRelations().GetRelatedIds
                                (
                                PELDEBEX.ServerCluster.Object.EntityType.Category,
                                categoryItem.CategoryId, filterType,
                                PELDEBEX.ServerCluster.Object.EntityRelationType.Default))
                    {
                        foreach (
                            PELDEBEX.Client.Framework.Business.IEntityItem entityItem in
                                this.GetProjectEntities(projectId))
                        {
                            if (!dict.ContainsKey(entityItem))
                            {
                                dict.Add(entityItem, entityItem);
                            }
                        }
                    }
                }
            }
            // The result is copied into a new, detached list, just as in the company and project
            // helpers.
            return this.ToList(dict.Values);
        }

        /// <summary>
        /// This turns a dictionary's values into a new List, so callers can add or remove entries
        /// without affecting the dictionary they came from.
        /// </summary>
        private System.Collections.Generic.IList
            <PELDEBEX.Client.Framework.Business.IEntityItem>
            ToList(
            System.Collections.Generic.Dictionary
                <PELDEBEX.Client.Framework.Business.IEntityItem,
                    PELDEBEX.Client.Framework.Business.IEntityItem>
                .
                ValueCollection values)
        {
            var list = new System.Collections.Generic.List
                        <PELDEBEX.Client.Framework.Business.IEntityItem>();
            // AddRange enumerates the values in the dictionary's own order. This method does no
            // reordering.
            list.AddRange(values);
            return list;
        }
    }
}
