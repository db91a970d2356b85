using System;
using System.Collections.Generic;
using EntityCache;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;

namespace EmailAddresses
{
    /// <summary>
    /// Thin pass-through to the server proxy for contact e-mail addresses. Only Insert adds any
    /// work of its own on top of the proxy call.
    /// </summary>
    class EmailAddressService : BaseClass, IEmailAddressDB
    {
        #region Singleton

        private static EmailAddressService _instance;
        private readonly IClientImpl _webService;
        private EntityRepository _contactProvider;

        private EmailAddressService()
        {
            _webService = ServerProvider.Server;
            Startup();
        }

        public static EmailAddressService GetInstance()
        {
            // Lazy singleton with no locking. Startup runs once, inside the constructor.
            return _instance ?? (_instance = new EmailAddressService());
        }
        #endregion

        #region IEmailAddressDB members

        public EmailAddress Read(Guid id)
        {
            return _webService.EmailAddressDB.Read(id);
        }

        /// <summary>
        /// Read all EmailAddresses for object
        /// </summary>
        /// <param name="owner">Host contact</param>
        /// <returns>Collection of EmailAddresses</returns>
        public IList<EmailAddress> ReadAll(Entity owner)
        {
            return _webService.EmailAddressDB.ReadAll(owner);
        }

        /// <summary>
        /// Read a contact's default EmailAddress
        /// </summary>
        /// <param name="owner">Host contact</param>
        /// <returns>EmailAddress</returns>
        public EmailAddress ReadDefault(Entity owner)
        {
            return _webService.EmailAddressDB.ReadDefault(owner);
        }

        /// <summary>
        /// Read all EmailAddresses for object
        /// </summary>
        /// <param name="owners"></param>
        /// <returns>Collection of EmailAddresses</returns>
        public IList<EmailAddressLong> ReadDefault(Entity[] owners)
        {
            return _webService.EmailAddressDB.ReadDefault(owners);
        }


        public Entity FindSenderFromEmailAddress(Guid ownerId, string emailAddress)
        {
            return _webService.EmailAddressDB.FindSenderFromEmailAddress(ownerId, emailAddress);
        }

        public IList<Entity> FindEntitiesFromEmailAddress(Guid ownerId, string emailAddress)
        {
            return _webService.EmailAddressDB.FindEntitiesFromEmailAddress(ownerId, emailAddress);
        }

        public IList<string> ReadAllEmailAddresses(Guid ownerId)
        {
            return _webService.EmailAddressDB.ReadAllEmailAddresses(ownerId);
        }

        /// <summary>
        /// Insert EmailAddress
        /// </summary>
        /// <param name="owner">Host contact</param>
        /// <param name="emailAddressItem">EmailAddress to attach</param>
        /// <returns>Item that was successfully inserted/updated</returns>
        public Guid Insert(Entity owner, EmailAddress emailAddressItem)
        {
            // The address is inserted on the server first. The cached contact is changed only
            // after that call succeeds.
            var id = _webService.EmailAddressDB.Insert(owner, emailAddressItem);

            // A default address is copied onto the cached contact so the cache matches the server
            // without reloading it. This needs SetContactProvider to have been called; otherwise
            // it throws after the server insert has already been made. GetEntity hands out a
            // clone, so the changed copy is written back.
            if (emailAddressItem.IsDefault)
            {
                var item = _contactProvider.GetEntity(owner);
                item.EmailAddress = emailAddressItem.Email;
                _contactProvider.UpdateEntity(item);
            }

            return id;
        }
        #endregion

        private static void Startup()
        {
        }

        public void SetContactProvider(EntityRepository contactProvider)
        {
            _contactProvider = contactProvider;
        }
    }
}
