using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using Xunit;

namespace PELDEBEX.Client.Access.Cache.Tests
{
    /// <summary>
    /// Server-pushed company and contact messages; each test changes the stand-in's tables first.
    /// </summary>
    public class AddressBookSyncTests : AddressBookWorld
    {
        [Fact]
        public void CompanyMessages()
        {
            Login(Alice);
            // Alice is the session user while Bob owns the company, which is filed under
            // BobShared; the NotOwnEntity check further down rests on that ownership.
            var id = AddCompany(Bob.Id, "Umbrella", "u@umbrella.com", new[] { BobShared }, Alice.Id);
            // The server's own record is what every push carries as CompanyOwner, so the rename
            // step below changes this object as well as the server table.
            var owner = Server.CompanyDB.CompanyFromCompanyId(id);
            // Ken is filed nowhere, so the first time the cache reports him is the Add in the
            // InsertBusiness step.
            var ken = AddContact(Bob.Id, "Ken", "Lee", "ken@umbrella.com", new Entity[0]);
            // Built but not stored yet: each push carries it as Relation, and the two business
            // steps add it to the server and take it away before pushing.
            var staff = new EntityRelation(EntityType.Contact, ken, EntityType.Company, id, EntityRelationType.Default);
            var filed = Link(EntityType.Company, id, EntityType.Category, BobShared);
            // Every push sends the same owner, category and relation, and only the message type
            // differs, so each step must set up the server before it pushes.
            void Push(CompanyMessageType type) => ModuleInfoCollection.DefaultModule.RaiseSupportedEvent("DefaultCompanyEvent", this,
                new SynchronizeCompanyArgs { MessageType = type, CompanyOwner = owner, CategoryId = BobShared, Relation = staff });

            using (var events = new EventLog())
            {
                Push(CompanyMessageType.Insert);
                Assert.Contains("Umbrella", Shared.CompanyDB.LoadAllCompanies().Select(c => c.Name));
                Assert.Contains(id, CompaniesOf(Folder(BobShared)));
                // This check is ordered: the Add must come before the link to BobShared, unlike
                // the Unordered checks in the contact test.
                Assert.Equal(new[] { "Add " + id, "NewLink " + filed }, events.Log);
            }

            // Renamed in the server table and in the pushed record alike, so the two agree when
            // the Update push arrives.
            Server.Companies[id].Data.Company.CompanyName = owner.Company.CompanyName = "Umbrella Corp";
            using (var events = new EventLog())
            {
                Push(CompanyMessageType.Update);
                // A lookup by the lower-case name still finds the company, and exactly one Update
                // event is logged, carrying the new name.
                Assert.Equal((id, "Umbrella Corp", "Update " + id), (Shared.CompanyDB.GetCompaniesFromName("umbrella corp").Single(), events.Items.Single().Name, events.Log.Single()));
            }
            // Bob's company stays his after the push.
            Assert.Equal(AccessCacheExceptionType.NotOwnEntity, Assert.Throws<AccessCacheException>(() => Shared.CompanyDB.Delete(this, id)).ExceptionType);

            // Added straight to the list, skipping AddRelation's duplicate check and copy, so the
            // stored relation is the same object the push carries.
            Server.Relations.Add(staff);
            using (var events = new EventLog())
            {
                Push(CompanyMessageType.InsertBusiness);
                // Ken is expected to be added before the link is logged, since he was not in the
                // cache until this push.
                Assert.Equal(new[] { "Add " + ken, "NewLink " + new EntityRelationItem(staff) }, events.Log);
                Assert.Equal(new[] { ken }, ContactsOf(new CompanyItem(id)));
            }

            // Remove finds the relation because it is the very object added above.
            Server.Relations.Remove(staff);
            using (var events = new EventLog())
            {
                Push(CompanyMessageType.RemoveBusiness);
                // Only the link goes: Ken himself is not logged as removed and stays cached.
                Assert.Equal(new[] { "RemoveLink " + new EntityRelationItem(staff) }, events.Log);
                Assert.Empty(ContactsOf(new CompanyItem(id)));
            }

            // The company is gone from the server before the Delete push, and the cache must then
            // drop both the company and its category link.
            Server.CompanyDB.Delete(id);
            using (var events = new EventLog())
            {
                Push(CompanyMessageType.Delete);
                Assert.Null(Shared.CompanyDB.CompanyFromCompanyId(id));
                Assert.Equal(new[] { "Remove " + id, "RemoveLink " + filed }, events.Log);
                Assert.DoesNotContain(id, CompaniesOf(Folder(BobShared)));
            }
        }

        [Fact]
        public void ContactMessages()
        {
            Login(Alice);
            // Ken belongs to Bob and starts with two Default links, to BobShared and to Globex,
            // which the AutoAdd push is expected to bring into the cache.
            var ken = AddContact(Bob.Id, "Ken", "Lee", "ken@globex.com", new[] { Cat(BobShared), new Entity(EntityType.Company, Globex) }, Alice.Id);
            var owner = Server.ContactDB.ContactFromContactId(ken);
            void Push(ContactMessageType type) => ModuleInfoCollection.DefaultModule.RaiseSupportedEvent(ClientEventArgs.SynchronizeContact, this,
                new SynchronizeContactArgs { MessageType = type, ContactOwner = owner, CategoryId = BobShared });
            // Builds an expected log line for a contact-first link, for example "NewLink "
            // followed by the link from ken to Customers.
            string Filed(string kind, EntityType type, Guid other) => kind + Link(EntityType.Contact, ken, type, other);

            using (var events = new EventLog())
            {
                Push(ContactMessageType.AutoAdd);
                Assert.Contains("Ken Lee", Shared.ContactDB.LoadAllContacts().Select(c => c.Name));
                // The three events may arrive in any order, so only their presence is checked.
                events.Unordered("Add " + ken, Filed("NewLink ", EntityType.Category, BobShared), Filed("NewLink ", EntityType.Company, Globex));
                Assert.Contains(ken, ContactsOf(new CompanyItem(Globex)));
            }

            // Filed under Customers instead of Partners, no longer staff of Globex, and renamed.
            Server.Contacts[ken].Data.Contact.FirstName = owner.Contact.FirstName = "Kenny";
            // Removes the two links stored with ken on the left, taking him out of BobShared and
            // off Globex's staff on the server.
            Server.Relations.RemoveAll(r => r.LeftId == ken && (r.RightId == BobShared || r.RightId == Globex));
            // This link is stored with the category on the left, yet the NewLink expected below is
            // written contact-first.
            Server.Relations.Add(new EntityRelation(EntityType.Category, Customers, EntityType.Contact, ken, EntityRelationType.Default));
            using (var events = new EventLog())
            {
                Push(ContactMessageType.Updated);
                Assert.Equal((ken, "Kenny Lee"), (Shared.ContactDB.GetContactsFromName("kenny lee").Single(), events.Items.Single().Name));
                // One Update, one new link and two removed links, in any order.
                events.Unordered("Update " + ken, Filed("NewLink ", EntityType.Category, Customers), Filed("RemoveLink ", EntityType.Category, BobShared),
                    Filed("RemoveLink ", EntityType.Company, Globex));
                Assert.DoesNotContain(ken, ContactsOf(Folder(BobShared)));
                Assert.DoesNotContain(ken, ContactsOf(new CompanyItem(Globex)));
                Assert.Contains(ken, ContactsOf(Folder(Customers)));
            }

            Server.ContactDB.Delete(ken);
            using (var events = new EventLog())
            {
                Push(ContactMessageType.Deleted);
                Assert.Null(Shared.ContactDB.ContactFromContactId(ken));
                // Only the Customers link is left to remove, because the other two went in the
                // update step.
                events.Unordered("Remove " + ken, Filed("RemoveLink ", EntityType.Category, Customers));
            }
        }
    }

    /// <summary>
    /// What the company, contact and sync tests share.
    /// </summary>
    public abstract class AddressBookWorld : World
    {
        protected static Entity Cat(Guid id) => new Entity(EntityType.Category, id);

        protected static CategoryItem Folder(Guid id) => new CategoryItem(id);

        protected static Guid[] Ids(IEnumerable<IEntityItem> items) => items.Select(i => i.Id).ToArray();

        /// <summary>Ids of the cached companies, or contacts, with a Default link to the entity.</summary>
        protected static Guid[] CompaniesOf(IEntityItem e) => Ids(Shared.CompanyDB.CompaniesFromEntity(e, EntityRelationType.Default));

        protected static Guid[] ContactsOf(IEntityItem e) => Ids(Shared.ContactDB.ContactsFromEntity(e, EntityRelationType.Default));

        /// <summary>
        /// Always a Default link written with the given entity first; the expected log lines in the
        /// sync tests are built in this form.
        /// </summary>
        protected static EntityRelationItem Link(EntityType type, Guid id, EntityType otherType, Guid other) =>
            new EntityRelationItem(type, id, otherType, other, EntityRelationType.Default);

        /// <summary>What the server links to the entity by Default links, in order.</summary>
        protected static Guid[] ServerLinks(EntityType type, Guid id) => Sorted(Server.EntityRelationDB.ListAllEntities(type, id, EntityRelationType.Default).Select(e => e.Id));

        /// <summary>
        /// Orders by Guid comparison, not by insertion, so results compare the same whatever order
        /// the relations were stored in.
        /// </summary>
        protected static Guid[] Sorted(IEnumerable<Guid> ids) => ids.OrderBy(g => g).ToArray();
    }
}
