/*
 * Builds a small address book on a server object, hands that object to ServerProvider, then sets
 * the session values and starts the shared services for one user before printing what those
 * services return. Roles, users, folders, companies, contacts and one project are written straight
 * into the server first. Only after that are the log paths, Global.LoginUserId and Shared.Init
 * set. The server must be in place before the services first read it, and the login user must be
 * known before any item is built, because items compare their OwnerId with it to choose Owner or
 * Shared.
 */
using System;
using System.IO;
using System.Linq;
using PELDEBEX.Client.Access.Cache;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Global;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;
using Stubs.Server;

namespace Example
{
    /// <summary>
    /// Does the caller's part: hands the library a server (here the in-memory stand-in, filled with
    /// a small data set), sets the session values, starts the cache for one user and prints what a
    /// few jobs return.
    /// </summary>
    internal static class Program
    {
        private static InMemoryServer server;

        private static void Main()
        {
            server = new InMemoryServer();
            ServerProvider.Server = server;

            // Manager may read and write its own entities and read shared ones; Staff may only
            // read its own. AccessRight values are flags joined with |.
            var manager = new Role { Id = Guid.NewGuid(), Name = "Manager", OwnedEntity = AccessRight.Read | AccessRight.Write, SharedEntity = AccessRight.Read };
            var staff = new Role { Id = Guid.NewGuid(), Name = "Staff", OwnedEntity = AccessRight.Read, SharedEntity = AccessRight.None };
            var anna = AddUser("Anna", manager);
            var ben = AddUser("Ben", staff);

            var root = Guid.NewGuid();
            // The root folder is the only category here whose ParentId is its own Id. It goes into
            // server.Categories directly, not through CategoryDB.Insert, and has no OwnerId set.
            server.Categories.Add(root, new CategoryLong { Category = new Category { Id = root, ParentId = root, Name = "All" } });
            var customers = AddCategory(anna, root, "Customers");
            var key = AddCategory(anna, customers, "Key accounts");
            // Partners belongs to Ben but is shared to Anna. Ben's drafts is shared to nobody, so
            // it is neither owned by nor shared to the login user.
            var partners = AddCategory(ben, root, "Partners", anna);
            AddCategory(ben, root, "Ben's drafts");

            // Northwind is Anna's and filed under Key accounts. Contoso is Ben's and shared to
            // Anna. Fabrikam is Ben's, unshared and filed under the root.
            var northwind = AddCompany(anna, "Northwind", "office@northwind.example", key);
            AddCompany(ben, "Contoso", "hello@contoso.example", partners, anna);
            AddCompany(ben, "Fabrikam", "info@fabrikam.example", root);
            // Maria is filed under the Northwind company, the entity the later Contacts at
            // Northwind query starts from. Tom sits in Ben's shared Partners folder, and Lee has
            // neither a filing nor sharing.
            var maria = AddContact(anna, "Maria", "Lopez", "maria@northwind.example", new Entity(EntityType.Company, northwind));
            AddContact(ben, "Tom", "Meyer", "tom@contoso.example", new Entity(EntityType.Category, partners), anna);
            var lee = AddContact(ben, "Lee", "Chen", "lee@fabrikam.example");
            // Anna owns the project, which is filed under Customers. Its members are Maria and
            // Lee, one of Anna's contacts and one of Ben's unshared ones.
            server.ProjectDB.Insert(new ProjectLong
            {
                Project = new Project { Name = "Rollout", OwnerId = anna },
                BusinessEntities = { new Entity(EntityType.Category, customers) },
                MemberEntities = { new Entity(EntityType.Contact, maria), new Entity(EntityType.Contact, lee) }
            });

            // Both log files share one folder under the temp path; CreateDirectory does nothing
            // when the folder already exists.
            var logs = Path.Combine(Path.GetTempPath(), "peldebex-example");
            Directory.CreateDirectory(logs);
            Global.MRUEmailAddressesPath = Path.Combine(logs, "mru.log");
            Global.ExternalEmailAddressesPath = Path.Combine(logs, "external.log");
            Global.LoginUserId = anna;
            // Init receives Anna's user id and her contact id; First throws if no user with that
            // id was added.
            Shared.Init(anna, server.Users.First(u => u.Id == anna).ContactId);

            Console.WriteLine("Logged in as " + Shared.UserDB.CurrentUser().Name + " (" + Shared.UserDB.RoleFromUserId(anna).Name + ")");
            Console.WriteLine("Folders:");
            foreach (var category in Shared.CategoryDB.ReadAll())
                Console.WriteLine("  " + category.Path);
            Console.WriteLine("Companies: " + string.Join(", ", Shared.CompanyDB.LoadAllCompanies().Select(c => c.Name + " <" + c.EmailAddress + ">")));
            Console.WriteLine("Contacts: " + string.Join(", ", Shared.ContactDB.LoadAllContacts().Select(c => c.Name)));
            foreach (var project in Shared.ProjectDB.LoadAllProjects())
                Console.WriteLine("Project " + project.Name + ", participants: " +
                                  string.Join(", ", Shared.ProjectDB.FindProjectParticipants(project.ProjectId, EntityType.Contact).Select(p => p.Name + " (" + p.UserType + ")")));
            Console.WriteLine("Contacts at Northwind: " + string.Join(", ", Shared.ContactDB.ContactsFromEntity(Shared.CompanyDB.CompanyFromCompanyId(northwind), EntityRelationType.Default).Select(c => c.Name)));
            // Tom is Ben's but shared to Anna, so this runs for Anna on an address she does not
            // own.
            Console.WriteLine("Who has tom@contoso.example: " + Shared.CommonDB.GetEntityName(Shared.CommonDB.GetEntityFromEmailAddress(anna, "tom@contoso.example")));
            Console.WriteLine("Autocomplete: " + string.Join(", ", Shared.EmailAddressCache.Collection.Select(e => e.DisplayName)));
        }

        private static Guid AddUser(string name, Role role)
        {
            var user = new UserShort { Id = Guid.NewGuid(), Name = name, Role = role };
            server.Users.Add(user);
            user.ContactId = AddContact(user.Id, name, null, name.ToLowerInvariant() + "@example.com");
            // The user's contact is marked as a system entity whose SystemId is its own id.
            server.Contacts[user.ContactId].UserEntityType = UserEntityType.System;
            server.Contacts[user.ContactId].SystemId = user.ContactId;
            return user.Id;
        }

        /// <summary>
        /// sharedTo is an empty array when no ids are passed, so SharedToUsers is never null here.
        /// </summary>
        private static Guid AddCategory(Guid owner, Guid parent, string name, params Guid[] sharedTo)
        {
            var category = new CategoryLong { Category = new Category { Name = name, ParentId = parent, OwnerId = owner }, SharedToUsers = sharedTo };
            return server.CategoryDB.Insert(category);
        }

        private static Guid AddCompany(Guid owner, string name, string email, Guid category, params Guid[] sharedTo)
        {
            var company = new CompanyLong
            {
                Company = new Company { CompanyName = name, OwnerId = owner },
                EmailAddresses = { new EmailAddress { Email = email, IsDefault = true } },
                BusinessEntities = { new Entity(EntityType.Category, category) },
                SharedToUsers = sharedTo
            };
            // The id is read from the CompanyLong that Insert returns, as the company built here
            // has no Id set.
            return server.CompanyDB.Insert(company).Company.Id;
        }

        private static Guid AddContact(Guid owner, string first, string last, string email, Entity filedUnder = null, params Guid[] sharedTo)
        {
            var contact = new ContactLong
            {
                Contact = new Contact { FirstName = first, LastName = last, OwnerId = owner },
                EmailAddresses = { new EmailAddress { Email = email, IsDefault = true } },
                SharedToUsers = sharedTo
            };
            // filedUnder defaults to null and is added to BusinessEntities only when given.
            if (filedUnder != null)
                contact.BusinessEntities.Add(filedUnder);
            return server.ContactDB.Insert(contact).Contact.Id;
        }
    }
}
