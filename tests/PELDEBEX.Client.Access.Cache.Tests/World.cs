/*
 * Base class for the cache tests. A static in-memory server is made once and registered with
 * ServerProvider. The constructor, which xUnit runs for each test, clears the server and fills in
 * two users, a category tree, three companies, three contacts and two projects. Alice (Manager)
 * owns most of it; Bob (Staff) shares Partners, Globex, Jane and Merger with Alice and keeps Bob
 * private, Initech and Peter to himself. The server and Global.Global settings are static, so test
 * parallelization is off for the assembly.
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
using PELDEBEX.ServerCluster.Relation;
using Stubs.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELDEBEX.Client.Access.Cache.Tests
{
    /// <summary>
    /// One stand-in server for the whole run (each service reads it once), emptied and filled with
    /// a small data set before each test. Alice is the login user unless a test logs in as Bob.
    /// </summary>
    public abstract class World
    {
        /// <summary>
        /// Registering in Start ties ServerProvider to this one instance for the whole run.
        /// </summary>
        public static readonly InMemoryServer Server = Start();

        private static InMemoryServer Start()
        {
            var server = new InMemoryServer();
            ServerProvider.Server = server;
            return server;
        }

        /// <summary>
        /// Manager may read, write and delete owned entities, read and write owned items, read
        /// shared ones, and may run as others and change system config.
        /// </summary>
        public readonly Role Manager = new Role { Id = Guid.NewGuid(), Name = "Manager", OwnedEntity = AccessRight.Read | AccessRight.Write | AccessRight.Delete, SharedEntity = AccessRight.Read, OwnedItem = AccessRight.Read | AccessRight.Write, SharedItem = AccessRight.Read, RunAs = true, SystemConfig = true };
        /// <summary>
        /// Staff has no rights on shared entities or items and no RunAs or SystemConfig.
        /// </summary>
        public readonly Role Staff = new Role { Id = Guid.NewGuid(), Name = "Staff", OwnedEntity = AccessRight.Read | AccessRight.Write, SharedEntity = AccessRight.None, OwnedItem = AccessRight.Read, SharedItem = AccessRight.None };
        public readonly UserShort Alice, Bob;
        /// <summary>
        /// These ids are made anew in each test's constructor, so they never match across tests.
        /// </summary>
        public readonly Guid Root, Customers, Vip, Suppliers, BobShared, BobPrivate;
        public readonly Guid Acme, Globex, Initech;
        public readonly Guid John, Jane, Peter, AliceSelf, BobSelf;
        public readonly Guid Launch, Merger;
        /// <summary>
        /// Each instance gets its own folder under the temp path for the address logs and files the
        /// tests write.
        /// </summary>
        public readonly string LogFolder = Path.Combine(Path.GetTempPath(), "peldebex-tests-" + Guid.NewGuid().ToString("N"));

        protected World()
        {
            // Clearing is needed because the server is static; otherwise the previous test's data
            // would remain.
            Server.Users.Clear(); Server.Categories.Clear(); Server.Companies.Clear(); Server.Contacts.Clear();
            Server.Projects.Clear(); Server.Participants.Clear(); Server.Relations.Clear(); Server.Accounts.Clear();
            Server.Settings.Clear(); Server.DocumentCategories.Clear(); Server.Folders.Clear(); Server.Documents.Clear();
            Directory.CreateDirectory(LogFolder);
            Global.Global.MRUEmailAddressesPath = Path.Combine(LogFolder, "mru.log");
            Global.Global.ExternalEmailAddressesPath = Path.Combine(LogFolder, "external.log");

            // Users come first, since the other items name an owner id, and each user also gets a
            // contact of their own.
            Alice = AddUser("Alice", Manager);
            Bob = AddUser("Bob", Staff);
            AliceSelf = Alice.ContactId;
            BobSelf = Bob.ContactId;

            Root = Guid.NewGuid();
            // Root is written straight into the server with itself as parent, not through
            // CategoryDB.Insert.
            Server.Categories.Add(Root, new CategoryLong { Category = new Category { Id = Root, ParentId = Root, Name = "Root" } });
            Customers = AddCategory(Alice.Id, Root, "Customers");
            Vip = AddCategory(Alice.Id, Customers, "VIP");
            Suppliers = AddCategory(Alice.Id, Root, "Suppliers");
            // Partners is Bob's but shared with Alice; Bob private is shared with no one.
            BobShared = AddCategory(Bob.Id, Root, "Partners", Alice.Id);
            BobPrivate = AddCategory(Bob.Id, Root, "Bob private");

            Acme = AddCompany(Alice.Id, "Acme", "info@acme.com", new[] { Customers });
            Globex = AddCompany(Bob.Id, "Globex", "info@globex.com", new[] { BobShared }, Alice.Id);
            Initech = AddCompany(Bob.Id, "Initech", "info@initech.com", new[] { BobPrivate });

            John = AddContact(Alice.Id, "John", "Smith", "john@acme.com", new[] { new Entity(EntityType.Category, Customers), new Entity(EntityType.Company, Acme) });
            // Jane is shared with Alice; Peter is not shared and is filed under Bob private.
            Jane = AddContact(Bob.Id, "Jane", "Doe", "jane@globex.com", new[] { new Entity(EntityType.Category, BobShared) }, Alice.Id);
            Peter = AddContact(Bob.Id, "Peter", "Private", "peter@initech.com", new[] { new Entity(EntityType.Category, BobPrivate) });

            Launch = AddProject(Alice.Id, "Launch", new[] { new Entity(EntityType.Category, Customers) }, new[] { new Entity(EntityType.Contact, John) });
            // Merger is shared with Alice and lists Peter as member, so Alice's cache gets Peter
            // only as a participant.
            Merger = AddProject(Bob.Id, "Merger", new Entity[0], new[] { new Entity(EntityType.Contact, Peter) }, Alice.Id);
        }

        /// <summary>
        /// Logs the user in and starts the cache for that user.
        /// </summary>
        protected void Login(UserShort user)
        {
            // Setting LoginUserId here also replaces the value AddCategory leaves behind.
            Global.Global.LoginUserId = user.Id;
            Shared.Init(user.Id, user.ContactId);
        }

        protected UserShort AddUser(string name, Role role)
        {
            var user = new UserShort { Id = Guid.NewGuid(), Name = name, Role = role };
            Server.Users.Add(user);
            // The user's own contact, a system contact that the user owns.
            user.ContactId = AddContact(user.Id, name, "Self", name.ToLowerInvariant() + "@peldebex.test", new Entity[0]);
            // Marks the contact as a system contact and points SystemId at its own id.
            Server.Contacts[user.ContactId].UserEntityType = UserEntityType.System;
            Server.Contacts[user.ContactId].SystemId = user.ContactId;
            return user;
        }

        protected Guid AddCategory(Guid owner, Guid parent, string name, params Guid[] sharedTo)
        {
            // LoginUserId stays at the owner after the call, so Login must run afterwards to set
            // the real user.
            Global.Global.LoginUserId = owner;
            // This Insert returns the new id directly, while the other Insert calls return the
            // stored object.
            return Server.CategoryDB.Insert(new CategoryLong { Category = new Category { Name = name, ParentId = parent, OwnerId = owner }, SharedToUsers = sharedTo.ToList() });
        }

        protected Guid AddCompany(Guid owner, string name, string email, Guid[] categories, params Guid[] sharedTo)
        {
            var company = new CompanyLong
            {
                Company = new Company { CompanyName = name, OwnerId = owner },
                EmailAddresses = { new EmailAddress { Email = email, IsDefault = true } },
                BusinessEntities = categories.Select(c => new Entity(EntityType.Category, c)).ToList(),
                SharedToUsers = sharedTo.ToList()
            };
            return Server.CompanyDB.Insert(company).Company.Id;
        }

        protected Guid AddContact(Guid owner, string first, string last, string email, Entity[] filedUnder, params Guid[] sharedTo)
        {
            var contact = new ContactLong
            {
                Contact = new Contact { FirstName = first, LastName = last, OwnerId = owner },
                EmailAddresses = { new EmailAddress { Email = email, IsDefault = true } },
                BusinessEntities = filedUnder.ToList(),
                SharedToUsers = sharedTo.ToList()
            };
            return Server.ContactDB.Insert(contact).Contact.Id;
        }

        protected Guid AddProject(Guid owner, string name, Entity[] filedUnder, Entity[] members, params Guid[] sharedTo)
        {
            var project = new ProjectLong
            {
                Project = new Project { Name = name, OwnerId = owner },
                BusinessEntities = filedUnder.ToList(),
                MemberEntities = members.ToList(),
                SharedToUsers = sharedTo.ToList()
            };
            return Server.ProjectDB.Insert(project).Project.Id;
        }
    }
}
