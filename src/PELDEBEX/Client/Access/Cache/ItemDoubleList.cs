/*
 * Caches entity items by id and keeps two indexes over the base table: one from id to email
 * address, and one from upper-cased name to the ids carrying that name. Insert fills the base
 * table before the indexes. Update and Remove read the stored old entry through GetItemFromId
 * before the base replaces or drops it, so they can clear its stale name. The indexes stay in step
 * with the table only when every change goes through these overrides.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.Client.Framework.Business;

namespace PELDEBEX.Client.Access.Cache
{
    internal class ItemDoubleList<T> : ItemList<T> where T : IEntityItem
    {
        #region Fields
        /// <summary>
        /// Keyed by id rather than by address, so a lookup by email is a linear scan.
        /// </summary>
        private readonly IDictionary<Guid, string> m_emails;

        /// <summary>
        /// Keys are names upper-cased with the invariant culture, so "Smith" and "SMITH" share one
        /// list of ids.
        /// </summary>
        private readonly IDictionary<string, List<Guid>> m_names;

        #endregion

        #region Constructor & Initialize

        public ItemDoubleList()
        {
            m_emails = new Dictionary<Guid, string>();
            m_names = new Dictionary<string, List<Guid>>();
        }

        #endregion

        #region Methods
        // Special method for finding entity by its email
        public Guid GetItemIdByEmail(string email)
        {
            foreach (KeyValuePair<Guid, string> pair in m_emails)
            {
                // Uses ordinal, case-sensitive equality and returns the first match; Guid.Empty
                // means no entry has this address.
                if (string.Equals(pair.Value, email)) return pair.Key;
            }
            return Guid.Empty;
        }

        // Special method for caching entity name and email address
        public override void Insert(Guid id, IEntityItem obj)
        {
            // The base ignores a duplicate id, so both indexes keep theirs as well.
            if (Contains(id)) return;
            base.Insert(id, obj);

            // Null or empty addresses are left out of the email index.
            if (!string.IsNullOrEmpty(obj.EmailAddress))
            {
                m_emails.Add(id, obj.EmailAddress);
            }
            // Name must not be null, as ToUpperInvariant is called on it; the list for a name is
            // created on first use.
            var name = obj.Name.ToUpperInvariant();
            if (!m_names.ContainsKey(name)) m_names.Add(name, new List<Guid>());
            m_names[name].Add(id);
        }

        // Special method for caching entity name and email address
        public override void Update(Guid id, IEntityItem obj)
        {
            // Reads the old entry before base.Update replaces it; an id absent from the table is
            // ignored, as in the base.
            var existing = (IEntityItem)GetItemFromId(id);
            if (existing == null) return;
            if (m_emails.ContainsKey(id))
            {
                // The address is written here whether or not it is empty.
                m_emails[id] = obj.EmailAddress;
            }
            else
            {
                m_emails.Add(id, obj.EmailAddress);
            }

            var oldName = existing.Name.ToUpperInvariant();
            // With an unchanged upper-cased name, the name index already holds this id, so only
            // the table entry is replaced.
            if (oldName.Equals(obj.Name.ToUpperInvariant()))
            {
                base.Update(id, obj);
                return;
            }

            if (m_names.ContainsKey(oldName))
            {
                // The list stays in the index even when this leaves it empty.
                m_names[oldName].Remove(id);
            }

            var newName = obj.Name.ToUpperInvariant();
            if (!m_names.ContainsKey(newName)) m_names.Add(newName, new List<Guid>());
            m_names[newName].Add(id);

            base.Update(id, obj);
        }

        public override void Remove(Guid id)
        {
            // The item is read before base.Remove drops it, since its name is needed to find the
            // list holding its id.
            var item = (IEntityItem)GetItemFromId(id);
            if (item != null)
            {
                var name = item.Name.ToUpperInvariant();
                if (m_names.ContainsKey(name))
                {
                    m_names[name].Remove(id);
                }
            }
            if (m_emails.ContainsKey(id))
            {
                m_emails.Remove(id);
            }
            base.Remove(id);
        }

        // Special method for reset caching resource
        public override void Reset()
        {
            base.Reset();
            m_emails.Clear();
            m_names.Clear();
        }

        public IList<Guid> GetItemsFromName(string name)
        {
            // Returns the index's own list rather than a copy, so a caller's changes alter the
            // index; an unknown name yields a new empty list.
            if (m_names.ContainsKey(name.ToUpperInvariant())) return m_names[name.ToUpperInvariant()];
            return new List<Guid>();
        }
        #endregion
    }
}
