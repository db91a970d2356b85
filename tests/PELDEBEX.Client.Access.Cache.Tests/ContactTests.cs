/*
 * Tests the cached contact store, Shared.ContactDB, for a logged-in user against the server tables
 * in Server. Each test logs in, calls the cache, then checks both the cache's answers and the
 * server's rows. Where a change sends messages, the test wraps it in an EventLog scope and
 * compares the exact messages and their order. Expected names, ids and counts depend on the shared
 * test data of the base class, such as John, Jane, Acme and the Customers and Suppliers
 * categories.
 */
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
    public class ContactTests : AddressBookWorld
    {
        /// <summary>
        /// Builds a contact with last name "Lee" and one default address. Each entity passed
        /// becomes a business entity, and inserts are expected to create one link per entity, in
        /// the order given.
        /// </summary>
        private static ContactLong NewContact(string first, string email, params Entity[] filedUnder) => new ContactLong
        {
            Contact = new Contact { FirstName = first, LastName = "Lee" },
            EmailAddresses = { new EmailAddress { Email = email, IsDefault = true } },
            BusinessEntities = filedUnder.ToList()
        };

        [Fact]
        public void UserAddsRenamesAndDeletesAContact()
        {
            Login(Alice);
            var db = Shared.ContactDB;
            var id = db.Insert(this, NewContact("Ann", "ann@lee.com", Cat(Suppliers)));
            // Listed names are first and last name joined by a space, so "Ann" plus "Lee" is
            // expected as "Ann Lee".
            Assert.Contains("Ann Lee", db.LoadAllContacts().Select(c => c.Name));

            var contact = db.Read(id);
            contact.Contact.LastName = "Park";
            // One Update is expected to change both the cached item's name and the server's stored
            // record, as the next two asserts check.
            db.Update(this, contact);
            Assert.Equal("Ann Park", db.ContactFromContactId(id).Name);
            Assert.Equal("Park", Server.Contacts[id].Data.Contact.LastName);

            // Only messages raised inside this using block are captured; deleting must report the
            // category link's removal before the contact's own removal.
            using (var events = new EventLog())
            {
                db.Delete(this, id);
                Assert.Equal(new[] { "RemoveLink " + Link(EntityType.Contact, id, EntityType.Category, Suppliers), "Remove " + id }, events.Log);
            }
            Assert.Null(db.ContactFromContactId(id));
            Assert.False(Server.Contacts.ContainsKey(id));
            // The deleted contact must also leave the Suppliers folder listing, not just the
            // contact tables.
            Assert.Empty(ContactsOf(Folder(Suppliers)));
        }

        [Fact]
        public void ListingsLookUpsAndDuplicates()
        {
            // These server rows are changed before Login, so the data the cache reads at login
            // already includes them.
            var systemId = Guid.NewGuid();
            Server.Contacts[John].UserEntityType = UserEntityType.System;
            Server.Contacts[John].SystemId = systemId;
            Server.Relations.Add(new EntityRelation(EntityType.Company, Acme, EntityType.Contact, Jane, EntityRelationType.Staff));
            Login(Alice);
            var db = Shared.ContactDB;

            // Peter is not among the listed names, yet the next line still expects a lookup by his
            // id to find him.
            Assert.Equal(new[] { "Alice Self", "Jane Doe", "John Smith" }, db.LoadAllContacts().Select(c => c.Name).OrderBy(n => n));
            Assert.NotNull(db.ContactFromContactId(Peter));
            // Looking up by the SystemId set above resolves to John's own contact id.
            Assert.Equal(John, db.ContactFromContactId(systemId).Id);
            Assert.Equal("john@acme.com", db.Read(John).EmailAddresses.Single().Email);
            // Name lookup ignores case: "JANE doe" finds Jane.
            Assert.Equal(new[] { Jane }, db.GetContactsFromName("JANE doe"));
            var acme = new CompanyItem(Acme);
            Assert.Equal(new[] { John }, ContactsOf(Folder(Customers)));
            Assert.Equal(new[] { John }, ContactsOf(acme));
            Assert.Equal(new[] { Jane }, db.ContactsFromEntity(acme, EntityRelationType.Staff).Select(c => c.Id));
            // The Staff relation yields only Jane, while Member is expected to yield three
            // contacts for the same company.
            Assert.Equal(3, db.ContactsFromEntity(acme, EntityRelationType.Member).Length);
            // Guid.Empty checks the name against every contact, and case is ignored. Passing
            // John's own id skips John, so "john smith" is not a duplicate of himself but is one
            // for Jane. "Ann Lee" exists nowhere.
            Assert.Equal((true, false, false, true), (db.IsDuplicate(Guid.Empty, "JOHN SMITH"), db.IsDuplicate(Guid.Empty, "Ann Lee"), db.IsDuplicate(John, "john smith"), db.IsDuplicate(Jane, "john smith")));

            // The server-side update to John and the contact added after login do not pass through
            // the cache. Only John and Jane are expected, in that order, though up to three were
            // asked for.
            Server.ContactDB.Update(Server.ContactDB.Read(John));
            AddContact(Alice.Id, "Not", "Cached", "late@acme.com", new Entity[0]);
            Assert.Equal(new[] { John, Jane }, Ids(db.GetLastModifiedContacts(3)));
        }

        [Fact]
        public void EmailLookUps()
        {
            Login(Alice);
            var db = Shared.ContactDB;
            Assert.Equal((John, Guid.Empty, Guid.Empty), (db.GetContactIdByEmailAddress("john@acme.com"), db.GetContactIdByEmailAddress("info@acme.com"), db.GetContactIdByEmailAddress("no@acme.com")));
            Assert.Equal(John, db.GetContactIdFromDefaultEmailAddress("john@acme.com"));
            Assert.Equal(new[] { "alice@peldebex.test", "info@acme.com", "info@globex.com", "jane@globex.com", "john@acme.com" }, db.GetAllEmailAddresses().OrderBy(a => a));
        }

        [Fact]
        public void InsertChecksAddressesSharesAndLinks()
        {
            Login(Alice);
            var count = Server.Contacts.Count;
            // The address already belongs to John, so the insert must throw before anything
            // reaches the server. The server count is compared on the next line.
            var e = Assert.Throws<AccessCacheException>(() => Shared.ContactDB.Insert(this, NewContact("Jo", "john@acme.com")));
            Assert.Equal((AccessCacheExceptionType.DuplicateEmailAddress, count), (e.ExceptionType, Server.Contacts.Count));
            Assert.Contains("John Smith", e.ExceptionMessage);

            var carol = Guid.NewGuid();
            // carol is added only to Suppliers' share list, so the inserted contact's
            // SharedToUsers is expected to collect Bob from BobShared and carol from Suppliers, in
            // filing order.
            Server.Categories[Suppliers].SharedToUsers.Add(carol);
            var contact = NewContact("Ann", "info@acme.com", Cat(BobShared), Cat(Suppliers), new Entity(EntityType.Company, Acme));
            contact.PostAddresses.Add(new PostAddress { City = "Rome", IsDefault = true });
            contact.IMAccount = new IMAccount { Skype = "s", Twitter = "t" };
            Guid id;
            using (var events = new EventLog())
            {
                id = Shared.ContactDB.Insert(this, contact);
                // Expected order: "Add" first, then one "NewLink" per business entity, in the
                // order the entities were passed.
                Assert.Equal(new[] { "Add " + id, "NewLink " + Link(EntityType.Contact, id, EntityType.Category, BobShared),
                    "NewLink " + Link(EntityType.Contact, id, EntityType.Category, Suppliers), "NewLink " + Link(EntityType.Contact, id, EntityType.Company, Acme) }, events.Log);
            }
            Assert.Equal(new[] { Bob.Id, carol }, Server.Contacts[id].Data.SharedToUsers);
            var item = Shared.ContactDB.ContactFromContactId(id);
            // The item's address, city and IM fields come from the default email, the default post
            // address and the IMAccount set above.
            Assert.Equal(("info@acme.com", "Rome", "s", "t"), (item.EmailAddress, item.PostAddress.City, item.Skype, item.Twitter));
            Assert.Contains(id, ContactsOf(new CompanyItem(Acme)));
        }

        [Fact]
        public void UpdateCarriesFieldsAndArrangesLinks()
        {
            // Links may be stored from either side: John to Customers, Suppliers and VIP to John.
            Server.Relations.Add(new EntityRelation(EntityType.Category, Suppliers, EntityType.Contact, John, EntityRelationType.Default));
            // The new entity list below keeps Suppliers, adds a Staff link to Bob, and drops
            // Customers and Vip. Suppliers is stored from the category side, so it is expected to
            // survive without a new link.
            Server.Relations.Add(new EntityRelation(EntityType.Category, Vip, EntityType.Contact, John, EntityRelationType.Default));
            Login(Alice);
            var db = Shared.ContactDB;
            var contact = db.Read(John);
            contact.Contact.FirstName = "Johnny";
            contact.Contact.Homepage = "smith.example";
            contact.Contact.IsPurchased = contact.Contact.Prohibited = true;
            contact.EmailAddresses[0].Email = "johnny@acme.com";
            contact.PostAddresses.Add(new PostAddress { City = "Oslo", IsDefault = true });
            contact.IMAccount = new IMAccount { LinkedIn = "js" };
            contact.BusinessEntities = new List<Entity> { Cat(Suppliers), new Entity(EntityType.Staff, Bob.Id) };
            using (var events = new EventLog())
            {
                db.Update(this, contact);
                // Order is not checked here. The Vip removal is reported from the category side,
                // the direction in which it was stored.
                events.Unordered("Update " + John, "NewLink " + Link(EntityType.Contact, John, EntityType.Staff, Bob.Id),
                    "RemoveLink " + Link(EntityType.Contact, John, EntityType.Category, Customers), "RemoveLink " + Link(EntityType.Category, Vip, EntityType.Contact, John));
            }
            var item = db.ContactFromContactId(John);
            Assert.Equal(("Johnny Smith", "johnny@acme.com", "Oslo", "smith.example", "js", null, true, true),
                (item.Name, item.EmailAddress, item.PostAddress.City, item.Website, item.LinkedIn, item.Skype, item.IsPurchased, item.Prohibited));
            // The old name no longer finds anything once the first name changes; only "johnny
            // smith" resolves to John.
            Assert.Equal((John, 0), (db.GetContactsFromName("johnny smith").Single(), db.GetContactsFromName("John Smith").Count));
            // The default-address lookup follows the edited email, and the old address now gives
            // Guid.Empty.
            Assert.Equal((John, Guid.Empty), (db.GetContactIdFromDefaultEmailAddress("johnny@acme.com"), db.GetContactIdFromDefaultEmailAddress("john@acme.com")));
            Assert.Equal(new[] { John }, ContactsOf(Folder(Suppliers)));
            // The server's links for John are expected to be Acme, Suppliers and Bob's staff link.
            // Acme remains even though it is not in the new entity list.
            Assert.Equal(Sorted(new[] { Acme, Suppliers, Bob.Id }), ServerLinks(EntityType.Contact, John));
        }

        [Fact]
        public void EnableDisableSetsTheServerFlag()
        {
            Login(Alice);
            Shared.ContactDB.EnableDisable(this, new List<Guid> { John, Jane }, true);
            // The later call wins for John, so he ends enabled while Jane stays disabled.
            Shared.ContactDB.EnableDisable(this, new List<Guid> { John }, false);
            Assert.Equal((false, true), (Server.Contacts[John].Disabled, Server.Contacts[Jane].Disabled));
        }

        [Fact]
        public void DeleteRefusesOthersAndSystemContacts()
        {
            // This OwnerLink between AliceSelf and John is what makes John count as a system
            // contact here, so his delete is refused with SystemEntity. Jane is refused as not
            // Alice's own.
            Server.Relations.Add(new EntityRelation(EntityType.Contact, AliceSelf, EntityType.Contact, John, EntityRelationType.OwnerLink));
            Login(Alice);
            var db = Shared.ContactDB;
            Assert.Equal(AccessCacheExceptionType.NotOwnEntity, Assert.Throws<AccessCacheException>(() => db.Delete(this, Jane)).ExceptionType);
            Assert.Equal(AccessCacheExceptionType.SystemEntity, Assert.Throws<AccessCacheException>(() => db.Delete(this, John)).ExceptionType);
            Assert.True(Server.Contacts.ContainsKey(Jane) && Server.Contacts.ContainsKey(John));
            // A refused delete must leave the cached entry as well as the server rows.
            Assert.NotNull(db.ContactFromContactId(John));
        }
    }
}
