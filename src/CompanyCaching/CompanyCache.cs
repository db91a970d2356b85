/*
 * Keeps an in-memory store of companies and their relations in step with the server. Public
 * methods write through the client's company database and then mirror each change into the shared
 * EntityRepository under its reader/writer lock. Entity and relation events are raised only after
 * that lock is released. A single lazily created instance registers a handler for
 * "DefaultCompanyEvent" when it is constructed; that handler applies inserts, updates, deletes and
 * business-entity links pushed from elsewhere. SetCache must supply the repository before any
 * cache access, and Load sets the scope entity that Insert and GetLastModifiedCompanies use.
 */
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.ServerCluster.Object;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Utils.Common;
using PELDEBEX.ServerCluster.Entity;
using Microsoft.Extensions.Logging;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Access.Cache;
using static PELDEBEX.Client.Access.Cache.Shared;
using EntityCache;

namespace CompanyCaching
{
    /// <summary>
    /// Singleton that implements ICompanyDB on top of the shared repository; every lock wait in it
    /// uses a 10000 millisecond timeout.
    /// </summary>
    internal class CompanyCache : ICompanyDB
    {
        /// <summary>
        /// The logger is named after the declaring type, which is found by reflection so the line
        /// needs no type name.
        /// </summary>
        private static readonly ILogger _logger = AppLogger.CreateLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
        private readonly IClientImpl _server;
        /// <summary>
        /// Repository that holds the company collection, the relation index and the reader/writer
        /// lock; it stays null until SetCache assigns it.
        /// </summary>
        private EntityRepository _shared;
        /// <summary>
        /// Shared-scope entity for the repository owner, assigned in Load; it scopes the e-mail
        /// owner lookup in Insert and the server query in GetLastModifiedCompanies.
        /// </summary>
        private Entity _currentShared;

        /// <summary>
        /// The one instance, created on the first call to GetInstance.
        /// </summary>
        private static CompanyCache _instance;

        /// <summary>
        /// The constructor is private so that instances come only from GetInstance; the event
        /// handler is registered here, once for the life of the instance.
        /// </summary>
        private CompanyCache()
        {
            _server = ServerProvider.Server;
            AddChangedDefaultEventHandler();
        }

        /// <summary>
        /// Returns the stored instance, or creates and stores it when none exists yet.
        /// </summary>
        public static CompanyCache GetInstance()
        {
            return _instance ?? (_instance = new CompanyCache());
        }
        /// <summary>
        /// Method i server interface
        /// </summary>
        public CompanyLong Read(Guid companyId)
        {
            // Reads the full company straight from the server; the cache is neither consulted nor
            // changed.
            return _server.CompanyDB.Read(companyId);
        }

        /// <summary>
        /// Looks the company up by its Company entity key and casts the result; when the repository
        /// holds no such entity the result is null.
        /// </summary>
        public CompanyItem? CompanyFromCompanyId(Guid companyId)
        {
            return (CompanyItem?)_shared.GetEntity(new Entity(EntityType.Company, companyId));
        }

        /// <summary>
        /// Returns every item in the cached company collection.
        /// </summary>
        public IList<CompanyItem?> LoadAllCompanies()
        {
            return _shared.GetCompanies().GetAllItems();
        }

        public IList<CompanyItem?> LoadAllCompaniesByOwnerId(Guid ownerId)
        {
            // The reader lock lets several readers in together while keeping writers out.
            _shared.GetLock().AcquireReaderLock(10000);

            try
            {
                // ToArray runs the filter inside the try, so the enumeration is finished before
                // the lock is released in finally.
                return _shared.GetCompanies().GetAllItems().Where(item => item.OwnerId == ownerId).ToArray();
            }
            finally
            {
                _shared.GetLock().ReleaseReaderLock();
            }
        }

        /// <summary>
        /// For Member or Default, follows the relation index from the given entity to company ids
        /// and resolves each one through the cache, dropping ids that have no cached company.
        /// Example: a contact with two Default links, one of them to an uncached company, yields an
        /// array of one. Any other relation type returns every cached company.
        /// </summary>
        public CompanyItem?[] CompaniesFromEntity(IEntityItem e, EntityRelationType relation)
        {
            _shared.GetLock().AcquireReaderLock(10000);
            try
            {
                if (relation == EntityRelationType.Member || relation == EntityRelationType.Default)
                    return _shared.GetRelations().GetRelatedIds(e.EntityType, e.Id, EntityType.Company, relation)
                        .Select(CompanyFromCompanyId).Where(item => item != null).ToArray();

                return _shared.GetCompanies().GetAllItems().ToArray();
            }
            finally
            {
                _shared.GetLock().ReleaseReaderLock();
            }
        }
        /// <summary>
        /// Method i server interface
        /// </summary>
        public Guid Insert(object caller, CompanyLong company)
        {
            // Relations added to the cache are collected here so their link events can be raised
            // after the writer lock is released.
            List<EntityRelationItem> insertedList = new List<EntityRelationItem>();

            // The writer lock is held across the checks, the server insert and the cache updates,
            // so no other reader or writer sees a half-added company.
            _shared.GetLock().AcquireWriterLock(10000);
            CompanyItem newCompanyItem;

            try
            {
                // Each e-mail address is looked up among the entities inside the current shared
                // scope, and only the first Company owner counts. The method throws
                // DuplicateEmailAddress with that owner's name unless the owner is this same
                // company. Because this happens before the server call, a rejected insert writes
                // nothing.
                for (int i = 0; i < company.EmailAddresses.Count; i++)
                {
                    var addressOwner = CommonDB.GetEntitiesFromEmailAddress(_currentShared.Id, company.EmailAddresses[i].Email)
                        .FirstOrDefault(e => e.EntityType == EntityType.Company);
                    if (addressOwner != null && !addressOwner.Equals(new Entity(EntityType.Company, company.Company.Id)))
                    {
                        string message = _shared.GetEntityName(addressOwner);
                        throw new AccessCacheException(AccessCacheExceptionType.DuplicateEmailAddress, message);
                    }
                }

                if (company.BusinessEntities is not null)
                {// find the category which is shared to others
                    // For each Category business entity whose category has shared users, collects
                    // those users except the logged-in user. The category owner is added when it
                    // is not the logged-in user. Example: shared to {A, me} with owner B gives {A,
                    // B}. Union then drops any user already present.
                    foreach (var item in company.BusinessEntities)
                    {
                        if (item.EntityType == EntityType.Category)
                        {
                            Guid categoryId = item.Id;
                            CategoryLong category = CategoryDB.Read(categoryId);
                            if (category.SharedToUsers.Count > 0)
                            {
                                List<Guid> shareToUsers = new List<Guid>();
                                foreach (Guid user in category.SharedToUsers)
                                {
                                    if (user != PELDEBEX.Client.Global.Global.LoginUserId)
                                    {
                                        shareToUsers.Add(user);
                                    }
                                }
                                if (category.Category.OwnerId != PELDEBEX.Client.Global.Global.LoginUserId)
                                {
                                    shareToUsers.Add(category.Category.OwnerId);
                                }
                                // When several categories are shared, the users of each one are
                                // added to SharedToUsers.
                                company.SharedToUsers = company.SharedToUsers.Union(shareToUsers).ToArray();
                            }
                        }
                    }

                }

                // The company returned by the server replaces the argument, so the cache item and
                // relations below are built from the server's version.
                company = _server.CompanyDB.Insert(company);


                // Only the first default e-mail and the first default post address are copied;
                // when none is marked default, those fields keep what the constructor set.
                newCompanyItem = new CompanyItem(company);
                foreach (var item in company.EmailAddresses)
                {
                    if (item.IsDefault)
                    {
                        newCompanyItem.EmailAddress = item.Email;
                        break;
                    }
                }
                foreach (var item in company.PostAddresses)
                {
                    if (item.IsDefault)
                    {
                        newCompanyItem.PostAddress = item;
                        break;
                    }
                }
                // Without an IM account, Skype becomes null while Facebook, LinkedIn and Twitter
                // become empty strings.
                newCompanyItem.Skype = company.IMAccount?.Skype;
                newCompanyItem.Facebook = company.IMAccount != null ? company.IMAccount.Facebook : string.Empty;
                newCompanyItem.LinkedIn = company.IMAccount != null ? company.IMAccount.LinkedIn : string.Empty;
                newCompanyItem.Twitter = company.IMAccount != null ? company.IMAccount.Twitter : string.Empty;
                newCompanyItem.IsPurchased = company.Company.IsPurchased;
                _shared.GetCompanies().Insert(newCompanyItem.CompanyId, newCompanyItem);

                // Each business entity becomes a Default relation from the company to that entity
                // in the cached relation index.
                if (company.BusinessEntities != null)
                {
                    foreach (Entity entity in company.BusinessEntities)
                    {
                        EntityRelationItem relation = new EntityRelationItem(EntityType.Company,
                            company.Company.Id, entity.EntityType,
                            entity.Id, EntityRelationType.Default);
                        _shared.GetRelations().AddRelationItem(relation);
                        insertedList.Add(relation);
                    }
                }
            }
            finally
            {
                _shared.GetLock().ReleaseWriterLock();
            }

            // Events are raised outside the lock, and handlers receive clones rather than the
            // stored item and relations.
            EntityItemEvents.RaiseAddEntityItem(caller, newCompanyItem.Clone(), null);

            foreach (EntityRelationItem relationItem in insertedList)
            {
                EntityRelationEvents.RaiseNewLink(caller, relationItem.Clone());
            }

            return newCompanyItem.CompanyId;
        }

        /// <summary>
        /// The server is updated first; if that call throws, the cache is left as it was.
        /// </summary>
        public void Update(object caller, CompanyLong company)
        {
            _server.CompanyDB.Update(company);
            UpdateCache(caller, company);
        }

        /// <summary>
        /// First reconciles the company's category and contact relations on the server through
        /// ArrangeCategoryRelation, which runs outside the lock. It then replaces the cached item
        /// with an edited clone. Unlike Insert and the event handler, it raises no entity event.
        /// </summary>
        public void UpdateCache(object caller, CompanyLong company)
        {
            if (company.BusinessEntities != null)
            {
                ArrangeCategoryRelation(company);
            }

            var companyId = company.Company.Id;

            _shared.GetLock().AcquireWriterLock(10000);

            try
            {
                // Edits go to a clone of the cached item, and the stored item is only changed by
                // the Update call below.
                var cItem = (CompanyItem)((CompanyItem)_shared.GetCompanies().GetItem(companyId)).Clone();
                cItem.CompanyName = company.Company.CompanyName;
                // The address is reset first, so a company with no default e-mail loses the old
                // cached one instead of keeping it.
                cItem.EmailAddress = null;
                foreach (var item in company.EmailAddresses)
                {
                    if (item.IsDefault)
                    {
                        cItem.EmailAddress = item.Email;
                        break;
                    }
                }
                cItem.PostAddress = null;
                foreach (var item in  company.PostAddresses)
                {
                    if(item.IsDefault)
                    {
                        cItem.PostAddress = item;
                        break;
                    }
                }
                cItem.Website = company.Company.Homepage;
                // Here a missing IM account leaves all four IM fields null, unlike Insert, which
                // stores empty strings for three of them.
                cItem.Skype = company.IMAccount?.Skype;
                cItem.Facebook = company.IMAccount?.Facebook;
                cItem.LinkedIn = company.IMAccount?.LinkedIn;
                cItem.Twitter = company.IMAccount?.Twitter;
                // The changed copy replaces the stored item, so the name and e-mail indexes follow.
                _shared.GetCompanies().Update(companyId, cItem);
            }
            finally
            {
                _shared.GetLock().ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Makes the server's Default relations from the company to categories and to contacts
        /// match BusinessEntities: missing ones are inserted and surplus ones deleted. Example:
        /// business entities {C1, C2} against server ids {C2, C3} inserts C1 and deletes C3. Any
        /// exception is logged and swallowed, so UpdateCache still refreshes the item.
        /// </summary>
        private void ArrangeCategoryRelation(CompanyLong companyObject)
        {
            try
            {
                // The dictionary is used as a set of category ids to keep; repeated ids collapse
                // into one key.
                var companyCategories = new Dictionary<Guid, Guid>();

                if (companyObject.BusinessEntities != null)
                {
                    foreach (var item in companyObject.BusinessEntities)
                    {
                        if (item.EntityType == EntityType.Category)
                        {
                            companyCategories[item.Id] = item.Id;

                            var relation = new EntityRelationItem(EntityType.Company,
                                companyObject.Company.Id, item.EntityType,
                                item.Id, EntityRelationType.Default);

                            // insert new categories to DB, so I do not do it through server commands
                            if (!EntityRelationDB.ListAllIds(EntityType.Company, companyObject.Company.Id, item.EntityType, EntityRelationType.Default).Contains(item.Id))
                                EntityRelationDB.Insert(this, relation);
                        }
                    }
                }

                // better ask all related IDs to lower server communication
                foreach (var id in EntityRelationDB.ListAllIds(EntityType.Company, companyObject.Company.Id,
                    EntityType.Category, EntityRelationType.Default))
                {
                    // The relation to delete is taken from the cached relation index, matching the
                    // id on either side. If the cache lacks it, First throws and the outer catch
                    // ends the whole reconciliation, contacts included.
                    if (!companyCategories.ContainsKey(id))
                        EntityRelationDB.DeleteRemove(this, _shared.GetRelations().GetRelations(EntityType.Company, companyObject.Company.Id, EntityType.Category, EntityRelationType.Default).First(r => r.LeftId == id || r.RightId == id));
                }

                // Arrange contact and company now only Default relation

                var contactCompanies = new Dictionary<Guid, Guid>();

                if (companyObject.BusinessEntities != null)
                {
                    foreach (var item in companyObject.BusinessEntities)
                    {
                        if (item.EntityType == EntityType.Contact)
                        {
                            contactCompanies[item.Id] = item.Id;

                            var relation = new EntityRelationItem(EntityType.Company,
                                companyObject.Company.Id, item.EntityType,
                                item.Id, EntityRelationType.Default);

                            // insert new contacts to DB, so I do not do it through server commands
                            if (!EntityRelationDB.ListAllIds(EntityType.Company, companyObject.Company.Id, item.EntityType, EntityRelationType.Default).Contains(item.Id))
                                EntityRelationDB.Insert(this, relation);
                        }
                    }
                }

                // better ask all related IDs to lower server communication
                foreach (var id in EntityRelationDB.ListAllIds(EntityType.Company, companyObject.Company.Id,
                    EntityType.Contact, EntityRelationType.Default))
                {
                    if (!contactCompanies.ContainsKey(id))
                        EntityRelationDB.DeleteRemove(this, _shared.GetRelations().GetRelations(EntityType.Company, companyObject.Company.Id, EntityType.Contact, EntityRelationType.Default).First(r => r.LeftId == id || r.RightId == id));
                }
            }
            catch (Exception e)
            {
                // Logs the exception under the name of the current method.
                _logger.LogError(e, System.Reflection.MethodInfo.GetCurrentMethod()?.Name);
            }
        }

        /// <summary>
        /// Copies the ids into an array for the server's SetDisable; the cache is not touched.
        /// </summary>
        public void EnableDisable(object caller, IList<Guid> ids, bool isDisable)
        {
            Guid[] tempIds = new Guid[ids.Count];
            ids.CopyTo(tempIds, 0);

            _server.CompanyDB.SetDisable(tempIds, isDisable);
        }
        /// <summary>
        /// Method i server interface
        /// </summary>
        public void Delete(object caller, Guid companyId)
        {
            _shared.GetLock().AcquireWriterLock(10000);

            try
            {
                if (!EntityRelationDB.IfOwnEntity(EntityType.Company, companyId))
                {
                    string message = _shared.GetEntityName(new Entity(EntityType.Company, companyId));
                    throw new AccessCacheException(AccessCacheExceptionType.NotOwnEntity, message);
                }

                if (EntityRelationDB.IfSystemEntity(EntityType.Company, companyId))
                {
                    string message = _shared.GetEntityName(new Entity(EntityType.Company, companyId));
                    throw new AccessCacheException(AccessCacheExceptionType.SystemEntity, message);
                }
            }
            finally
            {
                _shared.GetLock().ReleaseWriterLock();
            }

            _server.CompanyDB.Delete(companyId);
            DeleteCache(caller, companyId);
        }

        /// <summary>
        /// Removes the company and all its relations from the cache, then raises a remove-link
        /// event for each relation and a remove-entity event for the company.
        /// </summary>
        public void DeleteCache(object caller, Guid companyId)
        {
            _shared.GetLock().AcquireWriterLock(10000);

            EntityRelationItem[] relations;
            try
            {
                _shared.GetCompanies().Remove(companyId);
                // Relations are captured before RemoveRelationsForEntity removes them, so remove-link events
                // can still report each one.
                relations = _shared.GetRelations().GetAllRelations(EntityType.Company, companyId);

                _shared.GetRelations().RemoveRelationsForEntity(new Entity(EntityType.Company, companyId));
            }
            finally
            {
                _shared.GetLock().ReleaseWriterLock();
            }

            foreach (var relation in relations)
            {
                EntityRelationEvents.RaiseRemoveLink(caller, relation);
            }

            // The removal event carries a new CompanyItem built from the id alone, since the
            // cached item has already been removed.
            EntityItemEvents.RaiseRemoveEntityItem(caller, new CompanyItem(companyId), null);
        }

        /// <summary>
        /// Matches the name through CommonDB. For an empty id, as with a company not yet saved, any
        /// match counts as a duplicate. Otherwise the name is not a duplicate when one match has
        /// the same id, even if other companies share it. Example: matches {X, Y} give false for id
        /// X and true for id Z.
        /// </summary>
        public bool IsDuplicate(Guid companyId, string companyName)
        {

            IList<IEntityItem> entities = CommonDB.GetEntityItemsFromName(EntityType.Company, companyName, true);
            if (companyId == Guid.Empty)
                return entities.Count != 0;

            if (entities.Count == 0)
                return false;

            foreach (IEntityItem entity in entities)
            {
                if (entity.Id == companyId)
                    return false;
            }

            return true;
        }

        #region Default Event Handle

        /// <summary>
        /// Registers DefaultCompanyEventHandle with the default module under the event name
        /// "DefaultCompanyEvent".
        /// </summary>
        private void AddChangedDefaultEventHandler()
        {
            ModuleInfoCollection.DefaultModule.AddSupportedEvent("DefaultCompanyEvent",
                DefaultCompanyEventHandle, false);
        }
        /// <summary>
        /// Handel the DefaultCompanyEvent
        /// </summary>
        private EventArgs? DefaultCompanyEventHandle(string eventName, object? caller, EventArgs? eventArgs)
        {
            SynchronizeCompanyArgs? companyArgs = (SynchronizeCompanyArgs?)eventArgs;


            CompanyItem newCompanyItem = new CompanyItem(companyArgs.CompanyOwner);
            Guid companyId = newCompanyItem.CompanyId;

            if (companyArgs.MessageType == CompanyMessageType.Insert)
            {
                List<EntityRelationItem> insertedList = new List<EntityRelationItem>();

                _shared.GetLock().AcquireWriterLock(10000);

                try
                {
                    Entity entity = new Entity(EntityType.Company, companyId);

                    // An insert for a company that is already cached returns at once, so a
                    // repeated message adds nothing and raises no events.
                    if (_shared.GetEntity(entity) != null)
                        return null;

                    _shared.AddEntity(newCompanyItem);
                    // The new company gets one Default link to the category named in the message.
                    EntityRelationItem relation = new EntityRelationItem(EntityType.Company, companyId, EntityType.Category,
                            companyArgs.CategoryId, EntityRelationType.Default);
                    _shared.GetRelations().AddRelationItem(relation);
                    insertedList.Add(relation);
                }
                finally
                {
                    _shared.GetLock().ReleaseWriterLock();
                }

                // The entity event gets the stored item itself here, while the relations are
                // cloned.
                EntityItemEvents.RaiseAddEntityItem(caller, newCompanyItem, null);

                foreach (EntityRelationItem relationItem in insertedList)
                {
                    EntityRelationEvents.RaiseNewLink(caller, relationItem.Clone());
                }
            }
            else if (companyArgs.MessageType == CompanyMessageType.Update)
            {
                _shared.GetLock().AcquireWriterLock(10000);

                try
                {
                    Entity entity = new Entity(EntityType.Company, companyId);

                    // Updates apply only to companies already cached; unknown ones are ignored.
                    if (_shared.GetEntity(entity) == null)
                        return null;

                    _shared.UpdateEntity(newCompanyItem);
                }
                finally
                {
                    _shared.GetLock().ReleaseWriterLock();
                }

                // This event is raised with the cache as sender instead of the caller.
                EntityItemEvents.RaiseUpdateEntityItem(this, newCompanyItem);
            }
            else if (companyArgs.MessageType == CompanyMessageType.Delete)
            {
                ArrayList relations = new ArrayList();

                _shared.GetLock().AcquireWriterLock(10000);

                IEntityItem? old;
                try
                {
                    // The old item is kept so the removal event can report it after it leaves the
                    // collection.
                    old = _shared.GetEntity(new Entity(EntityType.Company, companyId));
                    if (old == null)
                        return null;
                    _shared.GetCompanies().Remove(companyId);
                    // Only Default and Member relations are collected for events, although
                    // RemoveRelationsForEntity removes every relation of the company.
                    relations.AddRange(_shared.GetRelations().GetRelationsOfType(EntityType.Company,
                        companyId, EntityRelationType.Default));
                    relations.AddRange(_shared.GetRelations().GetRelationsOfType(EntityType.Company,
                        companyId, EntityRelationType.Member));

                    _shared.GetRelations().RemoveRelationsForEntity(new Entity(EntityType.Company, companyId));
                }
                finally
                {
                    _shared.GetLock().ReleaseWriterLock();
                }

                EntityItemEvents.RaiseRemoveEntityItem(caller, old, null);

                foreach (EntityRelationItem relationItem in relations)
                {
                    EntityRelationEvents.RaiseRemoveLink(caller, relationItem);
                }
            }
            else if (companyArgs.MessageType == CompanyMessageType.InsertBusiness)
            {
                AddBusinessEntityToCompany(companyArgs);
            }
            else if (companyArgs.MessageType == CompanyMessageType.RemoveBusiness)
            {
                RemoveBusinessEntity(companyArgs);
            }

            return null;
        }

        /// <summary>
        /// The company id is the side of the relation typed Company, and the other side is treated
        /// as a contact. The method returns silently when either one is not cached. Otherwise it
        /// removes the relation under the writer lock and raises a remove-link event.
        /// </summary>
        private void RemoveBusinessEntity(SynchronizeCompanyArgs e)
        {
            var companyId = e.Relation.RightType == EntityType.Company ? e.Relation.RightId : e.Relation.LeftId;

            if (_shared.GetEntity(new Entity(EntityType.Company, companyId)) == null)
                return; // not found company

            // Example: Left = contact K and Right = company C give companyId C and bizEntityId K.
            var bizEntityId = e.Relation.RightType == EntityType.Company ? e.Relation.LeftId : e.Relation.RightId;

            if (_shared.GetEntity(new Entity(EntityType.Contact, bizEntityId)) == null)
                return;

            // A new relation item is built from the message's relation and handed both to
            // RemoveRelationItem and to the event.
            EntityRelationItem relation = new EntityRelationItem(e.Relation);

            _shared.GetLock().AcquireWriterLock(10000);

            try
            {
                _shared.GetRelations().RemoveRelationItem(relation);
            }
            finally
            {
                _shared.GetLock().ReleaseWriterLock();
            }

            EntityRelationEvents.RaiseRemoveLink(this, relation);
        }

        /// <summary>
        /// Makes sure both ends of the relation are cached, fetching a missing company or contact
        /// from the server and raising an add event for it. It then adds the relation and raises a
        /// new-link event. Each step takes the writer lock only for its own cache change, so the
        /// server calls run without the lock.
        /// </summary>
        private void AddBusinessEntityToCompany(SynchronizeCompanyArgs e)
        {
            var companyId = e.Relation.RightType == EntityType.Company ? e.Relation.RightId : e.Relation.LeftId;
            IEntityItem company = _shared.GetEntity(new Entity(EntityType.Company, companyId));
            if (company is null)
            {
                company = CommonDB.GetItemFromServer(new Entity(EntityType.Company, companyId));

                _shared.GetLock().AcquireWriterLock(10000);

                try
                {
                    _shared.AddEntity(company);
                }
                finally
                {
                    _shared.GetLock().ReleaseWriterLock();
                }

                EntityItemEvents.RaiseAddEntityItem(this, company.Clone(), null);
            }

            // As in RemoveBusinessEntity, the end of the relation that is not the company is
            // looked up as a Contact.
            var bizEntityId = e.Relation.RightType == EntityType.Company ? e.Relation.LeftId : e.Relation.RightId;
            IEntityItem bizEntity = _shared.GetEntity(new Entity(EntityType.Contact, bizEntityId));
            if (bizEntity is null)
            {
                bizEntity = CommonDB.GetItemFromServer(new Entity(EntityType.Contact, bizEntityId));

                _shared.GetLock().AcquireWriterLock(10000);

                try
                {
                    _shared.AddEntity(bizEntity);
                }
                finally
                {
                    _shared.GetLock().ReleaseWriterLock();
                }

                EntityItemEvents.RaiseAddEntityItem(this, bizEntity.Clone(), null);
            }

            EntityRelationItem relation = new EntityRelationItem(e.Relation);
            _shared.GetLock().AcquireWriterLock(10000);

            try
            {
                _shared.GetRelations().AddRelationItem(relation);
            }
            finally
            {
                _shared.GetLock().ReleaseWriterLock();
            }
            EntityRelationEvents.RaiseNewLink(this, relation);
        }
        #endregion

        /// <summary>
        /// Must be called before any method that reads or writes the repository.
        /// </summary>
        public void SetCache(EntityRepository shared)
        {
            _shared = shared;
        }

        /// <summary>
        /// Sets the shared scope, loads every company of the repository owner from the server and
        /// inserts each into the cache, timing both phases in debug logs. A failing item is logged
        /// and skipped, and a failing server call is logged with nothing inserted. No repository
        /// lock is taken here.
        /// </summary>
        public void Load()
        {
            try
            {
                // The scope entity is built from the repository owner and is assigned before the
                // server call, so it stays set even if that call fails.
                _currentShared = new Entity(EntityType.Shared, _shared.ownerId);
                _logger.LogDebug("---start loading Companies");
                var stopwatch = System.Diagnostics.Stopwatch.StartNew();
                var companies = _server.CompanyDB.LoadAllCompaniesByUserId(_shared.ownerId);

                stopwatch.Stop();
                _logger.LogDebug("Loaded {ElapsedMilliseconds}ms/{Count} Companies from server", stopwatch.ElapsedMilliseconds, companies.Count);

                _logger.LogDebug("Loading companies to cache");

                stopwatch.Restart();

                for (var idx = 0; idx < companies.Count; idx++)
                {
                    try
                    {
                        var newItem = new CompanyItem(companies[idx]);
                        // Items owned by the logged-in user are marked Owner, and all others
                        // Shared.
                        newItem.UserType = newItem.OwnerId == PELDEBEX.Client.Global.Global.LoginUserId ? UserType.Owner : UserType.Shared;
                        _shared.GetCompanies().Insert(newItem.CompanyId, newItem);
                        // System companies are stored a second time under CompanySystemId, so
                        // one item is reachable by two keys.
                        if (companies[idx].UserEntityType == UserEntityType.System)
                        {
                            _shared.GetCompanies().Insert(newItem.CompanySystemId, newItem);
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, System.Reflection.MethodInfo.GetCurrentMethod()?.Name);
                    }
                }

                stopwatch.Stop();
                _logger.LogDebug("Loaded {ElapsedMilliseconds}ms Company to cache", stopwatch.ElapsedMilliseconds);
            }
            catch (Exception e)
            {
                _logger.LogError(e, System.Reflection.MethodInfo.GetCurrentMethod()?.Name);
            }
        }
        /// <summary>
        /// According to company name to get company id
        /// </summary>
        /// <param name="companyName"></param>
        /// <returns>Companies' Id</returns>
        public IList<Guid> GetCompaniesFromName(string companyName)
        {
            // Reads ids from the company collection's name index, without taking the lock.
            return _shared.GetCompanies().GetIdsByName(companyName);
        }

        /// <summary>
        /// Asks the server for recently modified company ids within the shared scope and returns
        /// the cached items for them in the server's order, dropping ids that are not cached. On an
        /// exception it logs and returns what was collected so far: an empty list if the server
        /// call failed, or a partial one if the loop failed.
        /// </summary>
        public IList<CompanyItem?> GetLastModifiedCompanies(int qty)
        {
            IList<Guid> companyIds;
            IList<CompanyItem?> companyItems = new List<CompanyItem?>();
            try
            {
                companyIds = _server.CompanyDB.GetLastModifiedIds(qty, _currentShared);

                _shared.GetLock().AcquireReaderLock(10000);
                try
                {
                    foreach (Guid companyId in companyIds)
                    {
                        CompanyItem? newItem = _shared.GetCompanies().GetItem(companyId) as CompanyItem;
                        if (newItem != null)
                        {
                            companyItems.Add(newItem);
                        }
                    }

                    return companyItems;
                }
                finally
                {
                    _shared.GetLock().ReleaseReaderLock();
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, System.Reflection.MethodInfo.GetCurrentMethod()?.Name);
            }

            return companyItems;
        }
    }
}
