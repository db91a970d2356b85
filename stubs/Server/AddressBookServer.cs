// Part of the stand-in for the PELDEBEX server (see InMemoryServer.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;

namespace Stubs.Server
{
    /// <summary>
    /// What the company and contact tables of the stand-in server share.
    /// </summary>
    internal abstract class AddressBookServer<TLong, TOwner>
    {
        protected readonly InMemoryServer server;

        protected AddressBookServer(InMemoryServer server)
        {
            this.server = server;
        }

        protected abstract EntityType Type { get; }

        protected abstract Dictionary<Guid, Stored<TLong>> Table { get; }

        protected abstract Guid IdOf(TLong record);

        /// <summary>Gives a new record its id, and the session user as owner when it has none.</summary>
        protected abstract void Identify(TLong record, Guid id);

        protected abstract IList<Entity> BusinessEntitiesOf(TLong record);

        protected abstract void SetBusinessEntities(TLong record, IList<Entity> entities);

        protected abstract IList<EmailAddress> EmailAddressesOf(TLong record);

        protected abstract TOwner ToOwner(Stored<TLong> stored);

        public TLong Read(Guid id)
        {
            if (!Table.TryGetValue(id, out var stored))
            {
                return default;
            }
            var record = InMemoryServer.Copy(stored.Data);
            SetBusinessEntities(record, server.EntityRelationDB.ListAllEntities(Type, id, EntityRelationType.Default));
            return record;
        }

        public TOwner FromId(Guid id)
        {
            return Table.TryGetValue(id, out var stored) ? ToOwner(stored) : default;
        }

        public IList<TOwner> FromIds(IList<Guid> ids)
        {
            return ids.Where(Table.ContainsKey).Select(FromId).ToList();
        }

        public IList<TOwner> LoadAllByUserId(Guid userId)
        {
            return Table.Values.Where(s => server.IsVisible(userId, new Entity(Type, IdOf(s.Data)))).Select(ToOwner).ToList();
        }

        /// <summary>
        /// Ids of what the owner sees, the latest change first.
        /// </summary>
        public IList<Guid> GetLastModifiedIds(int qty, Entity owner)
        {
            return Table.Values.Where(s => server.IsVisible(owner.Id, new Entity(Type, IdOf(s.Data))))
                .OrderByDescending(s => s.Modified).Take(qty).Select(s => IdOf(s.Data)).ToList();
        }

        public TLong Insert(TLong record)
        {
            var stored = new Stored<TLong>(InMemoryServer.Copy(record)) { Modified = server.NextStamp() };
            Identify(stored.Data, Guid.NewGuid());
            foreach (var address in EmailAddressesOf(stored.Data))
            {
                address.Id = Guid.NewGuid();
            }
            var id = IdOf(stored.Data);
            Table.Add(id, stored);
            server.RelateAll(Type, id, BusinessEntitiesOf(record), EntityRelationType.Default);
            return Read(id);
        }

        /// <summary>
        /// Replaces the record; its links are changed by their own calls.
        /// </summary>
        public void Update(TLong record)
        {
            var stored = Find(IdOf(record));
            stored.Data = InMemoryServer.Copy(record);
            foreach (var address in EmailAddressesOf(stored.Data).Where(e => e.Id == Guid.Empty))
            {
                address.Id = Guid.NewGuid();
            }
            stored.Modified = server.NextStamp();
        }

        public void SetDisable(IEnumerable<Guid> ids, bool isDisable)
        {
            foreach (var id in ids)
            {
                Find(id).Disabled = isDisable;
            }
        }

        public void Delete(Guid id)
        {
            Find(id);
            Table.Remove(id);
            server.RemoveRelations(r => InMemoryServer.Touches(r, Type, id));
        }

        private Stored<TLong> Find(Guid id)
        {
            if (!Table.TryGetValue(id, out var stored))
            {
                throw new ApplicationException(Type + " not found");
            }
            return stored;
        }
    }
}
