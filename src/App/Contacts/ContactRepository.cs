/*
 * Keeps a local cache of contacts and their relations in step with the server's contact data.
 * Insert, Update and Delete validate the change and call the server's ContactDB, then change the
 * shared EntityRepository under its writer lock, and raise item and link events only once that
 * lock is released. Channel events from OnSynchronizeContactEvent change the same cache when
 * contacts are added, updated or deleted by others. SetEntityCache must run before any member that
 * touches _repository, and Load before any member that uses _addressBookEntity, because neither
 * field is assigned anywhere else.
 */
namespace App.Contacts {
    using EntityCache;
    using Microsoft.Extensions.Logging;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using PELDEBEX.Client.Access.Cache;
    using static PELDEBEX.Client.Access.Cache.Shared;
    using PELDEBEX.Client.Access.Proxy;
    using PELDEBEX.Client.Framework;
    using PELDEBEX.Client.Framework.Business;
    using PELDEBEX.Client.Framework.Default.EventArgs;
    using PELDEBEX.ServerCluster.Client;
    using PELDEBEX.ServerCluster.Entity;
    using PELDEBEX.ServerCluster.Object;
    using PELDEBEX.ServerCluster.Property;
    using PELDEBEX.Utils.Common;

    /// <summary>
    /// Provides methods to manage contacts in local cache
    /// </summary>
    internal class ContactRepository : PELDEBEX.Client.Framework.Business.IContactDB {
        /// <summary>
        /// The logger category is the declaring type, found by reflection from the field
        /// initializer.
        /// </summary>
        private static readonly ILogger _logger = AppLogger.CreateLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Taken once from ServerProvider in the constructor; every server-side read and write of
        /// contacts goes through its ContactDB.
        /// </summary>
        private readonly IClientImpl _server;
        /// <summary>
        /// Shared entity cache that holds contacts, relations and the reader/writer lock; it stays
        /// null until SetEntityCache is called.
        /// </summary>
        private EntityRepository _repository;
        /// <summary>
        /// Address book of the cache owner, built in Load and used to scope the e-mail lookups.
        /// </summary>
        private Entity _addressBookEntity;
        /// <summary>
        /// Single shared instance, created lazily by GetInstance.
        /// </summary>
        private static ContactRepository _instance = null;

        /// <summary>
        /// Private, so instances come only from GetInstance; creating one also registers the
        /// contact synchronization handler once.
        /// </summary>
        private ContactRepository() {
            _server = ServerProvider.Server;
            AttachEvent();
        }

        /// <summary>
        /// The first call creates the instance and every later call returns that same object.
        /// </summary>
        public static ContactRepository GetInstance() {
            return _instance ?? (_instance = new ContactRepository());
        }

        /// <summary>
        /// Reads the full contact from the server; the local cache is not consulted.
        /// </summary>
        public ContactLong Read(Guid id) {
            return _server.ContactDB.Read(id);
        }

        /// <summary>
        /// Create an instance of ContactItem from server.
        /// </summary>
        /// <param name="id">Contact id at server</param>
        /// <returns>An instance of ContactItem</returns>
        public ContactItem ContactFromContactId(Guid id) {
            // Looks the contact up in the local cache by a contact-typed entity key; the cast
            // means the cached item must be a ContactItem.
            return (ContactItem)_repository.GetEntity(new Entity(EntityType.Contact, id));
        }

        /// <summary>
        /// Takes ids from the server and items from the cache. Ids with no cached item are skipped,
        /// so the result can be shorter than totalCount.
        /// </summary>
        public IList<ContactItem> GetLastModifiedContacts(int totalCount) {
            IList<ContactItem> contacts = new List<ContactItem>();

            // Any failure, including one while getting the reader lock, is logged and swallowed.
            // The caller then gets the contacts collected so far, possibly an empty list.
            try {
                //get last modified n contacts id
                IList<Guid> ids = _server.ContactDB.GetLastModifiedIds(totalCount, _addressBookEntity);

                //load data from cache
                _repository.GetLock().AcquireReaderLock(10000);
                // The inner try ensures the reader lock is released even when a cache lookup
                // throws.
                try {
                    foreach (Guid id in ids) {
                        // The 'as' cast yields null for a missing or non-contact item, and the
                        // next check drops it. The list keeps the server's id order.
                        ContactItem item = _repository.GetContacts().GetItem(id) as ContactItem;
                        if (item != null)
                            contacts.Add(item);
                    }
                    return contacts;
                }
                finally {
                    _repository.GetLock().ReleaseReaderLock();
                }
            }
            catch (Exception ex) {
                _logger.LogError(ex, "An error occurs when get the last modified contacts.");
            }

            return contacts;
        }

        /// <summary>
        /// Returns the cache's own item list without taking the lock; ContactsFromEntity calls it
        /// while already holding the reader lock.
        /// </summary>
        public IList<ContactItem> LoadAllContacts() {
            return _repository.GetContacts().GetAllItems();
        }

        /// <summary>
        /// Only Default and Staff relation types filter by the parent's related contact ids. Any
        /// other relation type returns every cached contact.
        /// </summary>
        public ContactItem[] ContactsFromEntity(IEntityItem parentEntity, EntityRelationType relationType) {
            _repository.GetLock().AcquireReaderLock(10000);

            try {
                // The ids are resolved through ContactFromContactId, and ids whose cache entry is
                // null are dropped. For example, three related ids with one missing from the cache
                // give two contacts.
                if (relationType == EntityRelationType.Default || relationType == EntityRelationType.Staff) {
                    IList<Guid> ids = _repository.GetRelations().GetRelatedIds
                        (parentEntity.EntityType, parentEntity.Id, EntityType.Contact, relationType);
                    return ids.Select(ContactFromContactId).Where(item => item != null).ToArray();
                }

                //get all contacts!
                return LoadAllContacts().ToArray();
            }
            finally {
                // Released in finally, so the lock is freed on both the filtered and the
                // all-contacts return paths.
                _repository.GetLock().ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Validates the contact, widens its shared users, inserts it on the server and then into
        /// the cache with its relations. All of this happens under one writer lock, and events are
        /// raised after the lock is released.
        /// </summary>
        public Guid Insert(object sender, ContactLong contact) {
            // Collects the relations added under the lock so NewLink events can be raised after it
            // is released.
            ArrayList relations = new ArrayList();

            _repository.GetLock().AcquireWriterLock(10000);

            ContactItem cItem;

            // If validation throws, the finally still releases the lock, and no server insert or
            // event happens.
            try {
                //1. validate no duplicate email address at same address book
                for (int i = 0; i < contact.EmailAddresses.Count; i++) {
                    // The address is rejected only when a contact other than this one already owns
                    // it in the same address book. An owner with the contact's own id passes.
                    Entity addressOwner = CommonDB.GetEntitiesFromEmailAddress(_addressBookEntity.Id, contact.EmailAddresses[i].Email)
                        .FirstOrDefault(e => e.EntityType == EntityType.Contact); //这里为了创建新contact是否会造成重复的email
                    // Example: if an address already belongs to contact B and the new contact is
                    // A, the Insert fails with DuplicateEmailAddress naming B.
                    if (addressOwner != null && !addressOwner.Equals(new Entity(EntityType.Contact, contact.Contact.Id))) {
                        string entityName = _repository.GetEntityName(addressOwner);
                        _logger.LogError("信息管理--添加联系人】--[发生错误]--》错误信息:{EntityName} exists already.", entityName);
                        throw new AccessCacheException(AccessCacheExceptionType.DuplicateEmailAddress,
                            "“" + entityName + "” exists already.");
                    }
                }

                //2. Move contact's categories to shared categories list
                if (contact.BusinessEntities != null) {
                    // Only Category business entities feed the shared-user merge; other entity
                    // types are linked as relations later but do not affect SharedToUsers.
                    for (int i = 0; i < contact.BusinessEntities.Count; i++) {
                        if (contact.BusinessEntities[i].EntityType == EntityType.Category) {
                            Guid categoryId = contact.BusinessEntities[i].Id;
                            CategoryLong category = CategoryDB.Read(categoryId);
                            // When several shared categories are attached, the users of each one
                            // are added to SharedToUsers.
                            if (category.SharedToUsers.Count > 0) {
                                List<Guid> shareToUsers = new List<Guid>();
                                foreach (Guid userId in category.SharedToUsers) {
                                    // The login user is never added to the list. Example: for a
                                    // category shared to {L, U1} with owner O, where L is the
                                    // login user, U1 and O are added.
                                    if (userId != PELDEBEX.Client.Global.Global.LoginUserId)
                                        shareToUsers.Add(userId);
                                }
                                if (category.Category.OwnerId != PELDEBEX.Client.Global.Global.LoginUserId)
                                    shareToUsers.Add(category.Category.OwnerId); //add category owner to shared list

                                // Union removes duplicates, so users shared through several
                                // categories appear once.
                                contact.SharedToUsers = contact.SharedToUsers.Union(shareToUsers).ToList();
                            }
                        }
                    }
                }

                // The server's returned contact replaces the argument, so the cache item and the
                // returned id come from the server's version.
                contact = _server.ContactDB.Insert(contact);
                cItem = new ContactItem(contact);
                // The cache item is keyed by the id of the item built from the server's contact.
                _repository.GetContacts().Insert(cItem.Id, cItem);

                //insert contact category relations
                if (contact.BusinessEntities != null) {
                    // Every business entity, whatever its type, gets a Default relation from this
                    // contact.
                    for (int i = 0; i < contact.BusinessEntities.Count; i++) {
                        EntityRelationItem relation = new EntityRelationItem(
                            EntityType.Contact, contact.Contact.Id, contact.BusinessEntities[i].EntityType, contact.BusinessEntities[i].Id, EntityRelationType.Default);
                        _repository.GetRelations().AddRelationItem(relation);
                        relations.Add(relation);
                    }
                }
            }
            finally {
                // Released before the events are raised, so handlers that read the cache do not
                // run while this writer lock is held.
                _repository.GetLock().ReleaseWriterLock();
            }

            //send client event notification after releasing the lock!
            EntityItemEvents.RaiseAddEntityItem(sender, cItem.Clone(), null);
            foreach (EntityRelationItem relation in relations) {
                EntityRelationEvents.RaiseNewLink(sender, relation.Clone());
            }

            // Returns the id from the server's version of the contact.
            return contact.Contact.Id;
        }

        /// <summary>
        /// 更新contact,并且更新缓存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="contact"></param>
        public void Update(object sender, ContactLong contact) {
            // The server is updated first; the cache is changed only if this call does not throw.
            _server.ContactDB.Update(contact);

            //update cache data
            UpdateCache(sender, contact);
        }
        /// <summary>
        /// 更新联系人合联系人关系
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="contact"></param>
        public void UpdateCache(object sender, ContactLong contact) {
            // Relations are synchronized first; the comment in the block below relies on the
            // relation handlers having already updated the cache.
            if (contact.BusinessEntities != null) //联系人关系
                CheckRelationChange(contact);

            // Cached fields are refreshed only when OwnerEntity is null; otherwise only the
            // relations above are synchronized.
            if (contact.OwnerEntity == null) {
                //update information of a shared contact

                Guid id = contact.Contact.Id;

                //update cache item
                _repository.GetLock().AcquireWriterLock(10000);

                // A clone of the cached item is changed and then written back through Update, not
                // edited in place.
                try {
                    //cache data has been updated by relation handler
                    ContactItem item = (ContactItem)((ContactItem)_repository.GetContacts().GetItem(id)).Clone();

                    //update basic information
                    item.FirstName = contact.Contact.FirstName;
                    // Only the default e-mail and post address are kept; if none is marked
                    // default, the field stays null.
                    item.LastName = contact.Contact.LastName;
                    item.EmailAddress = null;
                    foreach (EmailAddress email in contact.EmailAddresses)
                        if (email.IsDefault) {
                            item.EmailAddress = email.Email;
                            break;
                        }
                    item.PostAddress = null;
                    foreach (PostAddress address in contact.PostAddresses)
                        if (address.IsDefault) {
                            item.PostAddress = address;
                            break;
                        }
                    item.Website = contact.Contact.Homepage;

                    // The IM fields become null when the contact has no IMAccount.
                    item.Skype = contact.IMAccount?.Skype;
                    item.Facebook = contact.IMAccount?.Facebook;
                    item.LinkedIn = contact.IMAccount?.LinkedIn;
                    item.Twitter = contact.IMAccount?.Twitter;

                    item.IsPurchased = contact.Contact.IsPurchased;
                    item.Prohibited = contact.Contact.Prohibited;
                    // The changed copy replaces the stored item, so the name and e-mail indexes follow.
                    _repository.GetContacts().Update(id, item);
                }
                finally {
                    // The update event is raised after release and carries the item read again
                    // from the cache, not the local clone.
                    _repository.GetLock().ReleaseWriterLock();
                }
                // Note the event item is re-read through ContactFromContactId after the lock has
                // been released.
                EntityItemEvents.RaiseUpdateEntityItem(sender, ContactFromContactId(id));
            }
        }

        /// <summary>
        /// 检查关系是否有变化
        /// </summary>
        /// <param name="contact"></param>
        private void CheckRelationChange(ContactLong contact) {
            // Every failure in this method is logged and swallowed, so relations changed before
            // the error stay changed.
            try {
                // The dictionary is used as a set of the category ids the contact should have.
                Dictionary<Guid, Guid> newCategoryIds = new Dictionary<Guid, Guid>();

                if (contact.BusinessEntities != null) {
                    foreach (Entity entity in contact.BusinessEntities) {
                        if (entity.EntityType == EntityType.Category) {
                            newCategoryIds[entity.Id] = entity.Id;

                            //insert new relation...(if any)
                            EntityRelationItem relation = new EntityRelationItem( //book-contact 节点关系
                                EntityType.Contact,
                                contact.Contact.Id, entity.EntityType, entity.Id, EntityRelationType.Default);

                            // The relation is inserted only when the server's list of this
                            // contact's category ids lacks the category, so existing links are not
                            // added twice.
                            if (!EntityRelationDB.ListAllIds(EntityType.Contact, contact.Contact.Id, EntityType.Category, EntityRelationType.Default).Contains(entity.Id)) {
                                EntityRelationDB.Insert(this, relation);
                            }
                        }
                    }
                }

                //remove obsolete relation
                foreach (Guid entityId in
                    EntityRelationDB.ListAllIds
                    (EntityType.Contact,
                    contact.Contact.Id,
                    EntityType.Category,
                    EntityRelationType.Default)) {
                    // Categories on the server that are no longer on the contact are removed. The
                    // relation object is taken from the local relation cache, matching the id on
                    // either side of the relation.
                    if (!newCategoryIds.ContainsKey(entityId)) {
                        EntityRelationDB.DeleteRemove
                            (this, _repository.GetRelations().GetRelations //删除book-contact关系
                            (EntityType.Contact, contact.Contact.Id, EntityType.Category, EntityRelationType.Default).First(r => r.LeftId == entityId || r.RightId == entityId));
                    }
                }

                //check all staff relations
                Dictionary<Guid, Guid> newUserIds = new Dictionary<Guid, Guid>();
                if (contact.BusinessEntities != null) {
                    foreach (Entity entity in contact.BusinessEntities) {
                        if (entity.EntityType == EntityType.Staff) {
                            newUserIds[entity.Id] = entity.Id;

                            //insert new relation...(if any)
                            EntityRelationItem relation = new EntityRelationItem(
                                EntityType.Contact,
                                contact.Contact.Id, entity.EntityType, entity.Id, EntityRelationType.Default);

                            if (!EntityRelationDB.Contains(relation)) {
                                EntityRelationDB.Insert(this, relation);
                            }
                        }
                    }
                }

                //remove obsolete relation
                foreach (Guid entityId in
                    EntityRelationDB.ListAllIds
                    (EntityType.Contact, contact.Contact.Id, EntityType.Staff, EntityRelationType.Default)) {
                    // For staff, the relation to delete is built from the ids instead of being
                    // looked up in the local cache.
                    if (!newUserIds.ContainsKey(entityId)) {
                        EntityRelationDB.DeleteRemove
                            (this, new EntityRelationItem
                            (EntityType.Contact, contact.Contact.Id, EntityType.Staff, entityId, EntityRelationType.Default));
                    }
                }
            }
            catch (Exception ex) {
                _logger.LogError(ex, "An error occurs when updating contact and categories, users relations.");
            }
        }

        /// <summary>
        /// Only the server is told; the cache is not changed here. The list is copied to an array
        /// because SetDisable takes one.
        /// </summary>
        public void EnableDisable(object sender, IList<Guid> ids, bool disable) {
            Guid[] idArray = new Guid[ids.Count];
            ids.CopyTo(idArray, 0);
            _server.ContactDB.SetDisable(idArray, disable);
        }

        /// <summary>
        /// The ownership and system checks run under the writer lock; the server delete and the
        /// cache removal happen only after they pass.
        /// </summary>
        public void Delete(object sender, Guid id) {
            //ensure no own entity selected
            _repository.GetLock().AcquireWriterLock(10000);
            try {
                //if this entity doesn't belong to me, then throw exception
                if (!EntityRelationDB.IfOwnEntity(EntityType.Contact, id)) {
                    string entityName = _repository.GetEntityName(new Entity(EntityType.Contact, id));
                    throw new AccessCacheException(AccessCacheExceptionType.NotOwnEntity, entityName);
                }

                // A system contact is rejected with SystemEntity even when it is owned by the
                // user.
                if (EntityRelationDB.IfSystemEntity(EntityType.Contact, id)) {
                    string entityName = _repository.GetEntityName(new Entity(EntityType.Contact, id));
                    throw new AccessCacheException(AccessCacheExceptionType.SystemEntity, entityName);
                }
            }
            finally {
                _repository.GetLock().ReleaseWriterLock();
            }

            // Runs outside the lock; DeleteCache takes the writer lock again for itself.
            _server.ContactDB.Delete(id);
            DeleteCache(sender, id);
        }

        /// <summary>
        /// Removes the contact and all of its relations from the cache, then raises RemoveLink for
        /// each of those relations and RemoveEntityItem for the contact.
        /// </summary>
        public void DeleteCache(object sender, Guid id) {
            _repository.GetLock().AcquireWriterLock(10000);

            // The relations are read before RemoveRelationsForEntity drops them, so the events
            // after release can still name them.
            EntityRelationItem[] relations;
            try {
                //remove from cache
                _repository.GetContacts().Remove(id);

                //remove from relation cache
                relations = _repository.GetRelations().GetAllRelations(EntityType.Contact, id);
                _repository.GetRelations().RemoveRelationsForEntity(new Entity(EntityType.Contact, id));
            }
            finally {
                _repository.GetLock().ReleaseWriterLock();
            }

            foreach (EntityRelationItem relation in relations) {
                EntityRelationEvents.RaiseRemoveLink(sender, relation);
            }

            // The removal event carries a new item built from the id alone.
            EntityItemEvents.RaiseRemoveEntityItem(sender, new ContactItem(id), null);
        }

        /// <summary>
        /// A name counts as a duplicate when another contact has it. A new contact (empty id) is a
        /// duplicate when any match exists, and an existing contact is not a duplicate when it is
        /// itself among the matches.
        /// </summary>
        public bool IsDuplicate(Guid id, string name) {
            IList<IEntityItem> items = CommonDB.GetEntityItemsFromName(EntityType.Contact, name, true);

            //for new contact, return true if exist; for exist contact, allow same name
            if (id == Guid.Empty)
                return items.Count != 0;
            else if (items.Count == 0)
                return false;

            // Example: for id X with matches [Y], this gives true; with matches [X, Y] it gives
            // false, because X is found.
            foreach (IEntityItem item in items) {
                if (item.Id == id)
                    return false; //same contact name
            }

            return true;
        }

        #region Handle channel events //处理频道事件

        /// <summary>
        /// Registers OnSynchronizeContactEvent for the SynchronizeContact event on the default
        /// module.
        /// </summary>
        private void AttachEvent() {
            ModuleInfoCollection.DefaultModule.AddSupportedEvent(ClientEventArgs.SynchronizeContact, new EventModuleHandler(OnSynchronizeContactEvent), false);
        }

        //处理不同类型的联系人事件:添加、删除、更新
        private System.EventArgs OnSynchronizeContactEvent(string eventName, object sender, System.EventArgs e) {
            // The cast assumes every event delivered here is a SynchronizeContactArgs. Every path
            // returns null.
            SynchronizeContactArgs contactArgs = (SynchronizeContactArgs)e;
            ContactItem contact = new ContactItem(contactArgs.ContactOwner);
            Guid id = contact.Id; //对方主动友，被处理的
            // Holds the relations changed under the lock so their events are raised after it is
            // released.
            ArrayList relations = new ArrayList();

            //handle add by other, auto add new contact or update contact?
            if (contactArgs.MessageType == ContactMessageType.AutoAdd) { //好友自动添加
                // AutoAdd does nothing when the contact is already cached. Otherwise it adds the
                // contact and a Default link to contactArgs.CategoryId.
                _repository.GetLock().AcquireWriterLock(10000);

                try {
                    Entity entity = new Entity(EntityType.Contact, id);
                    //在cache里面通过id检测这个entityItem,在cache中找到使用这个colletion找到contactType的item
                    //现在是添加要查看cache里面是否已经加了这样的contact,如果有直接退返回
                    if (_repository.GetEntity(entity) != null)
                        return null; //already exit

                    //insert to cache even its relation are not exist
                    _repository.AddEntity(contact);

                    // The category link is added to the relation cache whether or not that
                    // category is cached.
                    EntityRelationItem relation = new EntityRelationItem(
                        EntityType.Contact, id, EntityType.Category, contactArgs.CategoryId, EntityRelationType.Default); //建立新添加contact到默认分类的关系
                    _repository.GetRelations().AddRelationItem(relation);
                    relations.Add(relation);
                }
                finally {
                    // The lock is released on the early return as well, because of the finally.
                    _repository.GetLock().ReleaseWriterLock();
                }

                //send client event
                EntityItemEvents.RaiseAddEntityItem(sender, contact.Clone(), null);
                foreach (EntityRelationItem relation in relations) {
                    EntityRelationEvents.RaiseNewLink(sender, relation.Clone());
                }

                // Runs after the lock is released, because AttachStaffRelationForContact takes the
                // writer lock itself.
                AttachStaffRelationForContact(contact);
            }
            else if (contactArgs.MessageType == ContactMessageType.Updated) { //对方修改了信息

                // Updated does nothing when the contact is not cached; otherwise the whole cached
                // entity is replaced by the one built from the event.
                _repository.GetLock().AcquireWriterLock(10000);
                try {
                    Entity entity = new Entity(EntityType.Contact, id);
                    if (_repository.GetEntity(entity) == null)
                        return null; //cache not exist

                    //update cache
                    _repository.UpdateEntity(contact);
                }
                finally {
                    _repository.GetLock().ReleaseWriterLock();
                }

                //send client event
                EntityItemEvents.RaiseUpdateEntityItem(this, contact);

                // The staff links are rebuilt after each update, as after an AutoAdd.
                AttachStaffRelationForContact(contact);
            }
            else if (contactArgs.MessageType == ContactMessageType.Deleted) {
                // Deleted does nothing when the contact is not cached; otherwise it removes the
                // contact and all its relations.
                _repository.GetLock().AcquireWriterLock(10000);

                IEntityItem oldContact;

                try {
                    oldContact = _repository.GetEntity(new Entity(EntityType.Contact, id));
                    if (oldContact == null)
                        return null; //cache not exist

                    //remove contact and all of relations
                    _repository.GetContacts().Remove(id);
                    // Default and Staff relations are collected before RemoveRelationsForEntity removes them,
                    // so RemoveLink events can be raised afterwards.
                    relations.AddRange(_repository.GetRelations().GetRelationsOfType(EntityType.Contact, id, EntityRelationType.Default));
                    relations.AddRange(_repository.GetRelations().GetRelationsOfType(EntityType.Contact, id, EntityRelationType.Staff));
                    _repository.GetRelations().RemoveRelationsForEntity(new Entity(EntityType.Contact, id));
                }
                finally {
                    _repository.GetLock().ReleaseWriterLock();
                }

                // The removal event carries the item that was cached before removal, taken under
                // the lock.
                EntityItemEvents.RaiseRemoveEntityItem(sender, oldContact, null);

                foreach (EntityRelationItem relation in relations) {
                    EntityRelationEvents.RaiseRemoveLink(sender, relation);
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds this contact's staff links from the server. The existence and Contains checks
        /// run without the lock, which is taken only around each single insert or removal; errors
        /// are logged and swallowed.
        /// </summary>
        private void AttachStaffRelationForContact(IEntityItem entityItem) {
            // A null item is ignored.
            if (entityItem == null)
                return;

            // Any failure is logged and swallowed, so the links added or removed before it stay as
            // they are.
            try {
                //since all cache data relative with the event object has been updated by background handler
                //we can safe use the updated cache data to rebuild relative events
                IList<Entity> staffs = ServerProvider.Server.EntityRelationDB
                    .ListAllEntities(entityItem.EntityType, entityItem.Id, EntityRelationType.Default); //相关的staff关系都发出来了

                // When the server returns null, nothing is added or removed.
                if (staffs != null) {
                    ArrayList addRelations = new ArrayList();

                    //create new relations for this contact
                    foreach (Entity staff in staffs) {
                        EntityRelationItem relation = new EntityRelationItem
                            (entityItem.EntityType, entityItem.Id, staff.EntityType, staff.Id, EntityRelationType.Default);

                        // A link is added only when the other entity is cached and the link is not
                        // there yet; already linked or uncached entities are skipped.
                        if (_repository.GetEntity(staff) != null //item cache exists
                            && !_repository.GetRelations().ContainsRelation(relation)) { //与contact还没有建立关系
                            _repository.GetLock().AcquireWriterLock(10000);

                            try {
                                _repository.GetRelations().AddRelationItem(relation);
                            }
                            finally {
                                _repository.GetLock().ReleaseWriterLock();
                            }

                            // Collected so NewLink is raised after the loop, outside the lock.
                            addRelations.Add(relation);
                        }
                    }

                    //remove relations not exist in new provided staffs,没有建立staff和contact关系的就要删除掉
                    List<EntityRelationItem> removeRelations = _repository.GetRelations().GetRelationsOfType
                    (entityItem.EntityType, entityItem.Id, EntityRelationType.Default)
                    .Where(r => !staffs.Contains(r.LeftType == entityItem.EntityType && r.LeftId == entityItem.Id ? new Entity(r.RightType, r.RightId) : new Entity(r.LeftType, r.LeftId)))
                    .ToList();

                    foreach (EntityRelationItem relation in addRelations) {
                        EntityRelationEvents.RaiseNewLink(this, relation.Clone());
                    }

                    // Each RemoveLink event is raised before its relation is removed from the
                    // cache.
                    foreach (EntityRelationItem relation in removeRelations) {
                        EntityRelationEvents.RaiseRemoveLink(this, relation.Clone());
                        _repository.GetLock().AcquireWriterLock(10000);

                        try {
                            _repository.GetRelations().RemoveRelationItem(relation);
                        }
                        finally {
                            _repository.GetLock().ReleaseWriterLock();
                        }
                    }
                }
            }
            catch (Exception ex) {
                _logger.LogError(ex, "An error occurs when build staff relations for update contact.");
            }
        }

        #endregion

        /// <summary>
        /// Must be called before any other member that uses the cache.
        /// </summary>
        public void SetEntityCache(EntityRepository repository) {
            _repository = repository;
        }

        /// <summary>
        /// 加载contact
        /// </summary>
        public void Load() {
            // Any failure outside the per-contact loop is logged and swallowed; contacts inserted
            // before it stay in the cache.
            try {
                //create address book entity (account, department or contact)
                _addressBookEntity = new Entity(EntityType.AddressBook, _repository.ownerId);

                System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
                _logger.LogDebug("Loading contacts for current user.");

                //非常耗时
                IList<ContactOwner> contactList = _server.ContactDB.LoadAllContactsByUserId(_repository.ownerId);

                
                stopwatch.Stop();
                _logger.LogInformation("Loaded contacts from server in {Elapsed}ms, {ContactCount} contacts.",
                    stopwatch.ElapsedMilliseconds, contactList.Count);

                _logger.LogInformation("Initializing contacts database...");
                stopwatch.Restart();

                for (int i = 0; i < contactList.Count; i++) {
                    try {
                        ContactItem item = new ContactItem(contactList[i]);
                        // Contacts owned by the login user are marked Owner; all others are marked
                        // Shared.
                        item.UserType = item.OwnerId == PELDEBEX.Client.Global.Global.LoginUserId ? UserType.Owner : UserType.Shared;
                        // A failing contact is logged and skipped, so loading goes on with the
                        // next one.
                        _repository.GetContacts().Insert(item.Id, item);

                        // A system user's contact is also stored under its ContactSystemId, so one
                        // item is reachable by two keys.
                        if (contactList[i].UserEntityType == UserEntityType.System) {
                            // create a "user - contact" link to current login name
                            _repository.GetContacts().Insert(item.ContactSystemId, item);
                        }
                    }
                    catch (Exception ex) {
                        _logger.LogError(ex, "An error occurs when loading a contact at current process.");
                    }
                }

                stopwatch.Stop();

                _logger.LogInformation("Initialized contacts database in {Elapsed}ms.", stopwatch.ElapsedMilliseconds);
                
            }
            catch (Exception ex) {
                _logger.LogError(ex, "An error occurs when get the contact list.");
            }
        }

        public Guid GetContactIdByEmailAddress(string emailAddress) {
            // Asks CommonDB within the address book; Guid.Empty means no owner was found or the
            // owner is not a contact.
            Entity entity = CommonDB.GetEntityFromEmailAddress(_addressBookEntity.Id, emailAddress);
            if (entity != null && entity.EntityType == EntityType.Contact)
                return entity.Id;

            return Guid.Empty;
        }

        public Guid GetContactIdFromDefaultEmailAddress(string email) {
            // Unlike GetContactIdByEmailAddress, this uses only the local cache's e-mail index.
            return _repository.GetContacts().GetIdByEmail(email);
        }

        public IList<Guid> GetContactsFromName(string name) {
            // Resolved from the local cache's name index, not from the server.
            return _repository.GetContacts().GetIdsByName(name);
        }

        public IList<string> GetAllEmailAddresses() {
            // Reads every e-mail address in the address book through CommonDB.
            return CommonDB.ReadAllEmailAddresses(_addressBookEntity.Id);
        }
    }
}
