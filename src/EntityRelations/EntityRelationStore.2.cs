using PELDEBEX.ServerCluster.Common;
using System;
using System.Collections.Generic;

using PELDEBEX.Client.Framework.Business;

namespace EntityRelations
{
    /// <summary>
    /// Holds each relation once, keyed by itself, so lookups and duplicate checks rely on the
    /// equality defined by EntityRelationItem.
    /// </summary>
    internal class EntityRelationStore
    {
        /// <summary>
        /// Key and value are the same instance; the dictionary acts as a set with O(1) membership,
        /// and every query below is a full scan of the values.
        /// </summary>
        private readonly IDictionary<EntityRelationItem, EntityRelationItem> cache;

        public EntityRelationStore()
        {
            this.cache =
                new Dictionary<EntityRelationItem, EntityRelationItem>();
        }

        public void Clear()
        {
            this.cache.Clear();
        }

        /// <summary>
        /// Matches a relation in either direction: the given entity may sit on the left or on the
        /// right, and the id returned is always the other side's.
        /// </summary>
        public Guid[] FindRelatedIds(
            EntityType firstEntityType,
            Guid firstEntityId,
            EntityType secondEntityType,
            EntityRelationType relationType)
        {
            List<Guid> returnList = new List<Guid>();

            foreach (EntityRelationItem entry in this.cache.Values)
            {
                // Only the first entity's id is checked; the second side is matched by type alone,
                // so every partner of that type is returned.
                if (entry.LeftType == firstEntityType
                    && entry.LeftId == firstEntityId
                    && entry.RightType == secondEntityType
                    && entry.Type == relationType)
                {
                    returnList.Add(entry.RightId);
                }
                else if (entry.LeftType == secondEntityType
                    && entry.RightType == firstEntityType
                    && entry.RightId == firstEntityId
                    && entry.Type == relationType)
                {
                    returnList.Add(entry.LeftId);
                }
            }

            return returnList.ToArray();
        }
        /// <summary>
        /// Same two-way match as FindRelatedIds but with any relation type, so one partner related
        /// in two ways shows up twice.
        /// </summary>
        public Guid[] FindRelatedIdsOfType(
            EntityType firstEntityType,
            Guid firstEntityId,
            EntityType secondEntityType)
        {
            List<Guid> returnList = new List<Guid>();

            foreach (EntityRelationItem entry in this.cache.Values)
            {
                if (entry.LeftType == firstEntityType
                    && entry.LeftId == firstEntityId
                    && entry.RightType == secondEntityType)
                {
                    returnList.Add(entry.RightId);
                }
                else if (entry.LeftType == secondEntityType
                    && entry.RightType == firstEntityType
                    && entry.RightId == firstEntityId)
                {
                    returnList.Add(entry.LeftId);
                }
            }

            return returnList.ToArray();
        }
        /// <summary>
        /// Returns copies, so callers can change the results without changing the cached keys.
        /// </summary>
        public EntityRelationItem[] FindRelations(
            EntityType firstEntityType,
            Guid firstEntityId,
            EntityType secondEntityType,
            EntityRelationType relationType)
        {
            List<EntityRelationItem> returnList = new List<EntityRelationItem>();

            foreach (EntityRelationItem entry in this.cache.Values)
            {
                if (entry.LeftType == firstEntityType
                    && entry.LeftId == firstEntityId
                    && entry.RightType == secondEntityType
                    && entry.Type == relationType)
                {
                    // Cloning matters here: a changed key field would break the dictionary's
                    // hashing for that entry.
                    returnList.Add(entry.Clone());
                }
                else if (entry.LeftType == secondEntityType
                    && entry.RightType == firstEntityType
                    && entry.RightId == firstEntityId
                    && entry.Type == relationType)
                {
                    returnList.Add(entry.Clone());
                }
            }

            return returnList.ToArray();
        }
        /// <summary>
        /// Like FindRelations without the relation-type filter; results are clones.
        /// </summary>
        public EntityRelationItem[] FindRelationsByEntityType(
            EntityType firstEntityType,
            Guid firstEntityId,
            EntityType secondEntityType)
        {
            List<EntityRelationItem> returnList = new List<EntityRelationItem>();

            foreach (EntityRelationItem entry in this.cache.Values)
            {
                if (entry.LeftType == firstEntityType
                    && entry.LeftId == firstEntityId
                    && entry.RightType == secondEntityType)
                {
                    returnList.Add(entry.Clone());
                }
                else if (entry.LeftType == secondEntityType
                    && entry.RightType == firstEntityType
                    && entry.RightId == firstEntityId)
                {
                    returnList.Add(entry.Clone());
                }
            }

            return returnList.ToArray();
        }
        /// <summary>
        /// The partner's type is not restricted; each match becomes a new EntityBase for the other
        /// side.
        /// </summary>
        public EntityBase[] FindRelatedEntities(
            EntityType firstEntityType,
            Guid firstEntityId,
            EntityRelationType relationType)
        {
            List<EntityBase> returnList = new List<EntityBase>();

            foreach (EntityRelationItem entry in this.cache.Values)
            {
                if (entry.LeftType == firstEntityType
                    && entry.LeftId == firstEntityId
                    && entry.Type == relationType)
                {
                    returnList.Add(new EntityBase(entry.RightType, entry.RightId));
                }
                else if (entry.RightType == firstEntityType
                    && entry.RightId == firstEntityId
                    && entry.Type == relationType)
                {
                    returnList.Add(new EntityBase(entry.LeftType, entry.LeftId));
                }
            }

            return returnList.ToArray();
        }
        /// <summary>
        /// Every relation touching the entity, any type, in either direction; duplicates are
        /// possible if one partner has several relations.
        /// </summary>
        public EntityBase[] FindAllRelatedEntities(
            EntityType firstEntityType,
            Guid firstEntityId)
        {
            List<EntityBase> returnList = new List<EntityBase>();

            foreach (EntityRelationItem entry in this.cache.Values)
            {
                if (entry.LeftType == firstEntityType
                    && entry.LeftId == firstEntityId)
                {
                    returnList.Add(new EntityBase(entry.RightType, entry.RightId));
                }
                else if (entry.RightType == firstEntityType
                    && entry.RightId == firstEntityId)
                {
                    returnList.Add(new EntityBase(entry.LeftType, entry.LeftId));
                }
            }

            return returnList.ToArray();
        }
        /// <summary>
        /// Clones of every relation of the given kind that touch the entity, whichever side it is
        /// on.
        /// </summary>
        public EntityRelationItem[] FindRelationsOfType(
            EntityType firstEntityType,
            Guid firstEntityId,
            EntityRelationType relationType)
        {
            List<EntityRelationItem> returnList = new List<EntityRelationItem>();

            foreach (EntityRelationItem entry in this.cache.Values)
            {
                if (entry.LeftType == firstEntityType
                    && entry.LeftId == firstEntityId
                    && entry.Type == relationType)
                {
                    returnList.Add(entry.Clone());
                }
                else if (entry.RightType == firstEntityType
                    && entry.RightId == firstEntityId
                    && entry.Type == relationType)
                {
                    returnList.Add(entry.Clone());
                }
            }

            return returnList.ToArray();
        }
        /// <summary>
        /// Clones of every relation that touches the entity; an empty array when it has none.
        /// </summary>
        public EntityRelationItem[] FindAllRelations(
            EntityType firstEntityType,
            Guid firstEntityId)
        {
            List<EntityRelationItem> returnList = new List<EntityRelationItem>();

            foreach (EntityRelationItem entry in this.cache.Values)
            {
                if (entry.LeftType == firstEntityType
                    && entry.LeftId == firstEntityId)
                {
                    returnList.Add(entry.Clone());
                }
                else if (entry.RightType == firstEntityType
                    && entry.RightId == firstEntityId)
                {
                    returnList.Add(entry.Clone());
                }
            }

            return returnList.ToArray();
        }
        public bool ContainsRelation(EntityRelationItem item)
        {
            return this.cache.ContainsKey(item);
        }
        /// <summary>
        /// Builds a probe item and looks it up by equality; whether the reversed order also matches
        /// depends on EntityRelationItem's equality.
        /// </summary>
        public bool HasRelation(
            EntityType firstEntityType,
            Guid firstEntityId,
            EntityType secondEntityType,
            Guid secondEntityId,
            EntityRelationType relationType)
        {
            return this.ContainsRelation(new EntityRelationItem(
                firstEntityType,
                firstEntityId,
                secondEntityType,
                secondEntityId,
                relationType));
        }

        public void AddRelation(EntityRelationItem item)
        {
            // Adding a duplicate is a no-op, so Dictionary.Add below never throws for an existing
            // key.
            if (this.ContainsRelation(item))
            {
                return;
            }

            // The caller's instance is stored directly, not a clone.
            this.cache.Add(item, item);
        }
        public void AddNewRelation(
            EntityType firstEntityType,
            Guid firstEntityId,
            EntityType secondEntityType,
            Guid secondEntityId,
            EntityRelationType relationType)
        {
            EntityRelationItem relation = new EntityRelationItem(
                firstEntityType, firstEntityId,
                secondEntityType, secondEntityId,
                relationType);

            AddRelation(relation);
        }
        public void AddRelations(EntityRelationItem[] relations)
        {
            foreach (EntityRelationItem relation in relations)
            {
                AddRelation(relation);
            }
        }

        /// <summary>
        /// Removing an item that is absent is ignored.
        /// </summary>
        public void RemoveRelation(EntityRelationItem item)
        {
            if (!this.cache.ContainsKey(item))
            {
                return;
            }

            this.cache.Remove(item);
        }

        public void RemoveRelations(EntityRelationItem[] relations)
        {
            foreach (EntityRelationItem relation in relations)
            {
                RemoveRelation(relation);
            }
        }

        /// <summary>
        /// Removes every relation in which the entity takes part, on either side.
        /// </summary>
        public void RemoveEntityRelations(EntityBase entity)
        {
            System.Collections.Generic.IEnumerable<EntityRelationItem> removeQuery =
                System.Linq.Enumerable.Where(this.cache.Values, e =>
                (e.LeftType == entity.EntityType && e.LeftId == entity.Id) ||
                (e.RightType == entity.EntityType && e.RightId == entity.Id));
            // ToArray materialises the matches first; removing while still enumerating the
            // dictionary's values would throw.
            this.RemoveRelations(System.Linq.Enumerable.ToArray(removeQuery));
        }
    }
}
