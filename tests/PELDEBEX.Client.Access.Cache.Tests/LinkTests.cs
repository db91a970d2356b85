/*
 * Tests the cached link store, Shared.EntityRelationDB, against the server's relation list. It
 * covers inserting, deleting and moving links, queries from either end of a link, owner and system
 * checks, and links arriving as pushed sync messages. Each change is checked on the server, in the
 * cache and in the messages it sends.
 */
using System;
using System.Linq;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using Xunit;

namespace PELDEBEX.Client.Access.Cache.Tests
{
    public class LinkTests : World
    {
        /// <summary>
        /// Compares through EntityRelationItem equality, so a server row matches a link only when
        /// type, ids and relation agree.
        /// </summary>
        private bool OnServer(EntityRelationItem link) => Server.Relations.Any(r => new EntityRelationItem(r).Equals(link));

        /// <summary>
        /// A Default link from the given entity to a category, the way entities are filed into
        /// categories.
        /// </summary>
        private EntityRelationItem Filed(EntityType type, Guid id, Guid category) => new EntityRelationItem(type, id, EntityType.Category, category, EntityRelationType.Default);

        [Fact]
        public void InsertStoresAndAnnouncesTheLink()
        {
            Login(Alice);
            var link = Filed(EntityType.Contact, John, Vip);

            using (var events = new EventLog())
            {
                Shared.EntityRelationDB.Insert(this, link);
                // The message text is "NewLink " followed by the link's string form.
                Assert.Equal(new[] { "NewLink " + link }, events.Log);
            }

            Assert.True(OnServer(link));
            Assert.True(Shared.EntityRelationDB.Contains(link));
            // One stored link answers queries from both ends: from Vip it gives John, and from
            // John it gives Customers and Vip.
            Assert.Equal(new[] { John }, Shared.EntityRelationDB.ListAllIds(EntityType.Category, Vip, EntityType.Contact, EntityRelationType.Default));
            Assert.Equal(new[] { Customers, Vip }.OrderBy(g => g), Shared.EntityRelationDB.ListAllIds(EntityType.Contact, John, EntityType.Category, EntityRelationType.Default).OrderBy(g => g));
            // With the Default relation, the listing mixes entity types: two categories and the
            // Acme company.
            Assert.Equal(new[] { new Entity(EntityType.Category, Customers), new Entity(EntityType.Category, Vip), new Entity(EntityType.Company, Acme) }.OrderBy(e => e.Id),
                Shared.EntityRelationDB.ListAllEntities(EntityType.Contact, John, EntityRelationType.Default).OrderBy(e => e.Id));
        }

        [Fact]
        public void DeleteAndMoveChangeServerCacheAndEvents()
        {
            Login(Alice);
            var acme = Filed(EntityType.Company, Acme, Customers);
            var johnAtAcme = new EntityRelationItem(EntityType.Contact, John, EntityType.Company, Acme, EntityRelationType.Default);
            var oldLink = Filed(EntityType.Contact, John, Customers);
            var newLink = Filed(EntityType.Contact, John, Vip);

            using (var events = new EventLog())
            {
                // This field-by-field overload and the item overload on the next line must send
                // the same "RemoveLink" message. MoveLink sends a removal followed by a "NewLink".
                Shared.EntityRelationDB.DeleteRemove(this, EntityType.Company, Acme, EntityType.Category, Customers, EntityRelationType.Default);
                Shared.EntityRelationDB.DeleteRemove(this, johnAtAcme);
                Shared.EntityRelationDB.MoveLink(this, oldLink, newLink);
                Assert.Equal(new[] { "RemoveLink " + acme, "RemoveLink " + johnAtAcme, "RemoveLink " + oldLink, "NewLink " + newLink }, events.Log);
            }

            foreach (var gone in new[] { acme, johnAtAcme, oldLink })
            {
                Assert.False(OnServer(gone));
                Assert.False(Shared.EntityRelationDB.Contains(gone));
            }
            Assert.True(OnServer(newLink) && Shared.EntityRelationDB.Contains(newLink));
        }

        [Fact]
        public void OwnAndSystemEntities()
        {
            // The OwnerLink is stored from John to AliceSelf. The asserts below expect
            // GetLinkEntity to return the other end whichever side is asked, and John to count as
            // a system entity.
            Server.Relations.Add(new EntityRelation(EntityType.Contact, John, EntityType.Contact, AliceSelf, EntityRelationType.OwnerLink));
            Login(Alice);
            var links = Shared.EntityRelationDB;

            Assert.True(links.IfOwnEntity(EntityType.Company, Acme));
            Assert.True(links.IfOwnEntity(EntityType.Contact, Peter));
            Assert.False(links.IfOwnEntity(EntityType.Company, Globex));
            Assert.Equal(new Entity(EntityType.Contact, AliceSelf), links.GetLinkEntity(EntityType.Contact, John));
            Assert.Equal(new Entity(EntityType.Contact, John), links.GetLinkEntity(EntityType.Contact, AliceSelf));
            Assert.True(links.IfSystemEntity(EntityType.Contact, John));
            Assert.False(links.IfSystemEntity(EntityType.Company, Acme));
        }

        [Fact]
        public void PushedLinkIsCachedAndAnnounced()
        {
            Login(Alice);
            var relation = new EntityRelation(EntityType.Contact, Jane, EntityType.Category, Customers, EntityRelationType.Default);
            var args = new SynchronizeEntityRelationArgs { MessageType = EntityRelationMessageType.Synchronize, Relation = relation };

            using (var events = new EventLog())
            {
                // The event is raised by its full name string, so the text must match exactly for
                // the handler to run.
                ModuleInfoCollection.DefaultModule.RaiseSupportedEvent("PELDEBEX.Client.SynchronizeEntityRelation", this, args);
                Assert.Equal(new[] { "NewLink " + new EntityRelationItem(relation) }, events.Log);
            }

            Assert.True(Shared.EntityRelationDB.Contains(new EntityRelationItem(relation)));

            // A message without its link fails and leaves the cache open to other threads.
            args.Relation = null;
            // After the handler throws, the link added above must still be readable.
            Assert.Throws<NullReferenceException>(() => ModuleInfoCollection.DefaultModule.RaiseSupportedEvent("PELDEBEX.Client.SynchronizeEntityRelation", this, args));
            Exception error = null;
            // The read runs on a second thread because a lock left held by the failed handler
            // could still be re-entered on this thread. Any exception is stored so it can be
            // asserted on this thread after Join.
            var reader = new System.Threading.Thread(() => { try { Shared.EntityRelationDB.Contains(new EntityRelationItem(relation)); } catch (Exception e) { error = e; } });
            reader.Start();
            reader.Join();
            Assert.Null(error);
        }
    }
}
