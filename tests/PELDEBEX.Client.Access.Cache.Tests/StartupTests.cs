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

            Assert.Equal(new[] { "Root", "Customers", "VIP", "Suppliers", "Partners" }.OrderBy(n => n),
                Shared.CategoryDB.ReadAll().Select(c => c.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Acme", "Globex" }, Shared.CompanyDB.LoadAllCompanies().Select(c => c.Name).OrderBy(n => n));
            Assert.Equal("Peter Private", Shared.GetEntityName(new Entity(EntityType.Contact, Peter)));
            Assert.Equal(UserType.Participant, Shared.ContactDB.ContactFromContactId(Peter).UserType);
            Assert.Equal("Launch", Shared.GetEntityName(new Entity(EntityType.Project, Launch)));
            Assert.Equal("Bob", Shared.GetEntityName(new Entity(EntityType.User, Bob.Id)));
            Assert.True(Shared.EntityRelationDB.Contains(new EntityRelationItem(EntityType.Company, Acme, EntityType.Category, Customers, EntityRelationType.Default)));
        }
    }
}
