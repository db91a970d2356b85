/*
 * Tests the e-mail auto-complete cache and the contact first-name and last-name collections of the
 * client cache. Addresses are logged by hand or found in free text, and contacts are added,
 * updated or pushed. Shared.Reload then rebuilds the caches, so the tests can check what survives
 * a fresh load: the match strings, the order of entries, and what stays in the external address
 * log at Global.ExternalEmailAddressesPath.
 */
using System.Linq;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Library.AutoCompleteTextbox;
using PELDEBEX.Library.LogList;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Property;
using Xunit;
using G = PELDEBEX.Client.Global.Global;

namespace PELDEBEX.Client.Access.Cache.Tests
{
    public class AutoCompleteTests : World
    {
        /// <summary>
        /// All entries whose display name is exactly the address; the tests expect exactly one per
        /// address.
        /// </summary>
        private static AutoCompleteEntry[] Entries(string address) =>
            Shared.EmailAddressCache.Collection.Where(e => e.DisplayName == address).ToArray();

        /// <summary>
        /// Sorted, so the checks do not depend on the order of the collection.
        /// </summary>
        private static string[] Names(AutoCompleteEntryCollection names) => names.Select(e => e.DisplayName).OrderBy(n => n).ToArray();

        /// <summary>
        /// Owned by whoever is logged in, with a single address marked as default.
        /// </summary>
        private static ContactLong NewContact(string first, string last, string email) => new ContactLong
        {
            Contact = new Contact { FirstName = first, LastName = last, OwnerId = G.LoginUserId },
            EmailAddresses = { new EmailAddress { Email = email, IsDefault = true } }
        };

        [Fact]
        public void UsedAddressesAreOfferedAgainAfterReload()
        {
            Login(Alice);
            Shared.EmailAddressCache.Insert("ann@example.com", "Ann Example");
            // Only free text is given; after the reload, carl's entry is found by the bare
            // address.
            Shared.EmailAddressCache.Insert("Copy to carl@example.org, please");

            Shared.Reload();

            Assert.Equal(new[] { "ann@example.com", "Ann Example" }, Entries("ann@example.com").Single().MatchStrings);
            Assert.Single(Entries("carl@example.org"));
            // John Smith's entry comes from the contact the world loads, not from the address log.
            Assert.Equal(new[] { "john@acme.com", "John Smith" }, Entries("john@acme.com").Single().MatchStrings);
            // The external log returns carl before ann, the reverse of the order in which they
            // were inserted.
            Assert.Equal(new[] { "carl@example.org", "ann@example.com" }, new LogList<string>(G.ExternalEmailAddressesPath).LoadList(true));
        }

        [Fact]
        public void KnownAddressMovesToTheFrontAndKeepsItsName()
        {
            Login(Alice);
            Shared.EmailAddressCache.Insert("ann@example.com", "Ann Example");
            Shared.EmailAddressCache.Insert("bob@example.com", null);
            var first = Entries("ann@example.com").Single().Timestamp;
            Shared.EmailAddressCache.Insert("Again: ann@example.com");

            // Greater-or-equal, because two inserts in quick succession may get the same
            // timestamp.
            Assert.True(Entries("ann@example.com").Single().Timestamp >= first);
            Shared.Reload();
            var ordered = Shared.EmailAddressCache.Collection.Select(e => e.DisplayName).ToList();
            // After the reload, the re-used address sorts ahead of bob, which was logged later but
            // not used again.
            Assert.True(ordered.IndexOf("ann@example.com") < ordered.IndexOf("bob@example.com"));
            // The re-insert carried no name, yet the earlier name "Ann Example" is kept.
            Assert.Equal(new[] { "ann@example.com", "Ann Example" }, Entries("ann@example.com").Single().MatchStrings);
        }

        [Fact]
        public void ContactNameWinsAndItsAddressLeavesTheExternalLog()
        {
            // Seeded before Login, so the address is already in the log when the cache loads.
            new LogList<string>(G.ExternalEmailAddressesPath).Insert(new LogEntry<string>("ext@example.com", LogType.Insert, "ext@example.com"));
            Login(Alice);
            Assert.Single(Entries("ext@example.com"));
            Shared.EmailAddressCache.Insert("mary@example.com", "Logged Name");
            Shared.ContactDB.Insert(this, NewContact("Mary", "Major", "mary@example.com"));
            Shared.ContactDB.Insert(this, NewContact("Ed", "Extern", "ext@example.com"));

            Shared.Reload();

            // Once the address belongs to a contact, the contact's name replaces the name it was
            // logged with.
            Assert.Equal(new[] { "mary@example.com", "Mary Major" }, Entries("mary@example.com").Single().MatchStrings);
            Assert.Contains("Ed Extern", Entries("ext@example.com").Single().MatchStrings);
            // Both logged addresses now belong to contacts, so the external log ends up empty.
            Assert.Empty(new LogList<string>(G.ExternalEmailAddressesPath).LoadList(true));
        }

        [Fact]
        public void ContactNamesComeFromTheLoadedContacts()
        {
            Login(Alice);

            Assert.Contains("John", Names(Shared.ContactCache.FirstNameCollection));
            Assert.Contains("Doe", Names(Shared.ContactCache.LastNameCollection));
            // Last names are filtered by first name; an unknown first name gives an empty
            // collection.
            Assert.Equal(new[] { "Smith" }, Names(Shared.ContactCache.GetLastNameCollection("John")));
            Assert.Empty(Shared.ContactCache.GetLastNameCollection("Nobody"));
        }

        [Fact]
        public void AddedUpdatedAndPushedContactsAddTheirNames()
        {
            Login(Alice);
            Shared.ContactDB.Insert(this, NewContact("Mary", "Major", "mary@example.com"));
            var john = Shared.ContactDB.Read(John);
            john.Contact.LastName = "Smythe";
            Shared.ContactDB.Update(this, john);
            // A fresh id that is never stored on the server, so Paul's names can reach the cache
            // only through the push itself.
            var pushed = new ContactOwner { Contact = new Contact { Id = System.Guid.NewGuid(), FirstName = "Paul", LastName = "Pushed", OwnerId = Bob.Id } };
            ModuleInfoCollection.DefaultModule.RaiseSupportedEvent(ClientEventArgs.SynchronizeContact, this,
                new SynchronizeContactArgs { MessageType = ContactMessageType.AutoAdd, ContactOwner = pushed, CategoryId = BobShared });

            Assert.Equal(new[] { "Major" }, Names(Shared.ContactCache.GetLastNameCollection("Mary")));
            // Contains rather than Equal: the check is only that the updated last name was added.
            Assert.Contains("Smythe", Names(Shared.ContactCache.GetLastNameCollection("John")));
            Assert.Equal(new[] { "Pushed" }, Names(Shared.ContactCache.GetLastNameCollection("Paul")));
        }
    }
}
