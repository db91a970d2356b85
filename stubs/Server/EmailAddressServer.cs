// Part of the stand-in for the PELDEBEX server (see InMemoryServer.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;

namespace Stubs.Server
{
    /// <summary>
    /// The addresses kept in the company and contact records.
    /// </summary>
    internal class EmailAddressServer : IEmailAddressServer
    {
        private readonly InMemoryServer server;

        public EmailAddressServer(InMemoryServer server)
        {
            this.server = server;
        }

        public EmailAddress Read(Guid id)
        {
            return InMemoryServer.Copy(AllOwners().SelectMany(AddressesOf).FirstOrDefault(e => e.Id == id));
        }

        public IList<EmailAddress> ReadAll(Entity owner)
        {
            return AddressesOf(owner).Select(InMemoryServer.Copy).ToList();
        }

        public EmailAddress ReadDefault(Entity owner)
        {
            return InMemoryServer.Copy(AddressesOf(owner).FirstOrDefault(e => e.IsDefault));
        }

        public IList<EmailAddressLong> ReadDefault(Entity[] owners)
        {
            return owners.Select(owner => new { owner, address = ReadDefault(owner) })
                .Where(pair => pair.address != null)
                .Select(pair => new EmailAddressLong { Id = pair.address.Id, Email = pair.address.Email, IsDefault = true, Owner = pair.owner })
                .ToList();
        }

        /// <summary>
        /// The default address of the user's own contact.
        /// </summary>
        public EmailAddress ReadUserDefaultEmailAddress(Guid userId)
        {
            var user = server.Users.FirstOrDefault(u => u.Id == userId);
            return user == null ? null : ReadDefault(new Entity(EntityType.Contact, user.ContactId));
        }

        public Entity FindSenderFromEmailAddress(Guid userId, string emailAddress)
        {
            return FindEntitiesFromEmailAddress(userId, emailAddress).FirstOrDefault();
        }

        /// <summary>
        /// The companies and contacts the user sees that have the address, compared without case.
        /// </summary>
        public IList<Entity> FindEntitiesFromEmailAddress(Guid userId, string emailAddress)
        {
            return VisibleOwners(userId)
                .Where(owner => AddressesOf(owner).Any(e => string.Equals(e.Email, emailAddress, StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }

        public IList<string> ReadAllEmailAddresses(Guid userId)
        {
            return VisibleOwners(userId).SelectMany(AddressesOf).Select(e => e.Email).Distinct().ToList();
        }

        /// <summary>
        /// Adds the address to the owner's record; a new default takes the place of the old one.
        /// </summary>
        public Guid Insert(Entity owner, EmailAddress emailAddress)
        {
            var addresses = AddressesOf(owner);
            var stored = InMemoryServer.Copy(emailAddress);
            stored.Id = Guid.NewGuid();
            if (stored.IsDefault)
            {
                foreach (var address in addresses)
                {
                    address.IsDefault = false;
                }
            }
            addresses.Add(stored);
            return stored.Id;
        }

        private IEnumerable<Entity> AllOwners()
        {
            return server.Companies.Keys.Select(id => new Entity(EntityType.Company, id))
                .Concat(server.Contacts.Keys.Select(id => new Entity(EntityType.Contact, id)));
        }

        private IEnumerable<Entity> VisibleOwners(Guid userId)
        {
            return AllOwners().Where(owner => server.IsVisible(userId, owner));
        }

        private IList<EmailAddress> AddressesOf(Entity owner)
        {
            if (owner.EntityType == EntityType.Company && server.Companies.TryGetValue(owner.Id, out var company))
            {
                return company.Data.EmailAddresses;
            }
            if (owner.EntityType == EntityType.Contact && server.Contacts.TryGetValue(owner.Id, out var contact))
            {
                return contact.Data.EmailAddresses;
            }
            return new List<EmailAddress>();
        }
    }
}
