/*
 * Keeps an in-memory tree of categories (folders) and their links to other entities in step with
 * the server. Insert, Move and Update check for a clashing sibling name in the cached tree, Delete
 * checks ownership, and all four then call server.CategoryDB, patch the tree and relation list
 * under the repository's writer lock, and raise item and link events after releasing it. A
 * synchronization event registered in the constructor sends server messages to private handlers
 * that make the same kinds of cache changes for changes made elsewhere. SetRepository must run
 * before Load, and Load before anything that reads the tree or userEntity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Crownwood.DotNetMagic.Controls;
using Microsoft.Extensions.Logging;
using EntityCache;
using ItemTreeModel;
using Resources;
using PELDEBEX.Client.Access.Cache;
using static PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Icon;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.Utils.Common;
using ServerProvider = PELDEBEX.Client.Access.Proxy.ServerProvider;

namespace CategoryCaching;

/// <summary>
/// Single instance obtained through Instance(); the private constructor captures the server proxy,
/// copies icon indexes and registers the synchronization handler, so all of that happens once, on
/// first access.
/// </summary>
internal class CategoryCacheDB : ICategoryDB
{
    private static readonly ILogger logger = AppLogger.CreateLogger(typeof(CategoryCacheDB));

    /// <summary>
    /// Icon indexes copied from ControlIconList at construction; LoadTree hands them to the tree as
    /// its node, open-node and root images.
    /// </summary>
    private int indexNode;
    private int indexOpen;
    private int indexRoot;

    private readonly IClientImpl server;
    /// <summary>
    /// Null until SetRepository is called; every method that touches the tree, the relations or the
    /// lock dereferences it.
    /// </summary>
    private EntityRepository repository;
    /// <summary>
    /// Set by Load from repository.ownerId; it is the user passed to server deletes and whose
    /// categories are loaded from the server.
    /// </summary>
    private Entity userEntity;
    private static CategoryCacheDB instance;

    private CategoryCacheDB()
    {
        server = ServerProvider.Server;

        InitializeIcons();
        RegisterEvents();
    }

    /// <summary>
    /// The first call builds the object, which also registers the event handler; every later call
    /// returns that same object.
    /// </summary>
    public static CategoryCacheDB Instance()
    {
        return instance ?? (instance = new CategoryCacheDB());
    }

    private void InitializeIcons()
    {
        indexNode = ControlIconList.CategoryNode;
        indexOpen = ControlIconList.CategoryNodeOpen;
        indexRoot = ControlIconList.Category;
    }

    private void RegisterEvents()
    {
        // Hooks OnSynchronizeCategory to the module event named by string-table entry 58, so
        // server category messages arrive through that handler.
        ModuleInfoCollection.DefaultModule.AddSupportedEvent(StringTable.GetString(58), OnSynchronizeCategory, false);
    }

    /// <summary>
    /// Goes straight to the server and bypasses the cache, so the result reflects the server even
    /// if the tree is stale.
    /// </summary>
    public CategoryLong Read(Guid categoryId)
    {
        return server.CategoryDB.Read(categoryId);
    }

    public CategoryItem[] ReadAll()
    {
        // The whole copy happens under the reader lock, so writers cannot change the item list
        // mid-loop; an empty tree yields an empty array, and any item that is not a CategoryItem
        // makes the cast throw.
        repository.GetLock().AcquireReaderLock(10000);
        try
        {
            var items = repository.GetCategories().GetAllItems();
            var catalogs = new CategoryItem[items.Length];
            for (var i = 0; i < items.Length; i++) catalogs[i] = (CategoryItem)items[i];

            return catalogs;
        }
        finally
        {
            repository.GetLock().ReleaseReaderLock();
        }
    }

    /// <summary>
    ///     Lấy thông tin danh muc
    /// </summary>
    /// <param name="categoryId">Mã dinh danh của danh mục</param>
    public CategoryItem CategoryFromCategoryId(Guid categoryId)
    {
        // No lock is taken here. GetParentId and GetCategoryName map a null result to Guid.Empty
        // and null respectively.
        return (CategoryItem)repository.GetEntity(new Entity(EntityType.Category, categoryId));
    }

    /// <summary>
    ///     Lấy danh muc root của người sử dụng
    /// </summary>
    public CategoryItem GetCategoryRoot()
    {
        repository.GetLock().AcquireReaderLock(10000);
        try
        {
            // Hands out RootItem.Clone() rather than the cached root object itself.
            return (CategoryItem)repository.GetCategories().RootItem.Clone();
        }
        finally
        {
            repository.GetLock().ReleaseReaderLock();
        }
    }

    /// <summary>
    ///     Lấy mã dinh danh của danh muc root của người sử dụng
    /// </summary>
    public Guid GetRootCategoryId()
    {
        // Each call clones the root just to read its id.
        return GetCategoryRoot().CategoryId;
    }

    /// <summary>
    ///     Hàm lấy Id danh muc cha của một danh mục
    /// </summary>
    /// <param name="categoryId">Id danh mục</param>
    /// <returns>Id danh muc cha</returns>
    public Guid GetParentId(Guid categoryId)
    {
        return CategoryFromCategoryId(categoryId)?.ParentId ?? Guid.Empty;
    }

    /// <summary>
    ///     Hàm lấy tên danh muc
    /// </summary>
    public string GetCategoryName(Guid categoryId)
    {
        return CategoryFromCategoryId(categoryId)?.Name;
    }

    public IItemTree Clone(IComparer comparer)
    {
        repository.GetLock().AcquireReaderLock(10000);
        try
        {
            // The tree is cloned with the caller's comparer while the reader lock is held.
            return repository.GetCategories().Clone(comparer);
        }
        finally
        {
            repository.GetLock().ReleaseReaderLock();
        }
    }

    /// <summary>
    ///     Hàm tạo mới danh mục
    /// </summary>
    /// <param name="sender">Form bắn event</param>
    /// <param name="category">Thông tin danh mục</param>
    /// <returns>Id danh muc</returns>
    public Guid Insert(object sender, CategoryLong category)
    {
        var tree = repository.GetCategories();
        var relations = new ArrayList();
        // Captured before category is replaced by the server read-back below, so the links come
        // from the caller's object, not from the server copy.
        var entities = category.BusinessEntities;

        // The writer lock covers the duplicate check, the server insert, the read-back and the
        // cache changes, so no other writer can slip in a clashing sibling in between.
        repository.GetLock().AcquireWriterLock(10000);
        CategoryItem item;
        try
        {
            //Kiem tra trung ten
            var id = GetCategoryId(category.Category.Name, category.Category.ParentId);
            // GetCategoryId compares names case-insensitively among the parent's direct children,
            // so inserting "Sales" beside an existing "sales" throws DuplicateName with the
            // existing folder's name, before anything reaches the server.
            if (id != Guid.Empty)
            {
                var value = repository.GetEntityName(new Entity(EntityType.Category, id));
                throw new AccessCacheException(AccessCacheExceptionType.DuplicateName, value);
            }

            // The server assigns the id; the record is then read back so the cached item carries
            // the stored fields, such as Path, rather than the caller's input.
            category.Category.Id = server.CategoryDB.Insert(category);
            category = server.CategoryDB.Read(category.Category.Id);
            // A CategoryItem built from only the parent id serves as the parent; throughout this
            // class, items built from an id alone are used to find tree nodes.
            tree.AddItem(new CategoryItem(category.Category), new CategoryItem(category.Category.ParentId));
            if (entities != null)
                foreach (var entity in entities)
                {
                    var entityRelationItem = new EntityRelationItem(EntityType.Category, category.Category.Id,
                        entity.EntityType, entity.Id, EntityRelationType.Default);
                    // Each attached business entity is linked to the new folder with a Default
                    // relation.
                    repository.GetRelations().AddRelationItem(entityRelationItem);
                    // Relations are gathered here so their NewLink events can be raised once the
                    // lock is released.
                    relations.Add(entityRelationItem);
                }
        }
        finally
        {
            repository.GetLock().ReleaseWriterLock();
        }

        // Each announced link is a clone, not the object held in the relation list.
        foreach (EntityRelationItem relation in relations)
            EntityRelationEvents.RaiseNewLink(sender, relation.Clone());

        // The item is looked up again after the lock is released and announced with a null target.
        item = (CategoryItem)tree.GetItem(new CategoryItem(category.Category.Id));
        EntityItemEvents.RaiseAddEntityItem(sender, item, null);

        return category.Category.Id;
    }

    /// <summary>
    ///     Hàm move danh mục
    /// </summary>
    /// <param name="sender">Form bắn event</param>
    /// <param name="categoryId">Id danh mục move</param>
    /// <param name="targetId">Id danh mục cha mới</param>
    public void Move(object sender, Guid categoryId, Guid targetId)
    {
        var tree = repository.GetCategories();

        repository.GetLock().AcquireWriterLock(10000);
        CategoryItem movedItem;
        try
        {
            // Both nodes are fetched before validation; category is needed for the containment and
            // name checks below.
            var category = (CategoryItem)tree.GetItem(new CategoryItem(categoryId));
            var target = (CategoryItem)tree.GetItem(new CategoryItem(targetId));
            if (categoryId == targetId)
                throw new AccessCacheException(AccessCacheExceptionType.TargetSameAsSource);

            // A true result from IfIncludes(category, target) refuses the move with
            // TargetIsChildOfSource before the server is called.
            if (tree.IfIncludes(category, target))
                throw new AccessCacheException(AccessCacheExceptionType.TargetIsChildOfSource);

            //kiem tra ton tai danh muc voi ten
            var id = GetCategoryId(category.CategoryName, targetId);
            // The name check runs against the target's children using the folder's current name; a
            // match throws DuplicateName carrying that sibling's name.
            if (id != Guid.Empty)
            {
                var value = repository.GetEntityName(new Entity(EntityType.Category, id));
                throw new AccessCacheException(AccessCacheExceptionType.DuplicateName, value);
            }

            // The server move comes first; if it throws, the tree is untouched and the finally
            // block still releases the lock.
            server.CategoryDB.Move(categoryId, targetId);
            movedItem = (CategoryItem)tree.MoveItem(new CategoryItem(categoryId), new CategoryItem(targetId));
            movedItem.ParentId = targetId;
            var item = (CategoryItem)tree.GetItem(new CategoryItem(targetId));
            // The new path is the target's path, then string-table entry 136, then the folder
            // name; a target path T and name N give T + entry 136 + N.
            movedItem.Path = item.Path + StringTable.GetString(136) + movedItem.Name;
            tree.UpdateItem(movedItem);
        }
        finally
        {
            repository.GetLock().ReleaseWriterLock();
        }

        // The target passed with the event is looked up again after the lock, as a fresh read from
        // the cache.
        EntityItemEvents.RaiseMoveEntityItem(sender, movedItem, CategoryFromCategoryId(targetId));

        // Descendant paths still hold the old prefix until this call rewrites them from the moved
        // folder's new path.
        UpdateChildPaths(movedItem);
    }

    /// <summary>
    ///     Hàm update danh mục
    /// </summary>
    /// <param name="sender">Form bắn event</param>
    /// <param name="category">Thông tin danh mục</param>
    public void Update(object sender, CategoryLong category)
    {
        var id = category.Category.Id;

        var tree = repository.GetCategories();
        repository.GetLock().AcquireWriterLock(10000);
        CategoryItem updated;
        try
        {
            var current = (CategoryItem)tree.GetItem(new CategoryItem(id));
            // The sibling check uses the cached parent, not any ParentId in the incoming data, so
            // Update never moves a folder.
            var parentId = current.ParentId;
            //kiem tra ton tai danh muc voi ten
            var existingId = GetCategoryId(category.Category.Name, parentId);
            // A match with the folder's own id is allowed, so renaming "Docs" to "docs" succeeds
            // while taking the name of a different sibling throws DuplicateName.
            if (existingId != Guid.Empty && existingId != id)
            {
                var value = repository.GetEntityName(new Entity(EntityType.Category, existingId));
                throw new AccessCacheException(AccessCacheExceptionType.DuplicateName, value);
            }

            server.CategoryDB.Update(category);
            // Name, text and path are copied from the server's read-back, not from the caller's
            // object.
            category = server.CategoryDB.Read(id);
            updated = (CategoryItem)tree.GetItem(new CategoryItem(id));
            updated.CategoryName = category.Category.Name;
            updated.Text = category.Category.Name;
            updated.Path = category.Category.Path;
            tree.UpdateItem(updated);
        }
        finally
        {
            repository.GetLock().ReleaseWriterLock();
        }

        EntityItemEvents.RaiseUpdateEntityItem(sender, updated);

        // Children inherit the renamed path only through this call, made after the lock is
        // released.
        UpdateChildPaths(updated);
    }

    /// <summary>
    ///     Hàm delete danh mục
    /// </summary>
    /// <param name="sender">Form bắn event</param>
    /// <param name="categoryId">Id danh mục</param>
    public void Delete(object sender, Guid categoryId)
    {
        var tree = repository.GetCategories();
        var removedRelations = new List<EntityRelationItem>();

        repository.GetLock().AcquireWriterLock(10000);
        try
        {
            // Deleting is refused with NotOwnEntity unless EntityRelationDB.IfOwnEntity confirms
            // the current user owns the folder.
            if (!EntityRelationDB.IfOwnEntity(EntityType.Category, categoryId))
            {
                var value = repository.GetEntityName(new Entity(EntityType.Category, categoryId));
                throw new AccessCacheException(AccessCacheExceptionType.NotOwnEntity, value);
            }

            var deletedIds = new List<Guid>();
            // The folder is deleted on the server first, then each descendant one by one; a
            // failure part-way leaves the earlier server deletes done while the cache is not
            // changed at all.
            server.CategoryDB.Delete(categoryId, userEntity);
            deletedIds.Add(categoryId);

            foreach (CategoryItem childItem in tree.GetChildItemsRecursive(new CategoryItem(categoryId)))
            {
                server.CategoryDB.Delete(childItem.CategoryId, userEntity);
                deletedIds.Add(childItem.CategoryId);
            }

            // Only the top folder is removed from the tree; deletedIds is what lets relations be
            // cleared for every descendant too.
            tree.RemoveItem(new CategoryItem(categoryId));
            foreach (var deletedId in deletedIds)
            {
                // Each id's relations are copied before they are removed, so RemoveLink events can
                // be raised for them afterwards.
                removedRelations.AddRange(repository.GetRelations().GetAllRelations(EntityType.Category, deletedId));
                repository.GetRelations().RemoveRelationsForEntity(new Entity(EntityType.Category, deletedId));
            }
        }
        finally
        {
            repository.GetLock().ReleaseWriterLock();
        }

        // The event carries a new CategoryItem built from the id and a null parent, because the
        // cached item is already gone from the tree.
        EntityItemEvents.RaiseRemoveEntityItem(sender, new CategoryItem(categoryId), null);

        foreach (EntityRelationItem item in removedRelations)
            EntityRelationEvents.RaiseRemoveLink(sender, item);
    }

    /// <summary>
    ///     Lấy Id category cua category trùng vớ tên và Id category cha
    /// </summary>
    /// <param name="categoryName">Tên danh mục</param>
    /// <param name="parentId">Id danh mục cha</param>
    /// <returns>Id danh muc</returns>
    public Guid GetCategoryId(string categoryName, Guid parentId)
    {
        var tree = repository.GetCategories();
        repository.GetLock().AcquireReaderLock(10000);
        try
        {
            // Only direct children are searched, and the first case-insensitive match wins;
            // Guid.Empty means no sibling has that name.
            foreach (CategoryItem childItem in tree.GetChildItems(new CategoryItem(parentId)))
                if (string.Compare(childItem.CategoryName, categoryName, StringComparison.OrdinalIgnoreCase) == 0)
                    return childItem.CategoryId;

            return Guid.Empty;
        }
        finally
        {
            repository.GetLock().ReleaseReaderLock();
        }
    }

    /// <summary>
    ///     Share category cho các user khác
    /// </summary>
    /// <param name="categoryId">Id of category to be shared</param>
    public void ShareToAllUsers(Guid categoryId)
    {
        var users = UserDB.ReadAll();

        // Reads the category from the server, so the owner and shared list are current rather than
        // taken from the cache.
        var category = Read(categoryId);
        var sharedToUsers = category.SharedToUsers;
        var anyMissing = false;
        // Checks that every user except the owner is in SharedToUsers. With users A (owner), B and
        // C and a shared list of [B], C is missing, so the list becomes [B, C].
        foreach (UserItem item in users)
        {
            bool isShared = false;
            foreach (var userId in sharedToUsers)
                if (userId == item.Id)
                    isShared = true;

            // anyMissing becomes true if any user other than the owner is still missing from the shared
            // list.
            if (!isShared && item.Id != category.Category.OwnerId) anyMissing = true;
        }

        if (anyMissing)
        {
            // The shared list is replaced with all non-owner users in UserDB order; when nobody is
            // missing, no server update is made, and the local cache is never touched here.
            List<Guid> userIds = new List<Guid>();
            foreach (UserItem item in users)
                if (item.Id != category.Category.OwnerId)
                    userIds.Add(item.Id);

            category.SharedToUsers = userIds;
            server.CategoryDB.Update(category);
        }
    }

    private EventArgs OnSynchronizeCategory(string _, object sender, EventArgs e)
    {
        // A direct cast, so any other EventArgs type throws. New and ShareWithAll both go to
        // OnNewCategory, Delete and Moved_Old_Parent both go to OnCategoryDeleted, and
        // NewRelation_Entity_Folder_Receive goes to OnCategoryMoved; other message types are
        // ignored.
        SynchronizeCategoryArgs args = (SynchronizeCategoryArgs)e;
        if (args.MessageType == CategoryMessageType.New)
            OnNewCategory(args);
        else if (args.MessageType == CategoryMessageType.NewRelation_Entity_Folder_Receive)
            OnCategoryMoved(args);
        else if (args.MessageType == CategoryMessageType.ShareWithAll)
            OnNewCategory(args);
        else if (args.MessageType == CategoryMessageType.Delete ||
                 args.MessageType == CategoryMessageType.Moved_Old_Parent)
            OnCategoryDeleted(args);
        else if (args.MessageType == CategoryMessageType.Update)
            OnCategoryUpdated(args);
        else if (args.MessageType == CategoryMessageType.NewRelation_Entity_Folder_Notify)
            OnNewEntityFolderRelation(args);
        else if (args.MessageType == CategoryMessageType.NewRelation_Folder_Entity_Notify)
            OnNewFolderEntityRelation(args);
        else if (args.MessageType == CategoryMessageType.RemoveFor_NewRelation_Folder_Entity_Notify)
            OnRemoveForNewFolderEntityRelation(args);
        else if (args.MessageType == CategoryMessageType.UpdateRelation_Folder_Entity)
        	OnUpdateFolderEntityRelation(args);
        // The handler always returns null.
        return null;
    }

    private void OnUpdateFolderEntityRelation(SynchronizeCategoryArgs e)
    {
        // Swaps the old relation for the new one; unlike most methods, both events are raised
        // while the writer lock is still held.
        repository.GetLock().AcquireWriterLock(10000);
        try
		{
			repository.GetRelations().RemoveRelationItem(new EntityRelationItem(e.OldRelation));
			EntityRelationEvents.RaiseRemoveLink(this, new EntityRelationItem(e.OldRelation));
			repository.GetRelations().AddRelationItem(new EntityRelationItem(e.Relation));
			EntityRelationEvents.RaiseNewLink(this, new EntityRelationItem(e.Relation));
		}
		finally
		{
			repository.GetLock().ReleaseWriterLock();
		}
    }
    
    private void OnRemoveForNewFolderEntityRelation(SynchronizeCategoryArgs e)
    {
        // Takes the side that is not a category: for Category→Contact the right side, and for
        // Contact→Category (RightType is Category) the left side.
        var entityId = e.Relation.RightType != EntityType.Category ? e.Relation.RightId : e.Relation.LeftId;
        var entityType = e.Relation.RightType != EntityType.Category ? e.Relation.RightType : e.Relation.LeftType;
        var entityItem = repository.GetEntity(new Entity(entityType, entityId));
        // An entity that is not cached needs no access check, so nothing happens.
        if (entityItem == null)
        {
            return;
        }
        
        bool hasAccess = false;
        // Access means the login user is in the server copy's SharedToUsers or is the owner.
        // Contact and company owners come from the cached item, project owners from the server
        // copy, and any other entity type is left without access and is removed.
        if (entityItem.EntityType == EntityType.Contact)
        {
            var contact = server.ContactDB.Read(entityItem.Id);
            foreach (var userId in contact.SharedToUsers)
            {
                if (userId == Global.LoginUserId)
                {
                    hasAccess = true;
                }
            }

            if (((IOwnerBase)entityItem).OwnerId == Global.LoginUserId)
            {
                hasAccess = true;
            }
        }
        else if (entityItem.EntityType == EntityType.Company)
        {
            var company = server.CompanyDB.Read(entityItem.Id);
            foreach (var userId in company.SharedToUsers)
            {
                if (userId == Global.LoginUserId)
                {
                    hasAccess = true;
                }
            }

            if (((IOwnerBase)entityItem).OwnerId == Global.LoginUserId)
            {
                hasAccess = true;
            }
        }
        else if (entityItem.EntityType == EntityType.Project)
        {
            var project = server.ProjectDB.Read(entityItem.Id);
            foreach (var userId in project.SharedToUsers)
            {
                if (userId == Global.LoginUserId)
                {
                    hasAccess = true;
                }
            }

            if (project.Project.OwnerId == Global.LoginUserId)
            {
                hasAccess = true;
            }
        }

        if (!hasAccess)
        {
            repository.RemoveEntity(new Entity(entityItem.EntityType, entityItem.Id));
            // For a project, the folder's Default link to it is also removed and announced.
            if (entityItem.EntityType == EntityType.Project)
            {
                // The link is built with e.Relation.LeftId as the category side and a Default
                // relation type.
                EntityRelationItem entityRelationItem = new EntityRelationItem(EntityType.Category, e.Relation.LeftId,
                    entityItem.EntityType, entityItem.Id, EntityRelationType.Default);
                repository.GetRelations().RemoveRelationItem(entityRelationItem);
                EntityRelationEvents.RaiseRemoveLink(this, entityRelationItem);
            }
            
            // The removal is announced with a clone, because the cached entity has just been taken
            // out of the repository.
            EntityItemEvents.RaiseRemoveEntityItem(this, entityItem.Clone(), null);
        }
    }

    private void OnNewFolderEntityRelation(SynchronizeCategoryArgs e)
    {
        var entityId = e.Relation.RightType != EntityType.Category ? e.Relation.RightId : e.Relation.LeftId;
        var entityType = e.Relation.RightType != EntityType.Category ? e.Relation.RightType : e.Relation.LeftType;
        var entityItem = repository.GetEntity(new Entity(entityType, entityId));
        if (entityItem == null)
        {
            return;
        }

        // The relation in the message is dropped from the cache and announced first, whether or
        // not the user keeps access to the entity.
        EntityRelationItem entityRelationItem = new EntityRelationItem(e.Relation);    
        repository.GetRelations().RemoveRelationItem(entityRelationItem);
        EntityRelationEvents.RaiseRemoveLink(this, entityRelationItem);
        
        bool hasAccess = false;
        if (entityItem.EntityType == EntityType.Contact)
        {
            var contact = server.ContactDB.Read(entityItem.Id);
            foreach (var userId in contact.SharedToUsers)
            {
                if (userId == Global.LoginUserId)
                {
                    hasAccess = true;
                }
            }

            if (((IOwnerBase)entityItem).OwnerId == Global.LoginUserId)
            {
                hasAccess = true;
            }
        }
        else if (entityItem.EntityType == EntityType.Company)
        {
            var company = server.CompanyDB.Read(entityItem.Id);
            foreach (var userId in company.SharedToUsers)
            {
                if (userId == Global.LoginUserId)
                {
                    hasAccess = true;
                }
            }

            if (((IOwnerBase)entityItem).OwnerId == Global.LoginUserId)
            {
                hasAccess = true;
            }
        }
        else if (entityItem.EntityType == EntityType.Project)
        {
            var project = server.ProjectDB.Read(entityItem.Id);
            foreach (var userId in project.SharedToUsers)
            {
                if (userId == Global.LoginUserId)
                {
                    hasAccess = true;
                }
            }

            if (project.Project.OwnerId == Global.LoginUserId)
            {
                hasAccess = true;
            }
        }

        // Only the entity is removed here; its other links are left as they are.
        if (!hasAccess)
        {
            repository.RemoveEntity(new Entity(entityItem.EntityType, entityItem.Id));
            EntityItemEvents.RaiseRemoveEntityItem(this, entityItem.Clone(), null);
        }
    }
    
    private void OnNewEntityFolderRelation(SynchronizeCategoryArgs e)
    {
        var entityId = e.Relation.RightType != EntityType.Category ? e.Relation.RightId : e.Relation.LeftId;
        var entityType = e.Relation.RightType != EntityType.Category ? e.Relation.RightType : e.Relation.LeftType;

        // The entity is fetched from the server and added to the repository before the writer lock
        // is taken.
        var newItem = CommonDB.GetItemFromServer(new Entity(entityType, entityId));
        repository.AddEntity(newItem);
        
        List<EntityRelationItem> newRelations = new List<EntityRelationItem>();
        
        repository.GetLock().AcquireWriterLock(10000);
        try
        {
            if (entityType == EntityType.Project)
            {
                var project = server.ProjectDB.Read(entityId);
                // Participant handling happens only for projects with AllowEditAll set; for any
                // other project or entity type, only the relation in the message and the entity's
                // Default links get added.
                if (project.Project.AllowEditAll)
                {
                    var participants = server.ProjectDB.FindAllParticipantsFromProjectId(project.Project.Id);
                    var contactIds = new List<Guid>();
                    var companyIds = new List<Guid>();
                    foreach (var participant in participants)
                    {
                        if (participant.ParticipantType == UserEntityType.User)
                        {
                            // The first pass collects, without duplicates, the contact and company
                            // ids of User participants that are not owned by the repository owner
                            // and not yet cached, so they can be fetched in one call per type.
                            if (participant.OwnerId != repository.GetOwnerEntity().Id &&
                                repository.GetEntity(participant.ParticipantEntity) == null)
                            {
                                if (participant.ParticipantEntity.EntityType == EntityType.Contact)
                                {
                                    if (!contactIds.Contains(participant.ParticipantEntity.Id))
                                        contactIds.Add(participant.ParticipantEntity.Id);
                                } else if (participant.ParticipantEntity.EntityType == EntityType.Company)
                                {
                                    if (!companyIds.Contains(participant.ParticipantEntity.Id))
                                        companyIds.Add(participant.ParticipantEntity.Id);
                                }
                            }
                        }
                    }

                    
                    // The second pass adds a RelateProject link from the project to each User
                    // participant, skipping links the cache already holds; only the newly added
                    // ones are announced later.
                    foreach (var participant in participants)
                    {
                        EntityRelationItem participantRelation = null;
                        if (participant.ParticipantType == UserEntityType.User)
                        {
                            participantRelation = new EntityRelationItem(EntityType.Project, participant.ProjectId, participant.ParticipantEntity.EntityType,
                                participant.ParticipantEntity.Id, EntityRelationType.RelateProject);
                        }
                        if (participantRelation != null && !repository.GetRelations().ContainsRelation(participantRelation))
                        {
                            repository.GetRelations().AddRelationItem(participantRelation);
                            newRelations.Add(participantRelation);
                        }
                    }
                    
                    // Fetching is skipped for empty id lists, so no server call is made when every
                    // participant is already cached.
                    if (contactIds.Count > 0)
                    {
                        var contacts = server.ContactDB.ContactFromIds(contactIds);
                        foreach (var item in contacts)
                        {
                            repository.AddEntity(new ContactItem(item));
                        }
                    }

                    if (companyIds.Count > 0)
                    {
                        var companies = server.CompanyDB.CompanyFromIds(companyIds);
                        foreach (var item in companies)
                        {
                            repository.AddEntity(new CompanyItem(item));
                        }
                    }
                }
            }
        }
        finally
        {
            repository.GetLock().ReleaseWriterLock();
        }

        // Add events go out only for companies, contacts and projects; project participant links
        // are announced after the project itself so listeners already know the project.
        if (entityType == EntityType.Company || entityType == EntityType.Contact)
        {
            EntityItemEvents.RaiseAddEntityItem(this, newItem.Clone(), null);
        }   
        else if (entityType == EntityType.Project)
        {
            //Gui tin hieu cap nhat project
            EntityItemEvents.RaiseAddEntityItem(this, newItem.Clone(), null);
            
            foreach (var item in newRelations)
            {
                EntityRelationEvents.RaiseNewLink(this,
                    item.Clone());
            }
        }
        
        EntityRelationItem relation = new EntityRelationItem(e.Relation);
        // The relation from the message is added under a second, separate lock and announced
        // before the entity's own Default links are loaded.
        repository.GetLock().AcquireWriterLock(10000);
        try
        {
            repository.GetRelations().AddRelationItem(relation);
        }
        finally
        {
            repository.GetLock().ReleaseWriterLock();
        }
        EntityRelationEvents.RaiseNewLink(this, relation);
        
        AddEntityRelations(newItem);
    }

    private void AddEntityRelations(IEntityItem item)
    {
        if (item == null)
        {
            return;
        }

        //Them cac record lien quan
        try
        {
            // A Default link is added only when the other entity is already cached and the link is
            // not already present; each link takes the writer lock on its own.
            var relations = ServerProvider.Server.EntityRelationDB.ListAllEntities(item.EntityType, item.Id, EntityRelationType.Default);
            if (relations != null)
            {
                ArrayList newRelations = new ArrayList();
                foreach (var entity in relations)
                {
                    var relation = new EntityRelationItem(item.EntityType, item.Id, entity.EntityType, entity.Id, EntityRelationType.Default);
                    var record = repository.GetEntity(entity);
                    if (record != null && !repository.GetRelations().ContainsRelation(relation))
                    {
                        repository.GetLock().AcquireWriterLock(10000);
                        try
                        {
                            repository.GetRelations().AddRelationItem(relation);
                        }
                        finally
                        {
                            repository.GetLock().ReleaseWriterLock();
                        }
                        newRelations.Add(relation);
                    }
                }

                foreach (EntityRelationItem addedRelation in newRelations)
                {
                    EntityRelationEvents.RaiseNewLink(this,
                        addedRelation.Clone());
                }
            }
        }
        catch (Exception e)
        {
            // Errors are logged and swallowed; links added before a failure stay in the cache, but
            // none of the NewLink events are raised.
            logger.LogError(e, StringTable.GetString(142));
        }
    }
    
    private void OnNewCategory(SynchronizeCategoryArgs e)
    {
        logger.LogDebug(StringTable.GetString(206));
        IEntityItem item = null;
        repository.GetLock().AcquireWriterLock(10000);
        try
        {
            Entity entity = new Entity(EntityType.Category, e.Category.Id);
            // An already-cached category is ignored, so a repeated New or ShareWithAll message
            // changes nothing.
            if (repository.GetEntity(entity) == null)
            {
                item = CommonDB.GetItemFromServer(entity);
                repository.AddEntity(item);
                // The user's full category list is loaded from the server so the new folder's
                // whole subtree can be rebuilt beneath it.
                var categories = server.CategoryDB.LoadAllCategoriesByUserId(userEntity.Id);
                AddChildItems(repository.GetCategories(), (CategoryItem)item, categories);
            }
        }
        finally
        {
            repository.GetLock().ReleaseWriterLock();
        }

        if (item != null)
        {
            // The parent is looked up after the lock is released; RaiseCategoryAdded clones it, so
            // it has to be present in the cache.
            RaiseCategoryAdded(item,
                CategoryFromCategoryId(e.Category.ParentId));
        }
    }

    private void RaiseCategoryAdded(IEntityItem catalogToAdd, IEntityItem targetCategory)
    {
        if (catalogToAdd != null)
        {
            // Clones with Nodes cleared carry a single node each, so listeners get no child nodes
            // with the event.
            CategoryItem item = (CategoryItem)catalogToAdd.Clone();
            item.Nodes.Clear();
            CategoryItem target = (CategoryItem)targetCategory.Clone();
            target.Nodes.Clear();

            EntityItemEvents.RaiseAddEntityItem(this, item, target);
            // The server lists the contact ids and then the company ids linked to the folder with
            // a Default relation; AddCategoryEntities caches any that are missing and links them.
            var entityIds = server.EntityRelationDB.ListAllIds(EntityType.Category,
                catalogToAdd.Id,
                EntityType.Contact, EntityRelationType.Default);

            AddCategoryEntities(catalogToAdd.Id,
                EntityType.Contact, entityIds);
            
            entityIds = server.EntityRelationDB.ListAllIds(EntityType.Category,
                catalogToAdd.Id,
                EntityType.Company, EntityRelationType.Default);

            AddCategoryEntities(catalogToAdd.Id,
                EntityType.Company, entityIds);

            // Recursion announces each child under its parent's clone, so folder F with children G
            // and H yields F under its parent, then G under F and H under F, each with its own
            // contacts and companies.
            foreach (CategoryItem childItem in repository.GetCategories().GetChildItems((CategoryItem)catalogToAdd))
            {
                CategoryItem child = (CategoryItem)childItem.Clone();
                child.Nodes.Clear();
                RaiseCategoryAdded(child, item);
            }
        }
    }

    private void AddCategoryEntities(Guid sourceId, EntityType entityType, IEnumerable<Guid> entityIds)
    {
        foreach (Guid entityId in entityIds)
        {
            // An entity missing from the cache is fetched from the server, cached and announced
            // before its link is added.
            IEntityItem entityItem = repository.GetEntity(new Entity(entityType, entityId));
            if (entityItem == null)
            {
                entityItem = CommonDB.GetItemFromServer(new Entity(entityType, entityId));
                repository.AddEntity(entityItem);
                EntityItemEvents.RaiseAddEntityItem(this, entityItem.Clone(), null);
            }

            EntityRelationItem item = new EntityRelationItem(EntityType.Category, sourceId, entityType, entityId,
                EntityRelationType.Default);

            // The lock covers only the relation insert; the fetch and the events run outside it.
            repository.GetLock().AcquireWriterLock(10000);
            try
            {
                repository.GetRelations().AddRelationItem(item);
            }
            finally
            {
                repository.GetLock().ReleaseWriterLock();
            }
            EntityRelationEvents.RaiseNewLink(this, item);
        }
    }

    private void OnCategoryUpdated(SynchronizeCategoryArgs e)
    {
        logger.LogDebug(StringTable.GetString(250));
        var tree = repository.GetCategories();

        CategoryItem category;
        repository.GetLock().AcquireWriterLock(10000);
        try
        {
            category = (CategoryItem)tree.GetItem(new CategoryItem(e.Category.Id));
            if (category != null)
            {
                // Name, path and text come straight from the message.
                category.CategoryName = e.Category.Name;
                category.Path = e.Category.Path;
                category.Text = e.Category.Name;
                tree.UpdateItem(category);
                // A changed ParentId moves the folder only when the new parent is cached; its path
                // is then rebuilt from the parent's path, entry 136 and the name.
                if (category.ParentId != e.Category.ParentId)
                {
                    Entity entity = new Entity(EntityType.Category, e.Category.ParentId);
                    CategoryItem parent = (CategoryItem)repository.GetEntity(entity);
                    if (parent != null)
                    {
                        CategoryItem moved = (CategoryItem)tree.MoveItem(category, parent);
                        moved.ParentId = parent.CategoryId;
                        moved.Path = parent.Path + StringTable.GetString(136) + moved.Name;
                        tree.UpdateItem(moved);
                    }
                }
            }
        }
        finally
        {
            repository.GetLock().ReleaseWriterLock();
        }

        if (category != null)
        {
            EntityItemEvents.RaiseUpdateEntityItem(this, category);
            // Descendant paths are refreshed after the update event has been raised.
            UpdateChildPaths(category);
        }

        // The move was applied, and is announced, only when the new parent is cached.
        var target = CategoryFromCategoryId(e.Category.ParentId);
        if (category != null && category.ParentId != e.Category.ParentId && target != null)
        {
            EntityItemEvents.RaiseMoveEntityItem(this, (IEntityItem)category.Clone(),
                (IEntityItem)target.Clone());
            CategoryItem movedItem = (CategoryItem)tree.GetItem(category);
            UpdateChildPaths(movedItem);
        }
    }

    private void OnCategoryDeleted(SynchronizeCategoryArgs e)
    {
        logger.LogDebug(StringTable.GetString(300));
        var tree = repository.GetCategories();
        CategoryItem category;
        var removedItems = new List<IEntityItem>();
        repository.GetLock().AcquireWriterLock(10000);
        try
        {
            Entity entity = new Entity(EntityType.Category, e.Category.Id);
            category = (CategoryItem)repository.GetEntity(entity);
            if (category != null)
            {
                // The folder and its descendants are scanned for items they own.
                foreach (CategoryItem childItem in tree.GetChildItemsRecursive(category).Prepend(category))
                foreach (Entity relItem in EntityRelationDB.ListAllEntities(EntityType.Category,
                             childItem.Id, EntityRelationType.Default))
                {
                    IEntityItem relEntity = CommonDB.GetEntityItem(relItem);
                    // Only entities owned by another user and not flagged IfSystem can be dropped.
                    if (relEntity != null && ((IOwnerBase)relEntity).OwnerId != Global.LoginUserId && !relEntity.IfSystem)
                    {
                        var ids = EntityRelationDB.ListAllIds(relEntity.EntityType, relEntity.Id,
                            EntityType.Category, EntityRelationType.Default);
                        
                        // An entity is dropped when EntityRelationDB lists just one category link
                        // for it. A shared contact linked to this folder alone gives one id and is
                        // removed; one also filed in a second folder gives two ids and stays.
                        bool delete = ids.Length == 1;
                        if (delete)
                        {
                            repository.RemoveEntity(relItem);
                            
                            removedItems.Add(relEntity);
                        }
                    }
                }

                // Removing the top folder from the tree is done after the scan, because the scan
                // walks its descendants in that same tree.
                tree.RemoveItem(category);
            }
        }
        finally
        {
            repository.GetLock().ReleaseWriterLock();
        }

        if (category != null)
        {
            // The parent passed with the event is looked up after the lock is released; removed
            // entities are announced after the folder.
            EntityItemEvents.RaiseRemoveEntityItem(this, category,
                CategoryFromCategoryId(e.Category.ParentId));
        }

        foreach (IEntityItem removedItem in removedItems.ToArray())
            EntityItemEvents.RaiseRemoveEntityItem(this, removedItem, null);
    }

    private void OnCategoryMoved(SynchronizeCategoryArgs e)
    {
        var tree = repository.GetCategories();
        logger.LogDebug(StringTable.GetString(350));

        CategoryItem catalogMoved;
        repository.GetLock().AcquireWriterLock(10000);
        try
        {
            Entity entity = new Entity(EntityType.Category, e.Category.Id);
            Entity parentEntity = new Entity(EntityType.Category, e.Category.ParentId);
            catalogMoved = (CategoryItem)repository.GetEntity(entity);
            CategoryItem parentItem = (CategoryItem)repository.GetEntity(parentEntity);
            // The folder and its new parent must both be cached; otherwise the tree is left
            // unchanged.
            if (catalogMoved != null && parentItem != null)
            {
                CategoryItem moved = (CategoryItem)tree.MoveItem(catalogMoved, parentItem);
                moved.ParentId = parentItem.CategoryId;
                // The path is rebuilt as the parent's path, then string-table entry 136, then the
                // name.
                moved.Path = parentItem.Path + StringTable.GetString(136) + moved.Name;
                tree.UpdateItem(moved);
            }
        }
        finally
        {
            repository.GetLock().ReleaseWriterLock();
        }

        // The move was applied, and is announced, only when the new parent is cached.
        var target = CategoryFromCategoryId(e.Category.ParentId);
        if (catalogMoved != null && target != null)
        {
            EntityItemEvents.RaiseMoveEntityItem(this,
                (IEntityItem)catalogMoved.Clone(), (IEntityItem)target.Clone());
            CategoryItem movedItem = (CategoryItem)tree.GetItem(catalogMoved);
            UpdateChildPaths(movedItem);
        }
    }

    public void SetRepository(EntityRepository entityRepository)
    {
        repository = entityRepository;
    }

    public void Load()
    {
        // The user entity must be set before LoadTree, because LoadTree loads categories by
        // userEntity.Id.
        userEntity = new Entity(EntityType.User, repository.ownerId);
        LoadTree(repository.GetCategories());
    }

    private void LoadTree(ItemTree tree)
    {
        try
        {
            // Timings for the server fetch and the tree build are logged separately at debug
            // level.
            var utcNow = DateTime.UtcNow;
            logger.LogDebug(StringTable.GetString(396));
            var category = server.CategoryDB.CategoryRoot();
            var categories = server.CategoryDB.LoadAllCategoriesByUserId(userEntity.Id);
            var fetchTime = DateTime.UtcNow - utcNow;
            logger.LogDebug(
                StringTable.GetString(448),
                fetchTime.TotalMilliseconds, categories.Count);
            logger.LogDebug(StringTable.GetString(572));
            utcNow = DateTime.UtcNow;
            // Icon indexes go onto the tree before the root is created so that new nodes can use
            // them.
            tree.IndexNode = indexNode;
            tree.IndexOpen = indexOpen;
            tree.IndexRoot = indexRoot;
            // The root is marked Shared. Children get Owner or Shared from their owner in
            // AddChildItems.
            tree.RootItem = new CategoryItem(category) { UserType = UserType.Shared };
            tree.RootItem.ImageIndex = tree.RootItem.SelectedImageIndex = indexRoot;
            AddChildItems(tree, (CategoryItem)tree.RootItem, categories);

            var buildTime = DateTime.UtcNow - utcNow;
            logger.LogDebug(StringTable.GetString(652),
                buildTime.TotalMilliseconds);
        }
        catch (Exception e)
        {
            // Any failure is logged and swallowed, leaving the tree as far as it was built.
            logger.LogError(e, StringTable.GetString(750));
        }
    }

    private static IList<Category> GetChildCategories(Guid parentId, IEnumerable<Category> categories)
    {
        // Each call scans the whole list. Excluding an item whose ParentId equals its own Id keeps
        // AddChildItems from recursing into that same item forever.
        return categories.Where(t => t.ParentId == parentId && t.Id != parentId).ToList();
    }

    private void AddChildItems(ItemTree tree, CategoryItem category,
        IList<Category> categories)
    {
        // Depth-first: each child is added to the tree and then gets its own children before the
        // next sibling is handled.
        foreach (Category c in GetChildCategories(category.CategoryId, categories))
        {
            CategoryItem item = new CategoryItem(c)
            {
                UserType = c.OwnerId == Global.LoginUserId ? UserType.Owner : UserType.Shared
            };
            tree.AddItem(item, category);
            AddChildItems(tree, item, categories);
        }
    }

    private void UpdateChildPaths(CategoryItem category)
    {
        ItemTree tree = repository.GetCategories();


        // Maps ids to items so each popped item can find its parent's path via ParentId; Add
        // throws ArgumentException if an id shows up twice.
        IDictionary<Guid, CategoryItem> dictionary = new Dictionary<Guid, CategoryItem>();
        dictionary.Add(category.CategoryId, category);
        Stack<CategoryItem> stack = new Stack<CategoryItem>();
        foreach (CategoryItem childItem in tree.GetChildItems(category))
        {
            dictionary.Add(childItem.CategoryId, childItem);
            stack.Push(childItem);
        }

        // An iterative walk with a stack. The starting folder's path is taken as already correct
        // and is not announced; each descendant's path is rebuilt only after its parent's. With
        // start A at path P, child B becomes P + entry 136 + B, and grandchild C becomes B's new
        // path + entry 136 + C.
        while (stack.Count > 0)
        {
            CategoryItem categoryItem = stack.Pop();
            categoryItem.Path = dictionary[categoryItem.ParentId].Path + StringTable.GetString(136) +
                                categoryItem.Name;
            // The update event is raised with a null sender for each rewritten descendant.
            EntityItemEvents.RaiseUpdateEntityItem(null, categoryItem);
            foreach (CategoryItem childItem in tree.GetChildItems(categoryItem))
            {
                dictionary.Add(childItem.CategoryId, childItem);
                stack.Push(childItem);
            }
        }
    }
}
