/*
 * Tests the cache's company store for Alice. It covers add, rename and delete, listings and
 * lookups, and duplicate checks by name and by e-mail address. It also checks how links are added
 * and removed on update, the enabled flag, and the refusal to delete others' or system companies.
 * Every change made through Shared.CompanyDB is checked on the server too, and EventLog records
 * the Add, Remove and link events in their order.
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
    public class CompanyTests : AddressBookWorld
    {
        /// <summary>
        /// A company with one default address, filed into each given folder through Cat.
        /// </summary>
        private static CompanyLong NewCompany(string name, string email, params Guid[] categories) => new CompanyLong
        {
            Company = new Company { CompanyName = name },
            EmailAddresses = { new EmailAddress { Email = email, IsDefault = true } },
            BusinessEntities = categories.Select(Cat).ToList()
        };

        [Fact]
        public void UserAddsRenamesAndDeletesACompany()
        {
            Login(Alice);
            var db = Shared.CompanyDB;
            var id = db.Insert(this, NewCompany("Hooli", "hi@hooli.com", Suppliers));
            Assert.Contains("Hooli", db.LoadAllCompanies().Select(c => c.Name));

            var company = db.Read(id);
            company.Company.CompanyName = "Hooli Inc";
            db.Update(this, company);
            Assert.Equal("Hooli Inc", db.CompanyFromCompanyId(id).Name);
            Assert.Equal("Hooli Inc", Server.Companies[id].Data.Company.CompanyName);

            using (var events = new EventLog())
            {
                db.Delete(this, id);
                // The company's link to Suppliers is removed before the company itself.
                Assert.Equal(new[] { "RemoveLink " + Link(EntityType.Company, id, EntityType.Category, Suppliers), "Remove " + id }, events.Log);
            }
            Assert.Null(db.CompanyFromCompanyId(id));
            Assert.False(Server.Companies.ContainsKey(id));
            Assert.Empty(CompaniesOf(Folder(Suppliers)));
        }

        [Fact]
        public void ListingsLookUpsAndDuplicates()
        {
            var systemId = Guid.NewGuid();
            // Acme becomes a system company whose system id must also find it, as checked below.
            Server.Companies[Acme].UserEntityType = UserEntityType.System;
            Server.Companies[Acme].SystemId = systemId;
            // Initech becomes a participant of Merger, so it can be read by id although it is not
            // in the listing.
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
            var john = new ContactItem(John);
            Assert.Equal(new[] { Acme }, CompaniesOf(Folder(Customers)));
            Assert.Equal(new[] { Acme }, CompaniesOf(john));
            Assert.Equal(new[] { Globex }, db.CompaniesFromEntity(john, EntityRelationType.Member).Select(c => c.Id));
            Assert.Equal(2, db.CompaniesFromEntity(john, EntityRelationType.Staff).Length);
            // Case is ignored and the company itself does not count: "acme" is no duplicate for
            // Acme but is one for Globex; Guid.Empty stands for a company not yet stored.
            Assert.Equal((true, false, false, true), (db.IsDuplicate(Guid.Empty, "ACME"), db.IsDuplicate(Guid.Empty, "Hooli"), db.IsDuplicate(Acme, "acme"), db.IsDuplicate(Globex, "acme")));

            // Updating Globex on the server makes it the most recently modified company.
            Server.CompanyDB.Update(Server.CompanyDB.Read(Globex));
            AddCompany(Alice.Id, "Not cached", "late@acme.com", new Guid[0]);
            // The company added on the server after login appears in neither result.
            Assert.Equal(new[] { Globex, Acme }, Ids(db.GetLastModifiedCompanies(5)));
            Assert.Equal(new[] { Globex }, Ids(db.GetLastModifiedCompanies(2)));
        }

        [Fact]
        public void InsertChecksAddressesSharesAndLinks()
        {
            Login(Alice);
            var count = Server.Companies.Count;
            var e = Assert.Throws<AccessCacheException>(() => Shared.CompanyDB.Insert(this, NewCompany("Acme 2", "info@acme.com")));
            // The address already belongs to Acme, so the insert is refused with Acme's name and
            // nothing reaches the server.
            Assert.Equal((AccessCacheExceptionType.DuplicateEmailAddress, "Acme", count), (e.ExceptionType, e.ExceptionMessage, Server.Companies.Count));

            var carol = Guid.NewGuid();
            // Carol is added to Suppliers' sharing, and the new company is then shared with the
            // users of both its folders.
            Server.Categories[Suppliers].SharedToUsers.Add(carol);
            // The address already belongs to the contact John, yet the company insert is accepted.
            var company = NewCompany("Hooli", "john@acme.com", BobShared, Suppliers);
            company.PostAddresses.Add(new PostAddress { City = "Paris", IsDefault = true });
            company.IMAccount = new IMAccount { Skype = "s", Twitter = "t" };
            company.Company.IsPurchased = true;
            Guid id;
            using (var events = new EventLog())
            {
                id = Shared.CompanyDB.Insert(this, company);
                // The Add comes first, followed by one NewLink per folder in the order given.
                Assert.Equal(new[] { "Add " + id, "NewLink " + Link(EntityType.Company, id, EntityType.Category, BobShared), "NewLink " + Link(EntityType.Company, id, EntityType.Category, Suppliers) }, events.Log);
            }
            Assert.Equal(new[] { Bob.Id, carol }, Server.Companies[id].Data.SharedToUsers);
            var item = Shared.CompanyDB.CompanyFromCompanyId(id);
            Assert.Equal(("john@acme.com", "Paris", "s", "t", true), (item.EmailAddress, item.PostAddress.City, item.Skype, item.Twitter, item.IsPurchased));
            Assert.Contains(id, CompaniesOf(Folder(Suppliers)));
        }

        [Fact]
        public void UpdateCarriesFieldsAndArrangesLinks()
        {
            // Links may be stored from either side: Acme to Customers, John to Acme, Suppliers to Acme.
            Server.Relations.Add(new EntityRelation(EntityType.Category, Suppliers, EntityType.Company, Acme, EntityRelationType.Default));
            Login(Alice);
            var db = Shared.CompanyDB;
            var company = db.Read(Acme);
            company.Company.CompanyName = "Acme Corp";
            company.Company.Homepage = "acme.example";
            // With no default address left, the item's EmailAddress becomes null, as checked
            // below.
            company.EmailAddresses[0].IsDefault = false;
            company.IMAccount = new IMAccount { Skype = "acme" };
            // The new list keeps Suppliers, adds Jane and drops Customers and John; the Suppliers
            // link already exists from the folder's side, so no event is expected for it.
            company.BusinessEntities = new List<Entity> { Cat(Suppliers), new Entity(EntityType.Contact, Jane) };
            using (var events = new EventLog())
            {
                db.Update(this, company);
                var links = new[] { "NewLink " + Link(EntityType.Company, Acme, EntityType.Contact, Jane),
                    "RemoveLink " + Link(EntityType.Company, Acme, EntityType.Category, Customers), "RemoveLink " + Link(EntityType.Contact, John, EntityType.Company, Acme) };
                Assert.Equal(links.OrderBy(l => l), events.Log.Where(l => l.Contains("Link ")).OrderBy(l => l));
            }
            var item = db.CompanyFromCompanyId(Acme);
            Assert.Equal(("Acme Corp", null, "acme.example", "acme", null), (item.Name, item.EmailAddress, item.Website, item.Skype, item.Twitter));
            Assert.Equal((Acme, 0), (db.GetCompaniesFromName("acme corp").Single(), db.GetCompaniesFromName("Acme").Count));
            Assert.Equal(new[] { Jane }, ContactsOf(item));
            Assert.Equal(new[] { Acme }, CompaniesOf(Folder(Suppliers)));
            Assert.Empty(CompaniesOf(Folder(Customers)));
            // The server's links match the new list, whichever side each link was stored from.
            Assert.Equal(Sorted(new[] { Suppliers, Jane }), ServerLinks(EntityType.Company, Acme));
        }

        [Fact]
        public void EnableDisableSetsTheServerFlag()
        {
            Login(Alice);
            Shared.CompanyDB.EnableDisable(this, new List<Guid> { Acme, Globex }, true);
            // The later call wins, so Acme ends enabled while Globex stays disabled.
            Shared.CompanyDB.EnableDisable(this, new List<Guid> { Acme }, false);
            Assert.Equal((false, true), (Server.Companies[Acme].Disabled, Server.Companies[Globex].Disabled));
        }

        [Fact]
        public void DeleteRefusesOthersAndSystemCompanies()
        {
            var linked = AddCompany(Alice.Id, "Acme Self", "self@acme.com", new Guid[0]);
            // The OwnerLink to Acme makes the new company count as a system entity, which cannot
            // be deleted.
            Server.Relations.Add(new EntityRelation(EntityType.Company, linked, EntityType.Company, Acme, EntityRelationType.OwnerLink));
            Login(Alice);
            var db = Shared.CompanyDB;
            // Globex belongs to Bob, so Alice's delete is refused as NotOwnEntity.
            Assert.Equal(AccessCacheExceptionType.NotOwnEntity, Assert.Throws<AccessCacheException>(() => db.Delete(this, Globex)).ExceptionType);
            Assert.Equal(AccessCacheExceptionType.SystemEntity, Assert.Throws<AccessCacheException>(() => db.Delete(this, linked)).ExceptionType);
            Assert.True(Server.Companies.ContainsKey(Globex) && Server.Companies.ContainsKey(linked));
            Assert.NotNull(db.CompanyFromCompanyId(linked));
        }
    }
}
