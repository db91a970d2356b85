/*
 * Tests the cache's common lookups for Alice: finding entities by e-mail address, id and name,
 * reading items straight from the server, telling whether an entity is the current user, and
 * expanding an entity into its bulk items. The last test covers the e-mail address store and how a
 * default address shows up on the contact and company items. Contact and Company build Entity
 * values, and Names sorts item names so that comparisons do not depend on the order returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;
using Xunit;

namespace PELDEBEX.Client.Access.Cache.Tests
{
    public class CommonTests : World
    {
        private static Entity Contact(Guid id) => new Entity(EntityType.Contact, id);

        private static Entity Company(Guid id) => new Entity(EntityType.Company, id);

        private static IEnumerable<string> Names(IEnumerable<IEntityItem> items) => items.Select(i => i.Name).OrderBy(n => n);

        [Fact]
        public void LookUpsByAddressIdAndName()
        {
            // A second company named "ACME", shared with Alice through Partners, so a name search
            // can find two companies.
            AddCompany(Bob.Id, "ACME", "sales@acme.com", new[] { BobShared }, Alice.Id);
            Login(Alice);
            var common = Shared.CommonDB;

            // Surrounding spaces in the address do not prevent a match.
            Assert.Equal(Contact(John), common.GetEntityFromEmailAddress(Alice.Id, " john@acme.com "));
            Assert.Equal(new[] { Company(Acme) }, common.GetEntitiesFromEmailAddress(Alice.Id, "info@acme.com "));
            Assert.Contains("jane@globex.com", common.ReadAllEmailAddresses(Alice.Id));
            Assert.DoesNotContain("peter@initech.com", common.ReadAllEmailAddresses(Alice.Id));

            // Server reads reach BobPrivate, which Alice's cache does not hold.
            Assert.Equal("Bob private", common.GetItemFromServer(new Entity(EntityType.Category, BobPrivate)).Name);
            Assert.Equal("Initech", common.GetItemFromServer(Company(Initech)).Name);
            Assert.Equal("Peter Private", common.GetItemFromServer(Contact(Peter)).Name);
            Assert.Equal("Merger", common.GetItemFromServer(new Entity(EntityType.Project, Merger)).Name);
            // An unknown id, or a user entity, yields null.
            Assert.Null(common.GetItemFromServer(Company(Guid.NewGuid())));
            Assert.Null(common.GetItemFromServer(new Entity(EntityType.User, Alice.Id)));

            Assert.Equal("Acme", common.GetEntityItem(Company(Acme)).Name);
            Assert.Equal("Jane Doe", common.GetEntityItemFromView(new EntityView { Type = EntityType.Contact, Id = Jane }).Name);
            Assert.Equal("VIP", common.GetEntityName(new Entity(EntityType.Category, Vip)));
            // With false both "ACME" and "Acme" match; with true only Acme is left.
            Assert.Equal(2, common.GetEntityItemsFromName(EntityType.Company, "acme", false).Count);
            Assert.Equal(Acme, common.GetEntityItemsFromName(EntityType.Company, "acme", true).Single().Id);

            Assert.True(common.IfCurrentUser(new Entity(EntityType.User, Alice.Id)));
            // Alice's own contact counts as the current user, just like her user entity.
            Assert.True(common.IfCurrentUser(Contact(AliceSelf)));
            Assert.False(common.IfCurrentUser(new Entity(EntityType.User, Bob.Id)));
        }

        [Fact]
        public void BulkItemsOfEachKind()
        {
            AddContact(Alice.Id, "Vera", "Vip", "vera@vip.test", new[] { new Entity(EntityType.Category, Vip) });
            AddProject(Alice.Id, "Gala", new[] { new Entity(EntityType.Category, Vip) }, new[] { Contact(Jane), Contact(John) });
            Login(Alice);
            var common = Shared.CommonDB;

            // A company expands to itself followed by its contact, in that order, so this result
            // is not sorted.
            Assert.Equal(new[] { "Acme", "John Smith" }, common.GetBulkEntityItems(common.GetEntityItem(Company(Acme))).Select(i => i.Name));
            Assert.Equal(new[] { "John Smith" }, Names(common.GetBulkEntityItems(common.GetEntityItem(new Entity(EntityType.Project, Launch)))));
            Assert.Equal(new[] { "Jane Doe" }, Names(common.GetBulkEntityItems(common.GetEntityItem(Contact(Jane)))));
            // Vera is filed only under VIP yet is listed for Customers, so the subfolders'
            // entities are included; the project Gala is not listed by name.
            Assert.Equal(new[] { "Acme", "Jane Doe", "John Smith", "Vera Vip" },
                Names(common.GetBulkEntityItems(common.GetEntityItem(new Entity(EntityType.Category, Customers)))));
        }

        [Fact]
        public void BulkItemsOfAProjectLeadWithItsUsers()
        {
            var carol = AddUser("Carol", Staff);
            Server.Projects[Merger].Data.SharedToUsers.Add(carol.Id);
            Login(Alice);
            var common = Shared.CommonDB;

            // With the Project filter, the project's users come first, each with an address,
            // followed by its contact Peter Private.
            var merger = common.GetBulkEntityItems(common.GetEntityItem(new Entity(EntityType.Project, Merger)), EntityType.Project);
            Assert.Equal(new[] { "Bob", "Carol", "Peter Private" }, merger.Select(i => i.Name));
            Assert.Equal(new[] { "bob@peldebex.test", "carol@peldebex.test" }, merger.Take(2).Select(i => i.EmailAddress));
            Assert.Equal(new[] { "John Smith" }, common.GetBulkEntityItems(common.GetEntityItem(new Entity(EntityType.Project, Launch)), EntityType.Project).Select(i => i.Name));
            Assert.Equal(new[] { "John Smith" }, common.GetBulkEntityItems(common.GetEntityItem(new Entity(EntityType.Category, Customers)), EntityType.Contact).Select(i => i.Name));
        }

        [Fact]
        public void EmailAddressesOfAnOwner()
        {
            Login(Alice);
            var addresses = Shared.EmailAddressDB;

            var id = addresses.Insert(Contact(John), new EmailAddress { Email = "j.smith@acme.com" });
            Assert.Equal("j.smith@acme.com", addresses.Read(id).Email);
            Assert.Equal("john@acme.com", Shared.ContactDB.ContactFromContactId(John).EmailAddress);

            // A default address replaces the address shown on the contact item, and likewise on
            // the company item.
            addresses.Insert(Contact(John), new EmailAddress { Email = "john.smith@acme.com", IsDefault = true });
            addresses.Insert(Company(Acme), new EmailAddress { Email = "hello@acme.com", IsDefault = true });

            // John now has three addresses: the original one and the two inserted.
            Assert.Equal(3, addresses.ReadAll(Contact(John)).Count);
            Assert.Equal("john.smith@acme.com", addresses.ReadDefault(Contact(John)).Email);
            Assert.Equal("john.smith@acme.com", Shared.ContactDB.ContactFromContactId(John).EmailAddress);
            Assert.Equal("hello@acme.com", Shared.CompanyDB.CompanyFromCompanyId(Acme).EmailAddress);
            // Defaults come back in the order of the owners passed in.
            var defaults = addresses.ReadDefault(new[] { Contact(John), Company(Acme) });
            Assert.Equal(new[] { Contact(John), Company(Acme) }, defaults.Select(a => a.Owner));
            Assert.Equal("hello@acme.com", defaults[1].Email);
            Assert.Equal(Company(Acme), addresses.FindSenderFromEmailAddress(Alice.Id, "hello@acme.com"));
            Assert.Empty(addresses.FindEntitiesFromEmailAddress(Alice.Id, "peter@initech.com"));
        }
    }
}
