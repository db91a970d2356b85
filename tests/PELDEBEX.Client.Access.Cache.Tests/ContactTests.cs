using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;
using PELDEBEX.ServerCluster.Relation;
using Xunit;

namespace PELDEBEX.Client.Access.Cache.Tests
{
    public class ContactTests : World
    {
        private static Entity Cat(Guid id) => new Entity(EntityType.Category, id);

        private static ContactLong NewContact(string first, string last, string email, params Entity[] filedUnder) => new ContactLong
        {
            Contact = new Contact { FirstName = first, LastName = last },
            EmailAddresses = { new EmailAddress { Email = email, IsDefault = true } },
            BusinessEntities = filedUnder.ToList()
        };

        [Fact]
        public void UserAddsRenamesAndDeletesAContact()
        {
            Login(Alice);
            var id = Shared.ContactDB.Insert(this, NewContact("Ann", "Lee", "ann@lee.com", Cat(Suppliers)));
            Assert.Contains("Ann Lee", Shared.ContactDB.LoadAllContacts().Select(c => c.Name));

            var contact = Shared.ContactDB.Read(id);
            contact.Contact.LastName = "Park";
            Shared.ContactDB.Update(this, contact);
            Assert.Equal("Ann Park", Shared.ContactDB.ContactFromContactId(id).Name);

            Shared.ContactDB.Delete(this, id);
            Assert.Null(Shared.ContactDB.ContactFromContactId(id));
            Assert.False(Server.Contacts.ContainsKey(id));
        }

        [Fact]
        public void ListingsAndLookUps()
        {
            var systemId = Guid.NewGuid();
            Server.Contacts[John].UserEntityType = UserEntityType.System;
            Server.Contacts[John].SystemId = systemId;
            Server.Relations.Add(new EntityRelation(EntityType.Company, Acme, EntityType.Contact, Jane, EntityRelationType.Staff));
            Login(Alice);
            var db = Shared.ContactDB;

            Assert.Equal(new[] { "Alice Self", "Jane Doe", "John Smith" }, db.LoadAllContacts().Select(c => c.Name).OrderBy(n => n));
            Assert.Equal(John, db.ContactFromContactId(systemId).Id);
            Assert.Equal("john@acme.com", db.Read(John).EmailAddresses.Single().Email);
            Assert.Equal(new[] { Jane }, db.GetContactsFromName("JANE doe"));
            var acme = Shared.CompanyDB.CompanyFromCompanyId(Acme);
            Assert.Equal(new[] { John }, db.ContactsFromEntity(new CategoryItem(Customers), EntityRelationType.Default).Select(c => c.Id));
            Assert.Equal(new[] { John }, db.ContactsFromEntity(acme, EntityRelationType.Default).Select(c => c.Id));
            Assert.Equal(new[] { Jane }, db.ContactsFromEntity(acme, EntityRelationType.Staff).Select(c => c.Id));
            Assert.Equal(3, db.ContactsFromEntity(acme, EntityRelationType.Member).Length);
        }

        [Fact]
        public void EmailLookUps()
        {
            Login(Alice);
            var db = Shared.ContactDB;
            Assert.Equal(John, db.GetContactIdByEmailAddress("john@acme.com"));
            Assert.Equal(Guid.Empty, db.GetContactIdByEmailAddress("info@acme.com"));
            Assert.Equal(Guid.Empty, db.GetContactIdByEmailAddress("nobody@acme.com"));
            Assert.Equal(John, db.GetContactIdFromDefaultEmailAddress("john@acme.com"));
            Assert.Equal(new[] { "alice@peldebex.test", "info@acme.com", "info@globex.com", "jane@globex.com", "john@acme.com" },
                db.GetAllEmailAddresses().OrderBy(a => a));
        }

        [Fact]
        public void InsertChecksAddressesSharesAndLinks()
        {
            Login(Alice);
            var count = Server.Contacts.Count;
            var e = Assert.Throws<AccessCacheException>(() => Shared.ContactDB.Insert(this, NewContact("Jo", "Smith", "john@acme.com")));
            Assert.Equal(AccessCacheExceptionType.DuplicateEmailAddress, e.ExceptionType);
            Assert.Contains("John Smith", e.ExceptionMessage);
            Assert.Equal(count, Server.Contacts.Count);

            var contact = NewContact("Ann", "Lee", "info@acme.com", Cat(BobShared), new Entity(EntityType.Company, Acme));
            contact.PostAddresses.Add(new PostAddress { City = "Rome", IsDefault = true });
            contact.IMAccount = new IMAccount { Skype = "s", Twitter = "t" };
            Guid id;
            using (var events = new AddressBookEvents())
            {
                id = Shared.ContactDB.Insert(this, contact);
                Assert.Equal(new[] { id }, events.Added.Select(i => i.Id));
                Assert.Equal(new[] { BobShared, Acme }, events.NewLinks.Select(r => r.RightId));
            }
            Assert.Equal(new[] { Bob.Id }, Server.Contacts[id].Data.SharedToUsers);
            var item = Shared.ContactDB.ContactFromContactId(id);
            Assert.Equal(("info@acme.com", "Rome", "s", "t"), (item.EmailAddress, item.PostAddress.City, item.Skype, item.Twitter));
            Assert.Contains(id, Shared.ContactDB.ContactsFromEntity(Shared.CompanyDB.CompanyFromCompanyId(Acme), EntityRelationType.Default).Select(c => c.Id));
        }

        [Fact]
        public void UpdateCarriesFieldsAndArrangesLinks()
        {
            // Links may be stored from either side: John to Customers, Suppliers and VIP to John.
            Server.Relations.Add(new EntityRelation(EntityType.Category, Suppliers, EntityType.Contact, John, EntityRelationType.Default));
            Server.Relations.Add(new EntityRelation(EntityType.Category, Vip, EntityType.Contact, John, EntityRelationType.Default));
            Login(Alice);
            var contact = Shared.ContactDB.Read(John);
            contact.Contact.FirstName = "Johnny";
            contact.Contact.Homepage = "smith.example";
            contact.Contact.IsPurchased = contact.Contact.Prohibited = true;
            contact.EmailAddresses[0].Email = "johnny@acme.com";
            contact.PostAddresses.Add(new PostAddress { City = "Oslo", IsDefault = true });
            contact.IMAccount = new IMAccount { LinkedIn = "js" };
            contact.BusinessEntities = new List<Entity> { Cat(Suppliers), new Entity(EntityType.Staff, Bob.Id) };
            using (var events = new AddressBookEvents())
            {
                Shared.ContactDB.Update(this, contact);
                Assert.Equal(new[] { Bob.Id }, events.NewLinks.Select(r => r.RightId));
                Assert.Equal(new[] { Customers, Vip }.OrderBy(g => g), events.RemovedLinks.Select(r => r.RightType == EntityType.Contact ? r.LeftId : r.RightId).OrderBy(g => g));
            }
            Assert.Equal("Johnny", Server.Contacts[John].Data.Contact.FirstName);
            var item = Shared.ContactDB.ContactFromContactId(John);
            Assert.Equal(("Johnny Smith", "johnny@acme.com", "Oslo", "smith.example", "js", null, true, true),
                (item.Name, item.EmailAddress, item.PostAddress.City, item.Website, item.LinkedIn, item.Skype, item.IsPurchased, item.Prohibited));
            Assert.Equal(new[] { John }, Shared.ContactDB.GetContactsFromName("johnny smith"));
            Assert.Empty(Shared.ContactDB.GetContactsFromName("John Smith"));
            Assert.Equal(John, Shared.ContactDB.GetContactIdFromDefaultEmailAddress("johnny@acme.com"));
            Assert.Equal(Guid.Empty, Shared.ContactDB.GetContactIdFromDefaultEmailAddress("john@acme.com"));
            Assert.Equal(new[] { Acme, Suppliers, Bob.Id }.OrderBy(g => g), Server.EntityRelationDB.ListAllEntities(EntityType.Contact, John, EntityRelationType.Default).Select(e => e.Id).OrderBy(g => g));

            // A contact that stands for another entity has only its links arranged.
            contact.OwnerEntity = new Entity(EntityType.User, Alice.Id);
            contact.Contact.FirstName = "Jon";
            Shared.ContactDB.Update(this, contact);
            Assert.Equal("Johnny Smith", Shared.ContactDB.ContactFromContactId(John).Name);
        }

        [Fact]
        public void EnableDisableSetsTheServerFlag()
        {
            Login(Alice);
            Shared.ContactDB.EnableDisable(this, new List<Guid> { John, Jane }, true);
            Assert.True(Server.Contacts[John].Disabled && Server.Contacts[Jane].Disabled);
            Shared.ContactDB.EnableDisable(this, new List<Guid> { John }, false);
            Assert.False(Server.Contacts[John].Disabled);
        }

        [Fact]
        public void DeleteRefusesOthersAndSystemContacts()
        {
            Server.Relations.Add(new EntityRelation(EntityType.Contact, AliceSelf, EntityType.Contact, John, EntityRelationType.OwnerLink));
            var plain = AddContact(Alice.Id, "Ann", "Lee", "ann@lee.com", new[] { Cat(Customers) });
            Login(Alice);

            Assert.Equal(AccessCacheExceptionType.NotOwnEntity, Assert.Throws<AccessCacheException>(() => Shared.ContactDB.Delete(this, Jane)).ExceptionType);
            Assert.Equal(AccessCacheExceptionType.SystemEntity, Assert.Throws<AccessCacheException>(() => Shared.ContactDB.Delete(this, John)).ExceptionType);
            Assert.True(Server.Contacts.ContainsKey(Jane) && Server.Contacts.ContainsKey(John));
            Assert.NotNull(Shared.ContactDB.ContactFromContactId(John));

            using (var events = new AddressBookEvents())
            {
                Shared.ContactDB.Delete(this, plain);
                Assert.Equal(new[] { plain }, events.Removed.Select(i => i.Id));
                Assert.Equal(new[] { Customers }, events.RemovedLinks.Select(r => r.RightId));
            }
            Assert.False(Server.Contacts.ContainsKey(plain));
            Assert.Null(Shared.ContactDB.ContactFromContactId(plain));
            Assert.Equal(new[] { John }, Shared.ContactDB.ContactsFromEntity(new CategoryItem(Customers), EntityRelationType.Default).Select(c => c.Id));
        }

        [Fact]
        public void IsDuplicateComparesNamesWithoutCase()
        {
            Login(Alice);
            Assert.True(Shared.ContactDB.IsDuplicate(Guid.Empty, "JOHN SMITH"));
            Assert.False(Shared.ContactDB.IsDuplicate(Guid.Empty, "Ann Lee"));
            Assert.False(Shared.ContactDB.IsDuplicate(John, "john smith"));
            Assert.True(Shared.ContactDB.IsDuplicate(Jane, "john smith"));
        }

        [Fact]
        public void LastModifiedComesLatestFirstFromTheCache()
        {
            Login(Alice);
            Server.ContactDB.Update(Server.ContactDB.Read(John));
            AddContact(Alice.Id, "Not", "Cached", "late@acme.com", new Entity[0]);
            Assert.Equal(new[] { John, Jane }, Shared.ContactDB.GetLastModifiedContacts(3).Select(c => c.Id));
        }
    }
}
