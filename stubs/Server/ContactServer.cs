// Part of the stand-in for the PELDEBEX server (see InMemoryServer.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;

namespace Stubs.Server
{
    internal class ContactServer : AddressBookServer<ContactLong, ContactOwner>, IContactServer
    {
        public ContactServer(InMemoryServer server) : base(server)
        {
        }

        protected override EntityType Type => EntityType.Contact;

        protected override Dictionary<Guid, Stored<ContactLong>> Table => server.Contacts;

        protected override Guid IdOf(ContactLong record) => record.Contact.Id;

        protected override void Identify(ContactLong record, Guid id)
        {
            record.Contact.Id = id;
            if (record.Contact.OwnerId == Guid.Empty)
            {
                record.Contact.OwnerId = InMemoryServer.SessionUserId;
            }
        }

        protected override IList<Entity> BusinessEntitiesOf(ContactLong record) => record.BusinessEntities;

        protected override void SetBusinessEntities(ContactLong record, IList<Entity> entities) => record.BusinessEntities = entities;

        protected override IList<EmailAddress> EmailAddressesOf(ContactLong record) => record.EmailAddresses;

        protected override ContactOwner ToOwner(Stored<ContactLong> stored)
        {
            return new ContactOwner
            {
                Contact = InMemoryServer.Copy(stored.Data.Contact),
                UserEntityType = stored.UserEntityType,
                SystemId = stored.SystemId,
                EmailAddress = stored.Data.EmailAddresses.FirstOrDefault(e => e.IsDefault)?.Email,
                PostAddress = InMemoryServer.Copy(stored.Data.PostAddresses.FirstOrDefault(p => p.IsDefault))
            };
        }

        public ContactOwner ContactFromContactId(Guid contactId) => FromId(contactId);

        public IList<ContactOwner> ContactFromIds(IList<Guid> contactIds) => FromIds(contactIds);

        public IList<ContactOwner> LoadAllContactsByUserId(Guid userId) => LoadAllByUserId(userId);

        public void SetDisable(Guid[] contactIds, bool isDisable) => base.SetDisable(contactIds, isDisable);
    }
}
