/*
 * Gives the app one shared access point for common entity lookups. E-mail address queries go to
 * EmailAddressDB from Cache.Shared, and fetches by id go to the server proxy's per-type DBs. Item,
 * name, ownership, child and related lookups go to an EntityRepository passed in through
 * SetRepository. Callers get the instance from GetInstance and must set the repository before
 * calling any repository-backed method. The project overload of GetBulkEntityItems combines the
 * owner, the co-workers from the proxy and the repository's related entities into one list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using EntityCache;
using static PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Global;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;

namespace App.Business
{
    internal class CommonDataAccess : ICommonDB
    {
        #region static methods
        private static CommonDataAccess msInstance;
        /// <summary>
        /// Builds the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static CommonDataAccess GetInstance()
        {
            if (msInstance == null)
            {
                msInstance = new CommonDataAccess();
            }
            return msInstance;
        }
        #endregion

        // Get Published interface
        private readonly IClientImpl m_Proxy;

        private EntityRepository m_Repository;

        /// <summary>
        /// The proxy is read once, when the single instance is built. m_Repository stays null
        /// until SetRepository is called, and every store-backed method fails before then.
        /// </summary>
        private CommonDataAccess()
        {
            m_Proxy = ServerProvider.Server;
        }

        public Entity GetEntityFromEmailAddress(Guid loginUserId, string emailAddress)
        {
            return EmailAddressDB.FindSenderFromEmailAddress(loginUserId, emailAddress.Trim());
        }

        public IList<Entity> GetEntitiesFromEmailAddress(Guid loginUserId, string emailAddress)
        {
            return EmailAddressDB.FindEntitiesFromEmailAddress(loginUserId, emailAddress.Trim());
        }

        public IList<string> ReadAllEmailAddresses(Guid loginUserId)
        {
            return EmailAddressDB.ReadAllEmailAddresses(loginUserId);
        }

        public IEntityItem GetItemFromServer(Entity e)
        {
            // Each supported type is fetched by id from its own proxy DB and wrapped in the
            // matching item class. A missing record, or any other type such as User, yields null
            // instead of an exception.
            switch (e.EntityType)
            {
                case EntityType.Category:
                    var category = m_Proxy.CategoryDB.CategoryFromCategoryId(e.Id);
                    if (category == null)
                    {
                        return null;
                    }
                    return new CategoryItem(category);
                case EntityType.Company:
                    var company = m_Proxy.CompanyDB.CompanyFromCompanyId(e.Id);
                    if (company == null)
                    {
                        return null;
                    }
                    return new CompanyItem(company);
                case EntityType.Contact:
                    var contact = m_Proxy.ContactDB.ContactFromContactId(e.Id);
                    if (contact == null)
                    {
                        return null;
                    }
                    return new ContactItem(contact);
                case EntityType.Project:
                    var project = m_Proxy.ProjectDB.ProjectFromProjectId(e.Id);
                    if (project == null)
                    {
                        return null;
                    }
                    return new ProjectItem(project);
                default:
                    return null;
            }
        }

        public IEntityItem GetEntityItemFromView(EntityView e)
        {
            // Turns the view's type and id into an Entity so that views resolve through the same
            // repository path as GetEntityItem.
            Entity entity = new Entity(e.Type, e.Id);
            return GetEntityItem(entity);
        }

        public IEntityItem GetEntityItem(Entity e)
        {
            return m_Repository.GetEntity(e);
        }

        public string GetEntityName(Entity e)
        {
            return m_Repository.GetEntityName(e);
        }

        public IList<IEntityItem> GetEntityItemsFromName(EntityType type, string name, bool ownedOnly)
        {
            return m_Repository.FindEntities(type, name, ownedOnly);
        }

        public bool IfCurrentUser(Entity e)
        {
            return m_Repository.IsOwner(e);
        }

        public IList<IEntityItem> GetBulkEntityItems(IEntityItem entity)
        {
            return m_Repository.GetChildEntities(entity);
        }

        /// <summary>
        /// Project entries come first: the owner, then co-workers in the proxy's order, then the
        /// repository's related entities. For any other filterType only the related entities are
        /// returned.
        /// </summary>
        public IList<IEntityItem> GetBulkEntityItems(IEntityItem entity, EntityType filterType)
        {
            List<IEntityItem> result = new List<IEntityItem>();
            if (filterType == EntityType.Project)
            {
                // The owner is added only when it differs from the logged-in user, who is
                // therefore never listed here.
                if (((IOwnerBase)entity).OwnerId != Global.LoginUserId)
                {
                    var owner = GetEntityItem(new Entity(EntityType.User, ((IOwnerBase)entity).OwnerId));
                    var defaultEmailAddress = m_Proxy.EmailAddressDB.ReadUserDefaultEmailAddress(((IOwnerBase)entity).OwnerId);
                    // When the owner has no default address, EmailAddress is set to an empty
                    // string instead of null.
                    owner.EmailAddress = defaultEmailAddress != null ? defaultEmailAddress.Email : string.Empty;
                    result.Add(owner);
                }

                // Co-workers leave out the logged-in user and the owner, so no user is listed twice.
                var shareUserIds = m_Proxy.ProjectDB.FindAllUsersFromProjectId(entity.Id);
                // A null or empty share list adds no co-workers, so the result may hold only the
                // owner and the related entities.
                if (shareUserIds != null && shareUserIds.Count > 0)
                {
                    foreach (var userId in shareUserIds)
                    {
                        if (userId != Global.LoginUserId && userId != ((IOwnerBase)entity).OwnerId)
                        {
                            // Each remaining user is resolved through the repository, and its
                            // default address from the proxy is filled in the same way as the
                            // owner's.
                            var user = GetEntityItem(new Entity(EntityType.User, userId));
                            var defaultEmailAddress = m_Proxy.EmailAddressDB.ReadUserDefaultEmailAddress(userId);
                            user.EmailAddress = defaultEmailAddress != null ? defaultEmailAddress.Email : string.Empty;
                            result.Add(user);
                        }
                    }
                }
            }

            result.AddRange(m_Repository.GetRelatedEntities(entity, filterType));

            return result;
        }

        public void SetRepository(EntityRepository repository)
        {
            // Later calls use whichever repository was set last.
            m_Repository = repository;
        }
    }
}
