/*
 * Checks what Shared.Init loads for the logged-in user from World's data set. It covers which
 * categories, companies, contacts, projects and users appear, and how entities are marked Owner,
 * Shared or Participant. It also checks how Reload and a second Init refresh the cache. Each test
 * calls Login before reading from Shared.
 */
using System.Linq;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.ServerCluster.Object;
using Xunit;

namespace PELDEBEX.Client.Access.Cache.Tests
{
    public class StartupTests : World
    {
        [Fact]
        public void InitLoadsWhatTheUserSees()
        {
            Login(Alice);

            // Bob private is absent. Alice sees her own categories, Root, and Partners, which Bob
            // shared with her.
            Assert.Equal(new[] { "Customers", "Partners", "Root", "Suppliers", "VIP" },
                Shared.CategoryDB.ReadAll().Select(c => c.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Acme", "Globex" }, Shared.CompanyDB.LoadAllCompanies().Select(c => c.Name).OrderBy(n => n));
            // Contact names are first and last name joined; Bob Self and Peter are not listed.
            Assert.Equal(new[] { "Alice Self", "Jane Doe", "John Smith" }, Shared.ContactDB.LoadAllContacts().Select(c => c.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Launch", "Merger" }, Shared.ProjectDB.LoadAllProjects().Select(p => p.Name).OrderBy(n => n));
            // Two users in total: Alice holds Manager and Bob holds Staff.
            Assert.Equal(2, Shared.UserDB.UsersFromRoleId(Manager.Id).Length + Shared.UserDB.UsersFromRoleId(Staff.Id).Length);
            Assert.True(Shared.EntityRelationDB.Contains(new EntityRelationItem(EntityType.Company, Acme, EntityType.Category, Customers, EntityRelationType.Default)));
            Assert.Contains(Shared.EmailAddressCache.Collection, e => e.DisplayName == "john@acme.com");
            // The lookup by the first name John yields one contact, whose last name is Smith.
            Assert.Equal("Smith", Assert.Single(Shared.ContactCache.GetLastNameCollection("John")).DisplayName);

            // GetEntityName resolves names for all five entity kinds; users are looked up by user
            // id.
            Assert.Equal("VIP", Shared.GetEntityName(new Entity(EntityType.Category, Vip)));
            Assert.Equal("Globex", Shared.GetEntityName(new Entity(EntityType.Company, Globex)));
            Assert.Equal("Jane Doe", Shared.GetEntityName(new Entity(EntityType.Contact, Jane)));
            Assert.Equal("Launch", Shared.GetEntityName(new Entity(EntityType.Project, Launch)));
            Assert.Equal("Bob", Shared.GetEntityName(new Entity(EntityType.User, Bob.Id)));
        }

        [Fact]
        public void OtherUsersPrivateEntitiesStayOutAndParticipantsAreMarked()
        {
            Login(Alice);

            // Entities Bob did not share give null rather than a name.
            Assert.Null(Shared.GetEntityName(new Entity(EntityType.Category, BobPrivate)));
            Assert.Null(Shared.GetEntityName(new Entity(EntityType.Company, Initech)));
            // Peter is Bob's private contact, fetched only because he takes part in Merger.
            var peter = Shared.ContactDB.ContactFromContactId(Peter);
            Assert.Equal(UserType.Participant, peter.UserType);
            // A participant contact can be fetched by id yet stays out of the full contact list.
            Assert.DoesNotContain(Shared.ContactDB.LoadAllContacts(), c => c.Id == Peter);
            Assert.Equal(UserType.Shared, Shared.CompanyDB.CompanyFromCompanyId(Globex).UserType);
            Assert.Equal(UserType.Owner, Shared.CompanyDB.CompanyFromCompanyId(Acme).UserType);
            Assert.Contains(Shared.ProjectDB.FindProjectParticipants(Merger, EntityType.Contact), p => p.Id == Peter);
        }

        [Fact]
        public void ReloadShowsServerChangesAndInitForAnotherUserReplacesEverything()
        {
            Login(Alice);
            // Edits the server data and adds a company under Alice after Init, so Reload must
            // fetch both.
            Server.Companies[Acme].Data.Company.CompanyName = "Acme Corp";
            var added = AddCompany(Alice.Id, "Hooli", "hi@hooli.com", new[] { Suppliers });

            Shared.Reload();

            Assert.Equal("Acme Corp", Shared.GetEntityName(new Entity(EntityType.Company, Acme)));
            Assert.Equal("Hooli", Shared.GetEntityName(new Entity(EntityType.Company, added)));
            Assert.Equal(Alice.Id, Shared.UserDB.CurrentUser().Id);

            // A second Login runs Init for Bob and drops Alice's view. Acme and Customers vanish,
            // and Peter, Bob's own contact, is Owner rather than Participant.
            Login(Bob);

            Assert.Equal(Bob.Id, Shared.UserDB.CurrentUser().Id);
            Assert.Equal(new[] { "Globex", "Initech" }, Shared.CompanyDB.LoadAllCompanies().Select(c => c.Name).OrderBy(n => n));
            Assert.Null(Shared.GetEntityName(new Entity(EntityType.Category, Customers)));
            Assert.Equal(UserType.Owner, Shared.ContactDB.ContactFromContactId(Peter).UserType);
        }
    }
}
