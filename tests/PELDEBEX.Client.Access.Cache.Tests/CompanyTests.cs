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
    public class CompanyTests : World
    {
        private static Entity Cat(Guid id) => new Entity(EntityType.Category, id);

        private static CompanyLong NewCompany(string name, string email, params Entity[] filedUnder) => new CompanyLong
        {
            Company = new Company { CompanyName = name },
            EmailAddresses = { new EmailAddress { Email = email, IsDefault = true } },
            BusinessEntities = filedUnder.ToList()
        };

        [Fact]
        public void UserAddsRenamesAndDeletesACompany()
        {
            Login(Alice);
            var id = Shared.CompanyDB.Insert(this, NewCompany("Hooli", "hi@hooli.com", Cat(Suppliers)));
            Assert.Contains("Hooli", Shared.CompanyDB.LoadAllCompanies().Select(c => c.Name));

            var company = Shared.CompanyDB.Read(id);
            company.Company.CompanyName = "Hooli Inc";
            Shared.CompanyDB.Update(this, company);
            Assert.Equal("Hooli Inc", Shared.CompanyDB.CompanyFromCompanyId(id).Name);

            Shared.CompanyDB.Delete(this, id);
            Assert.Null(Shared.CompanyDB.CompanyFromCompanyId(id));
            Assert.False(Server.Companies.ContainsKey(id));
        }

        [Fact]
        public void ListingsAndLookUps()
        {
            var systemId = Guid.NewGuid();
            Server.Companies[Acme].UserEntityType = UserEntityType.System;
            Server.Companies[Acme].SystemId = systemId;
            Server.Participants.Add(new ProjectParticipant(Merger, new Entity(EntityType.Company, Initech), Guid.Empty));
            Server.Relations.Add(new EntityRelation(EntityType.Contact, John, EntityType.Company, Globex, EntityRelationType.Member));
            Login(Alice);
            var db = Shared.CompanyDB;

            Assert.Equal(new[] { "Acme", "Globex" }, db.LoadAllCompanies().Select(c => c.Name).OrderBy(n => n));
            Assert.NotNull(db.CompanyFromCompanyId(Initech));
            Assert.Equal(new[] { Globex }, db.LoadAllCompaniesByOwnerId(Bob.Id).Select(c => c.Id));
            Assert.Equal(Acme, db.CompanyFromCompanyId(systemId).Id);
            Assert.Equal("info@acme.com", db.Read(Acme).EmailAddresses.Single().Email);
            Assert.Equal(new[] { Globex }, db.GetCompaniesFromName("gLOBEX"));
            Assert.Equal(new[] { Acme }, db.CompaniesFromEntity(new CategoryItem(Customers), EntityRelationType.Default).Select(c => c.Id));
            var john = Shared.ContactDB.ContactFromContactId(John);
            Assert.Equal(new[] { Acme }, db.CompaniesFromEntity(john, EntityRelationType.Default).Select(c => c.Id));
            Assert.Equal(new[] { Globex }, db.CompaniesFromEntity(john, EntityRelationType.Member).Select(c => c.Id));
            Assert.Equal(2, db.CompaniesFromEntity(new CategoryItem(Customers), EntityRelationType.Staff).Length);
        }

        [Fact]
        public void InsertChecksAddressesSharesAndLinks()
        {
            Login(Alice);
            var count = Server.Companies.Count;
            var e = Assert.Throws<AccessCacheException>(() => Shared.CompanyDB.Insert(this, NewCompany("Acme 2", "info@acme.com")));
            Assert.Equal((AccessCacheExceptionType.DuplicateEmailAddress, "Acme"), (e.ExceptionType, e.ExceptionMessage));
            Assert.Equal(count, Server.Companies.Count);

            var company = NewCompany("Hooli", "john@acme.com", Cat(BobShared), Cat(Suppliers));
            company.PostAddresses.Add(new PostAddress { City = "Paris", IsDefault = true });
            company.IMAccount = new IMAccount { Skype = "s", Facebook = "f", LinkedIn = "l", Twitter = "t" };
            company.Company.IsPurchased = true;
            Guid id;
            using (var events = new AddressBookEvents())
            {
                id = Shared.CompanyDB.Insert(this, company);
                Assert.Equal(new[] { id }, events.Added.Select(i => i.Id));
                Assert.Equal(new[] { BobShared, Suppliers }, events.NewLinks.Select(r => r.RightId));
            }
            Assert.Equal(new[] { Bob.Id }, Server.Companies[id].Data.SharedToUsers);
            var item = Shared.CompanyDB.CompanyFromCompanyId(id);
            Assert.Equal(("john@acme.com", "Paris", "s", "f", "l", "t", true),
                (item.EmailAddress, item.PostAddress.City, item.Skype, item.Facebook, item.LinkedIn, item.Twitter, item.IsPurchased));
            Assert.True(Shared.EntityRelationDB.Contains(new EntityRelationItem(EntityType.Company, id, EntityType.Category, Suppliers, EntityRelationType.Default)));
        }

        [Fact]
        public void UpdateCarriesFieldsAndArrangesLinks()
        {
            // Links may be stored from either side: Acme to Customers, John to Acme, Suppliers to Acme.
            Server.Relations.Add(new EntityRelation(EntityType.Category, Suppliers, EntityType.Company, Acme, EntityRelationType.Default));
            Login(Alice);
            var company = Shared.CompanyDB.Read(Acme);
            company.Company.CompanyName = "Acme Corp";
            company.Company.Homepage = "acme.example";
            company.EmailAddresses[0].IsDefault = false;
            company.IMAccount = new IMAccount { Skype = "acme" };
            company.BusinessEntities = new List<Entity> { Cat(Suppliers), new Entity(EntityType.Contact, Jane) };
            using (var events = new AddressBookEvents())
            {
                Shared.CompanyDB.Update(this, company);
                Assert.Equal(new[] { Jane }, events.NewLinks.Select(r => r.RightId));
                Assert.Equal(new[] { Customers, John }.OrderBy(g => g), events.RemovedLinks.Select(r => r.RightType == EntityType.Company ? r.LeftId : r.RightId).OrderBy(g => g));
            }
            Assert.Equal("Acme Corp", Server.Companies[Acme].Data.Company.CompanyName);
            var item = Shared.CompanyDB.CompanyFromCompanyId(Acme);
            Assert.Equal(("Acme Corp", null, "acme.example", "acme", null), (item.Name, item.EmailAddress, item.Website, item.Skype, item.Twitter));
            Assert.Equal(new[] { Acme }, Shared.CompanyDB.GetCompaniesFromName("acme corp"));
            Assert.Empty(Shared.CompanyDB.GetCompaniesFromName("Acme"));
            Assert.Equal(new[] { Jane }, Shared.ContactDB.ContactsFromEntity(item, EntityRelationType.Default).Select(c => c.Id));
            Assert.Equal(new[] { Acme }, Shared.CompanyDB.CompaniesFromEntity(new CategoryItem(Suppliers), EntityRelationType.Default).Select(c => c.Id));
            Assert.Empty(Shared.CompanyDB.CompaniesFromEntity(new CategoryItem(Customers), EntityRelationType.Default));
            Assert.Equal(new[] { Suppliers, Jane }.OrderBy(g => g), Server.EntityRelationDB.ListAllEntities(EntityType.Company, Acme, EntityRelationType.Default).Select(e => e.Id).OrderBy(g => g));
        }

        [Fact]
        public void EnableDisableSetsTheServerFlag()
        {
            Login(Alice);
            Shared.CompanyDB.EnableDisable(this, new List<Guid> { Acme, Globex }, true);
            Assert.True(Server.Companies[Acme].Disabled && Server.Companies[Globex].Disabled);
            Shared.CompanyDB.EnableDisable(this, new List<Guid> { Acme }, false);
            Assert.False(Server.Companies[Acme].Disabled);
        }

        [Fact]
        public void DeleteRefusesOthersAndSystemCompanies()
        {
            var linked = AddCompany(Alice.Id, "Acme Self", "self@acme.com", new Guid[0]);
            Server.Relations.Add(new EntityRelation(EntityType.Company, linked, EntityType.Company, Acme, EntityRelationType.OwnerLink));
            var plain = AddCompany(Alice.Id, "Plain", "plain@acme.com", new[] { Customers });
            Login(Alice);

            Assert.Equal(AccessCacheExceptionType.NotOwnEntity, Assert.Throws<AccessCacheException>(() => Shared.CompanyDB.Delete(this, Globex)).ExceptionType);
            Assert.Equal(AccessCacheExceptionType.SystemEntity, Assert.Throws<AccessCacheException>(() => Shared.CompanyDB.Delete(this, linked)).ExceptionType);
            Assert.True(Server.Companies.ContainsKey(Globex) && Server.Companies.ContainsKey(linked));
            Assert.NotNull(Shared.CompanyDB.CompanyFromCompanyId(linked));

            using (var events = new AddressBookEvents())
            {
                Shared.CompanyDB.Delete(this, plain);
                Assert.Equal(new[] { plain }, events.Removed.Select(i => i.Id));
                Assert.Equal(new[] { Customers }, events.RemovedLinks.Select(r => r.RightId));
            }
            Assert.False(Server.Companies.ContainsKey(plain));
            Assert.Null(Shared.CompanyDB.CompanyFromCompanyId(plain));
            Assert.Equal(new[] { Acme }, Shared.CompanyDB.CompaniesFromEntity(new CategoryItem(Customers), EntityRelationType.Default).Select(c => c.Id));
        }

        [Fact]
        public void IsDuplicateComparesNamesWithoutCase()
        {
            Login(Alice);
            Assert.True(Shared.CompanyDB.IsDuplicate(Guid.Empty, "ACME"));
            Assert.False(Shared.CompanyDB.IsDuplicate(Guid.Empty, "Hooli"));
            Assert.False(Shared.CompanyDB.IsDuplicate(Acme, "acme"));
            Assert.True(Shared.CompanyDB.IsDuplicate(Globex, "acme"));
        }

        [Fact]
        public void LastModifiedComesLatestFirstFromTheCache()
        {
            Login(Alice);
            Server.CompanyDB.Update(Server.CompanyDB.Read(Globex));
            AddCompany(Alice.Id, "Not cached", "late@acme.com", new Guid[0]);
            Assert.Equal(new[] { Globex, Acme }, Shared.CompanyDB.GetLastModifiedCompanies(5).Select(c => c.Id));
            Assert.Equal(new[] { Globex }, Shared.CompanyDB.GetLastModifiedCompanies(2).Select(c => c.Id));
        }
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
