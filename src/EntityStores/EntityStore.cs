/*
 * Keeps entity items in a dictionary keyed by Guid, where an item may also be stored under a key
 * other than its own Id. Lookups, inserts, updates and removals all go by key, and only entries
 * whose key equals the item's Id appear in the full listing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Framework.Business;

namespace EntityStores
{
    internal class EntityStore<T> where T : IEntityItem
    {
        private readonly IDictionary<Guid, IEntityItem> m_IdObjectMapping;

        public EntityStore()
        {
            m_IdObjectMapping = new Dictionary<Guid, IEntityItem>();
        }

        public object GetItem(Guid id)
        {
            m_IdObjectMapping.TryGetValue(id, out IEntityItem item);
            return item;
        }

        public virtual IList<T> GetAllItems()
        {
            // Example: an item with Id A stored under keys A and B is listed once, from the A
            // entry.
            return m_IdObjectMapping.Where(e => e.Key == e.Value.Id).Select(e => (T)e.Value).ToList();
        }

        public virtual void Insert(Guid key, IEntityItem item)
        {
            // Insert never overwrites and Update never adds, so a key keeps its first item until
            // Update or Remove.
            if (!m_IdObjectMapping.ContainsKey(key))
                m_IdObjectMapping.Add(key, item);
        }

        public virtual void Update(Guid key, IEntityItem item)
        {
            if (m_IdObjectMapping.ContainsKey(key))
                m_IdObjectMapping[key] = item;
        }

        public virtual void Remove(Guid key)
        {
            if (m_IdObjectMapping.ContainsKey(key))
                m_IdObjectMapping.Remove(key);
        }

        public virtual void Reset()
        {
            m_IdObjectMapping.Clear();
        }
    }
}
