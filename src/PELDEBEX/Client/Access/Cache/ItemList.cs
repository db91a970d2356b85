/*
 * Holds entity items in a dictionary keyed by id, with virtual mutators that subclasses override
 * to keep extra indexes around the same table. Insert keeps the first entry for a duplicate id,
 * and Update and Remove do nothing for an absent one. ReloadEventArgs carries an entity type as
 * PanelType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Framework.Business;

namespace PELDEBEX.Client.Access.Cache
{
    internal class ItemList<T> where T : IEntityItem
    {
        #region Fields & Properties

        private readonly IDictionary<Guid, IEntityItem> m_table;

        #endregion

        #region Constructor & Initialize

        public ItemList()
        {
            m_table = new Dictionary<Guid, IEntityItem>();
        }

        #endregion

        #region Methods

        public bool Contains(Guid id)
        {
            return m_table.ContainsKey(id);
        }

        public object GetItemFromId(Guid id)
        {
            // Returns null for an unknown id; callers cast the result themselves.
            if (m_table.ContainsKey(id)) return m_table[id];
            return null;
        }

        public virtual IList<T> GetAllItems()
        {
            // Only entries whose key equals the item's own Id are returned; the cast to T throws
            // for a value that is not a T.
            return (from entry in m_table where entry.Key == entry.Value.Id select (T) entry.Value).ToList();
        }

        public virtual void Insert(Guid id, IEntityItem obj)
        {
            if (!m_table.ContainsKey(id))
            {
                m_table.Add(id, obj);
            }
        }

        public virtual void Update(Guid id, IEntityItem obj)
        {
            if (m_table.ContainsKey(id))
            {
                m_table[id] = obj;
            }
        }

        public virtual void Remove(Guid id)
        {
            if (m_table.ContainsKey(id))
            {
                m_table.Remove(id);
            }
        }

        public virtual void Reset()
        {
            m_table.Clear();
        }

        #endregion
    }

    public class ReloadEventArgs : EventArgs
    {
        public ReloadEventArgs(ServerCluster.Object.EntityType panelType)
        {
            PanelType = panelType;
        }

        public ServerCluster.Object.EntityType PanelType
        {
            get;
            private set;
        }
    }
}
