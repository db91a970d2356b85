/*
 * Extends the Guid-keyed entity store with two side indexes, key to email address and name to list
 * of keys, which Insert, Update, Remove and Reset keep in step with the base dictionary. Each
 * write reads the current base entry first, so the base dictionary decides whether a key is new or
 * known. Lookups by email scan the whole address map, while lookups by name return the stored key
 * list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using EntityStores;
using PELDEBEX.Client.Framework.Business;

namespace Indexing
{
    internal class IndexedEntityStore<T> : EntityStore<T> where T : IEntityItem
    {
        /// <summary>
        /// Update writes whatever address the new item carries, so an empty value may be stored
        /// here; GetIdByEmail skips such entries.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, string> m_EntityEmailAddressMapping;
        /// <summary>
        /// Names compare ignoring case, so "Ann" and "ANN" share one list. A list emptied by Update
        /// or Remove stays in the map.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<Guid>> m_EntityNameMapping;

        public IndexedEntityStore()
        {
            m_EntityEmailAddressMapping = new ConcurrentDictionary<Guid, string>();
            m_EntityNameMapping = new ConcurrentDictionary<string, List<Guid>>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Addresses compare ordinally and with case, unlike names. If several keys share an
        /// address, the first one met while enumerating is returned; Guid.Empty means no match.
        /// </summary>
        public Guid GetIdByEmail(string emailAddress)
        {
            foreach (var kvp in m_EntityEmailAddressMapping)
            {
                if (!string.IsNullOrEmpty(kvp.Value) && kvp.Value.Equals(emailAddress))
                {
                    return kvp.Key;
                }
            }
            return Guid.Empty;
        }

        public override void Insert(Guid key, IEntityItem item)
        {
            // The base store keeps an existing key, so the indexes keep theirs as well.
            if (GetItem(key) != null)
                return;
            base.Insert(key, item);

            // Empty addresses are not indexed.
            if (!string.IsNullOrEmpty(item.EmailAddress))
            {
                m_EntityEmailAddressMapping.TryAdd(key, item.EmailAddress);
            }

            var name = item.Name;
            if (!m_EntityNameMapping.ContainsKey(name))
            {
                m_EntityNameMapping.TryAdd(name, new List<Guid>());
            }
            // Example: inserting an item named Ann under keys A and then B leaves the list for Ann
            // as [A, B].
            m_EntityNameMapping[name].Add(key);
        }

        public override void Update(Guid key, IEntityItem item)
        {
            // The old item must be read before base.Update replaces it. An unknown key is ignored,
            // as in the base store.
            var oldItem = (IEntityItem)GetItem(key);
            if (oldItem == null)
                return;
            // Overwrites or adds the address, so after Update every known key has an entry here.
            if (m_EntityEmailAddressMapping.ContainsKey(key))
                m_EntityEmailAddressMapping[key] = item.EmailAddress;
            else
                m_EntityEmailAddressMapping.TryAdd(key, item.EmailAddress);

            var name = oldItem.Name;
            // Removes by the key the item is stored under, which differs from its Id for a system
            // entity's second key.
            if (m_EntityNameMapping.TryGetValue(name, out var oldIds))
                oldIds.Remove(key);

            name = item.Name;
            if (!m_EntityNameMapping.ContainsKey(name))
            {
                m_EntityNameMapping.TryAdd(name, new List<Guid>());
            }
            m_EntityNameMapping[name].Add(key);

            // The base entry is replaced last because the old name had to be read from it first.
            base.Update(key, item);
        }

        public override void Remove(Guid key)
        {
            // The key leaves its name list only when the base store holds it, while the address
            // entry is dropped by key in any case.
            var item = (IEntityItem)GetItem(key);
            if (item != null)
            {
                var name = item.Name;
                if (m_EntityNameMapping.TryGetValue(name, out var ids))
                    ids.Remove(key);
            }
            if (m_EntityEmailAddressMapping.ContainsKey(key))
            {
                m_EntityEmailAddressMapping.TryRemove(key, out _);
            }
            base.Remove(key);
        }

        public override void Reset()
        {
            base.Reset();
            m_EntityEmailAddressMapping.Clear();
            m_EntityNameMapping.Clear();
        }

        public IList<Guid> GetIdsByName(string name)
        {
            // The live list from the index is returned, not a copy, so later writes show through
            // it. An unknown name gets a new empty list.
            if (m_EntityNameMapping.ContainsKey(name))
                return m_EntityNameMapping[name];
            return new List<Guid>();
        }
    }
}
