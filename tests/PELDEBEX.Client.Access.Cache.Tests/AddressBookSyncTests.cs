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
            var id = AddCompany(Bob.Id, "Umbrella", "u@umbrella.com", new[] { BobShared }, Alice.Id);
            var owner = Server.CompanyDB.CompanyFromCompanyId(id);
            var ken = AddContact(Bob.Id, "Ken", "Lee", "ken@umbrella.com", new Entity[0]);
            var staff = new EntityRelation(EntityType.Contact, ken, EntityType.Company, id, EntityRelationType.Default);
            void Push(CompanyMessageType type) => ModuleInfoCollection.DefaultModule.RaiseSupportedEvent("DefaultCompanyEvent", this,
                new SynchronizeCompanyArgs { MessageType = type, CompanyOwner = owner, CategoryId = BobShared, Relation = staff });

            using (var events = new AddressBookEvents())
            {
                Push(CompanyMessageType.Insert);
                Assert.Contains("Umbrella", Shared.CompanyDB.LoadAllCompanies().Select(c => c.Name));
                Assert.Contains(id, CompaniesOf(Folder(BobShared)));
                Assert.Equal((id, BobShared), (Ids(events.Added).Single(), events.NewLinks.Single().RightId));
            }

            Server.Companies[id].Data.Company.CompanyName = owner.Company.CompanyName = "Umbrella Corp";
            using (var events = new AddressBookEvents())
            {
                Push(CompanyMessageType.Update);
                Assert.Equal((id, "Umbrella Corp"), (Shared.CompanyDB.GetCompaniesFromName("umbrella corp").Single(), events.Updated.Single().Name));
            }

            Server.Relations.Add(staff);
            using (var events = new AddressBookEvents())
            {
                Push(CompanyMessageType.InsertBusiness);
                Assert.Equal((ken, ken), (Ids(events.Added).Single(), events.NewLinks.Single().LeftId));
                Assert.Equal(new[] { ken }, ContactsOf(new CompanyItem(id)));
            }

            Server.Relations.Remove(staff);
            using (var events = new AddressBookEvents())
            {
                Push(CompanyMessageType.RemoveBusiness);
                Assert.Equal(ken, events.RemovedLinks.Single().LeftId);
                Assert.Empty(ContactsOf(new CompanyItem(id)));
            }

            Server.CompanyDB.Delete(id);
            using (var events = new AddressBookEvents())
            {
                Push(CompanyMessageType.Delete);
                Assert.Null(Shared.CompanyDB.CompanyFromCompanyId(id));
                Assert.Equal((id, BobShared), (Ids(events.Removed).Single(), events.RemovedLinks.Single().RightId));
                Assert.DoesNotContain(id, CompaniesOf(Folder(BobShared)));
            }
        }

        [Fact]
        public void ContactMessages()
        {
            Login(Alice);
            var ken = AddContact(Bob.Id, "Ken", "Lee", "ken@globex.com", new[] { Cat(BobShared), new Entity(EntityType.Company, Globex) }, Alice.Id);
            var owner = Server.ContactDB.ContactFromContactId(ken);
            void Push(ContactMessageType type) => ModuleInfoCollection.DefaultModule.RaiseSupportedEvent(ClientEventArgs.SynchronizeContact, this,
                new SynchronizeContactArgs { MessageType = type, ContactOwner = owner, CategoryId = BobShared });

            using (var events = new AddressBookEvents())
            {
                Push(ContactMessageType.AutoAdd);
                Assert.Contains("Ken Lee", Shared.ContactDB.LoadAllContacts().Select(c => c.Name));
                Assert.Equal(new[] { ken }, Ids(events.Added));
                Assert.Equal(Sorted(new[] { BobShared, Globex }), Partners(events.NewLinks, ken));
                Assert.Contains(ken, ContactsOf(new CompanyItem(Globex)));
            }

            // Filed under Customers instead of Partners, and renamed.
            Server.Contacts[ken].Data.Contact.FirstName = owner.Contact.FirstName = "Kenny";
            Server.Relations.RemoveAll(r => r.LeftId == ken && r.RightId == BobShared);
            Server.Relations.Add(new EntityRelation(EntityType.Category, Customers, EntityType.Contact, ken, EntityRelationType.Default));
            using (var events = new AddressBookEvents())
            {
                Push(ContactMessageType.Updated);
                Assert.Equal((ken, "Kenny Lee"), (Shared.ContactDB.GetContactsFromName("kenny lee").Single(), events.Updated.Single().Name));
                Assert.Equal((Customers, BobShared), (Partners(events.NewLinks, ken).Single(), Partners(events.RemovedLinks, ken).Single()));
                Assert.DoesNotContain(ken, ContactsOf(Folder(BobShared)));
                Assert.Contains(ken, ContactsOf(Folder(Customers)));
            }

            Server.ContactDB.Delete(ken);
            using (var events = new AddressBookEvents())
            {
                Push(ContactMessageType.Deleted);
                Assert.Null(Shared.ContactDB.ContactFromContactId(ken));
                Assert.Equal(new[] { ken }, Ids(events.Removed));
                Assert.Equal(Sorted(new[] { Customers, Globex }), Partners(events.RemovedLinks, ken));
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

        /// <summary>The other sides of the links, in order.</summary>
        protected static Guid[] Partners(IEnumerable<EntityRelationItem> links, Guid self) => Sorted(links.Select(r => r.LeftId == self ? r.RightId : r.LeftId));

        /// <summary>What the server links to the entity by Default links, in order.</summary>
        protected static Guid[] ServerLinks(EntityType type, Guid id) => Sorted(Server.EntityRelationDB.ListAllEntities(type, id, EntityRelationType.Default).Select(e => e.Id));

        protected static Guid[] Sorted(IEnumerable<Guid> ids) => ids.OrderBy(g => g).ToArray();
    }

    /// <summary>
    /// Records the change events raised while it lives.
    /// </summary>
    internal sealed class AddressBookEvents : IDisposable
    {
        public readonly List<IEntityItem> Added = new List<IEntityItem>(), Updated = new List<IEntityItem>(), Removed = new List<IEntityItem>();
        public readonly List<EntityRelationItem> NewLinks = new List<EntityRelationItem>(), RemovedLinks = new List<EntityRelationItem>();

        public AddressBookEvents()
        {
            EntityItemEvents.AddEntityItem += OnAdd;
            EntityItemEvents.UpdateEntityItem += OnUpdate;
            EntityItemEvents.RemoveEntityItem += OnRemove;
            EntityRelationEvents.NewLink += OnNewLink;
            EntityRelationEvents.RemoveLink += OnRemoveLink;
        }

        private void OnAdd(object sender, IEntityItem item, IEntityItem parent) => Added.Add(item);
        private void OnUpdate(object sender, IEntityItem item) => Updated.Add(item);
        private void OnRemove(object sender, IEntityItem item, IEntityItem parent) => Removed.Add(item);
        private void OnNewLink(object sender, LinkEventArgs e) => NewLinks.Add(e.EntityRelation);
        private void OnRemoveLink(object sender, LinkEventArgs e) => RemovedLinks.Add(e.EntityRelation);

        public void Dispose()
        {
            EntityItemEvents.AddEntityItem -= OnAdd;
            EntityItemEvents.UpdateEntityItem -= OnUpdate;
            EntityItemEvents.RemoveEntityItem -= OnRemove;
            EntityRelationEvents.NewLink -= OnNewLink;
            EntityRelationEvents.RemoveLink -= OnRemoveLink;
        }
    }
}
