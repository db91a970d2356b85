using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.Utils.Common;

namespace EntityRelations
{
    /// <summary>
    /// Cache functionality for relations between entities. Should NOT implement the generic cache, since relations
    /// are very specific
    /// </summary>
    internal class EntityRelationStore
    {
        /// <summary>
        /// Collection holding all relations currently cached. Typeless entity relation item is designed to be used
        /// as both key and value (object) because the entity relation item itself is the relation
        /// </summary>
        private readonly IDictionary<EntityRelationItem, EntityRelationItem> m_EntityRelations;

        /// <summary>
        /// Default constructor
        /// </summary>
        public EntityRelationStore()
        {
            // The same instance is stored as key and value, so lookups and removal rely on
            // EntityRelationItem equality and hashing, not on reference identity.
            m_EntityRelations = new Dictionary<EntityRelationItem, EntityRelationItem>();
        }

        /// <summary>
        /// Clears the whole cache
        /// </summary>
        public void Clear()
        {
            // Only drops cached relations; entity stores are left untouched.
            m_EntityRelations.Clear();
        }

        /// <summary>
        /// Retrieve the ids of all related entities for the input parameters
        /// </summary>
        /// <param name="leftType">Left type of the entity relation</param>
        /// <param name="leftId">Left id of the entity relation</param>
        /// <param name="rightType">Right type of the entity relation</param>
        /// <param name="type">Type of the entity relation</param>
        /// <returns>Ids of the currently cached related entities that match the criteria</returns>
        public Guid[] GetRelatedIds(EntityType leftType, Guid leftId, EntityType rightType, EntityRelationType type)
        {
            // Matches the relation in either direction: a stored item counts when the given entity
            // sits on the left or on the right, and the id from the opposite side is returned.
            var ids = new List<Guid>();

            foreach (var entityRelationItem in m_EntityRelations.Values)
            {
                // Forward direction: the given entity is on the left, so the right id is the
                // related one.
                if (entityRelationItem.LeftType == leftType && entityRelationItem.LeftId == leftId && entityRelationItem.RightType == rightType && entityRelationItem.Type == type)
                    ids.Add(entityRelationItem.RightId);
                else if (entityRelationItem.LeftType == rightType && entityRelationItem.RightType == leftType && entityRelationItem.RightId == leftId && entityRelationItem.Type == type)
                    ids.Add(entityRelationItem.LeftId);
            }

            // Empty when nothing matches; order follows dictionary enumeration and duplicates are
            // possible if equal ids appear in several relation types.
            return ids.ToArray();
        }

        /// <summary>
        /// Retrieve the ids of all related entities for the input parameters
        /// </summary>
        /// <param name="leftType">Left type of the entity relation</param>
        /// <param name="leftId">Left id of the entity relation</param>
        /// <param name="rightType">Right type of the entity relation</param>
        /// <returns>Ids of the currently cached related entities that match the criteria</returns>
        public Guid[] GetRelatedIdsAnyRelation(EntityType leftType, Guid leftId, EntityType rightType)
        {
            // Same two-way match as GetRelatedIds but with the relation type ignored, so one
            // partner linked by two relation types is returned twice.
            var ids = new List<Guid>();

            foreach (var entityRelationItem in m_EntityRelations.Values)
            {
                // Forward direction: the given entity is on the left; the else branch covers it
                // being on the right.
                if (entityRelationItem.LeftType == leftType && entityRelationItem.LeftId == leftId && entityRelationItem.RightType == rightType)
                    ids.Add(entityRelationItem.RightId);
                else if (entityRelationItem.LeftType == rightType && entityRelationItem.RightType == leftType && entityRelationItem.RightId == leftId)
                    ids.Add(entityRelationItem.LeftId);
            }

            // Never null; an empty array when no relation matches.
            return ids.ToArray();
        }

        /// <summary>
        /// Retrieve all relations for the input parameter
        /// </summary>
        /// <param name="leftType">Left type of the entity relation</param>
        /// <param name="leftId">Left id of the entity relation</param>
        /// <param name="rightType">Right type of the entity relation</param>
        /// <param name="type">Type of the entity relation</param>
        /// <returns>Currently cached relations for the given parameter that match the criteria</returns>
        public EntityRelationItem[] GetRelations(EntityType leftType, Guid leftId, EntityType rightType, EntityRelationType type)
        {
            // Returns clones so callers can change the results without altering the cached items,
            // which also serve as dictionary keys.
            var relations = new List<EntityRelationItem>();

            foreach (var entityRelationItem in m_EntityRelations.Values)
            {
                // A relation is taken once even if both directions match, because of the else
                // branch.
                if (entityRelationItem.LeftType == leftType && entityRelationItem.LeftId == leftId && entityRelationItem.RightType == rightType && entityRelationItem.Type == type)
                    relations.Add(entityRelationItem.Clone());
                else if (entityRelationItem.LeftType == rightType && entityRelationItem.RightType == leftType && entityRelationItem.RightId == leftId && entityRelationItem.Type == type)
                    relations.Add(entityRelationItem.Clone());
            }

            // Never null; an empty array when no relation matches.
            return relations.ToArray();
        }

        /// <summary>
        /// Retrieve all relations for the input parameter
        /// </summary>
        /// <param name="leftType">Left type of the entity relation</param>
        /// <param name="leftId">Left id of the entity relation</param>
        /// <param name="rightType">Right type of the entity relation</param>
        /// <returns>Currently cached relations for the given parameters that match the criteria</returns>
        public EntityRelationItem[] GetRelationsAnyRelation(EntityType leftType, Guid leftId, EntityType rightType)
        {
            // Like GetRelations but any relation type qualifies; results are clones for the same
            // reason.
            var relations = new List<EntityRelationItem>();

            foreach (var entityRelationItem in m_EntityRelations.Values)
            {
                // Forward direction first; the reversed check only runs when this one fails.
                if (entityRelationItem.LeftType == leftType && entityRelationItem.LeftId == leftId && entityRelationItem.RightType == rightType)
                    relations.Add(entityRelationItem.Clone());
                else if (entityRelationItem.LeftType == rightType && entityRelationItem.RightType == leftType && entityRelationItem.RightId == leftId)
                    relations.Add(entityRelationItem.Clone());
            }

            // Never null; an empty array when no relation matches.
            return relations.ToArray();
        }

        /// <summary>
        /// Retrieve all related entities for the input parameters
        /// </summary>
        /// <param name="entityType">Input entity's type</param>
        /// <param name="entityId">Input entity's id</param>
        /// <param name="entityRelationType">Type of the entity relation</param>
        /// <returns>Currently cached entities whose relations match the input parameters</returns>
        public Entity[] GetRelatedEntities(EntityType entityType, Guid entityId, EntityRelationType entityRelationType)
        {
            // Unlike the id lookups, the other side's type is not filtered, so entities of every
            // type related by this relation type are returned.
            var relations = new List<Entity>();

            foreach (var entityRelationItem in m_EntityRelations.Values)
            {
                // The given entity on the left yields the right-hand entity; on the right it
                // yields the left-hand one.
                if (entityRelationItem.LeftType == entityType && entityRelationItem.LeftId == entityId && entityRelationItem.Type == entityRelationType)
                    relations.Add(new Entity(entityRelationItem.RightType, entityRelationItem.RightId));
                else if (entityRelationItem.RightType == entityType && entityRelationItem.RightId == entityId && entityRelationItem.Type == entityRelationType)
                    relations.Add(new Entity(entityRelationItem.LeftType, entityRelationItem.LeftId));
            }

            // Never null; an empty array when the entity has no matching relations.
            return relations.ToArray();
        }

        /// <summary>
        /// Retrieve all related entities for the input parameters
        /// </summary>
        /// <param name="entityType">Input entity's type</param>
        /// <param name="entityId">Input entity's id</param>
        /// <returns>Currently cached entities whose relations match the input parameters</returns>
        public Entity[] GetAllRelatedEntities(EntityType entityType, Guid entityId)
        {
            // Returns every partner of the entity regardless of its type or the relation type.
            var relations = new List<Entity>();

            foreach (var entityRelationItem in m_EntityRelations.Values)
            {
                // A relation linking the entity to itself is reported once, from the left side
                // only.
                if (entityRelationItem.LeftType == entityType && entityRelationItem.LeftId == entityId)
                    relations.Add(new Entity(entityRelationItem.RightType, entityRelationItem.RightId));
                else if (entityRelationItem.RightType == entityType && entityRelationItem.RightId == entityId)
                    relations.Add(new Entity(entityRelationItem.LeftType, entityRelationItem.LeftId));
            }

            // Never null; an empty array when the entity has no relations.
            return relations.ToArray();
        }

        /// <summary>
        /// Retrieve all relations for the input parameter
        /// </summary>
        /// <param name="entityType">Input entity's type</param>
        /// <param name="entityId">Input entity's id</param>
        /// <param name="relationType">Type of the entity relation</param>
        /// <returns>Currently cached relations for the given parameter that match the criteria</returns>
        public EntityRelationItem[] GetRelationsOfType(EntityType entityType, Guid entityId, EntityRelationType relationType)
        {
            // Any partner type qualifies; only the relation type is filtered. Items are cloned
            // before being returned.
            var relations = new List<EntityRelationItem>();

            foreach (var entityRelationItem in m_EntityRelations.Values)
            {
                // The else branch keeps a relation from being added twice when the entity is on
                // both sides.
                if (entityRelationItem.LeftType == entityType && entityRelationItem.LeftId == entityId && entityRelationItem.Type == relationType)
                    relations.Add(entityRelationItem.Clone());
                else if (entityRelationItem.RightType == entityType && entityRelationItem.RightId == entityId && entityRelationItem.Type == relationType)
                    relations.Add(entityRelationItem.Clone());
            }

            // Never null; an empty array when nothing matches.
            return relations.ToArray();
        }

        /// <summary>
        /// Retrieve all relations for the input parameter
        /// </summary>
        /// <param name="entityType">Input entity's type</param>
        /// <param name="entityId">Input entity's id</param>
        /// <returns>Currently cached relations for the given parameter</returns>
        public EntityRelationItem[] GetAllRelations(EntityType entityType, Guid entityId)
        {
            // Returns clones of every relation touching the entity, from either side.
            var relations = new List<EntityRelationItem>();

            foreach (var entityRelationItem in m_EntityRelations.Values)
            {
                if (entityRelationItem.LeftType == entityType && entityRelationItem.LeftId == entityId)
                    relations.Add(entityRelationItem.Clone());
                else if (entityRelationItem.RightType == entityType && entityRelationItem.RightId == entityId)
                    relations.Add(entityRelationItem.Clone());
            }

            // Never null; an empty array when the entity has no relations.
            return relations.ToArray();
        }

        /// <summary>
        /// Retrieve check if given entity relation item exists in the cache
        /// </summary>
        /// <param name="entityRelationItem">Entity relation item to check for</param>
        /// <returns>True if the entity relation already exists, false otheriwse</returns>
        public bool ContainsRelation(EntityRelationItem entityRelationItem)
        {
            // Uses key equality, so a freshly built item with the same values is found.
            return m_EntityRelations.ContainsKey(entityRelationItem);
        }

        /// <summary>
        /// Retrieve check if given entity relation item exists in the cache
        /// </summary>
        /// <param name="leftType">Left type of the entity relation</param>
        /// <param name="leftId">Left id of the entity relation</param>
        /// <param name="rightType">Right type of the entity relation</param>
        /// <param name="rightId">Right id of the entity relation</param>
        /// <param name="relationType">Relation type of the entity relation</param>
        /// <returns>True if the entity relation already exists, false otheriwse</returns>
        public bool ContainsRelation(EntityType leftType, Guid leftId, EntityType rightType, Guid rightId, EntityRelationType relationType)
        {
            // Builds a temporary item only for the lookup; it is not added to the cache.
            return ContainsRelation(new EntityRelationItem(leftType, leftId, rightType, rightId, relationType));
        }

        /// <summary>
        /// Adds the given entity relation item to the cache
        /// </summary>
        /// <param name="entityRelationItem">Entity relation item to add</param>
        public void AddRelationItem(EntityRelationItem entityRelationItem)
        {
            // Duplicates are ignored silently, because Dictionary.Add would throw on an existing
            // key.
            if (ContainsRelation(entityRelationItem)) return;

            // The caller's instance is stored as is, so changing it afterwards can alter its hash
            // and leave it unreachable.
            m_EntityRelations.Add(entityRelationItem, entityRelationItem);
        }

        /// <summary>
        /// Adds the given entity relation item to the cache
        /// </summary>
        /// <param name="leftType">Left type of the entity relation</param>
        /// <param name="leftId">Left id of the entity relation</param>
        /// <param name="rightType">Right type of the entity relation</param>
        /// <param name="rightId">Right id of the entity relation</param>
        /// <param name="type">Type of the entity relation</param>
        public void AddRelation(EntityType leftType, Guid leftId, EntityType rightType, Guid rightId, EntityRelationType type)
        {
            var entityRelationItem = new EntityRelationItem(leftType, leftId, rightType, rightId, type);
            // Builds a new item from the values and goes through the same duplicate check.
            AddRelationItem(entityRelationItem);
        }

        /// <summary>
        /// Adds the entity relation items to the cache
        /// </summary>
        /// <param name="entityRelationItems">Entity relation items to add</param>
        public void AddRelations(EntityRelationItem[] entityRelationItems)
        {
            // Throws if the array is null; a null element fails at the dictionary lookup.
            foreach (var entityRelationItem in entityRelationItems)
            {
                AddRelationItem(entityRelationItem);
            }
        }

        /// <summary>
        /// Removes the given entity relation from the cache
        /// </summary>
        /// <param name="entityRelationItem">Entity relation item to remove</param>
        public void RemoveRelationItem(EntityRelationItem entityRelationItem)
        {
            // Missing items are ignored silently.
            if (!m_EntityRelations.ContainsKey(entityRelationItem)) return;

            m_EntityRelations.Remove(entityRelationItem);
        }

        /// <summary>
        /// Removes the entity relation items from the cache
        /// </summary>
        /// <param name="entityRelationItems">Entity relation items to remove</param>
        public void RemoveRelations(EntityRelationItem[] entityRelationItems)
        {
            foreach (var entityRelationItem in entityRelationItems)
            {
                RemoveRelationItem(entityRelationItem);
            }
        }

        /// <summary>
        /// Removes the entity relation items from the cache that have a certain, given entity
        /// </summary>
        /// <param name="entity">Type and Id of the entity to delete the relations for</param>
        public void RemoveRelationsForEntity(Entity entity)
        {
            // Matches the entity on either side, whatever the relation type.
            var relations = from e in m_EntityRelations.Values
                where (e.LeftType == entity.EntityType && e.LeftId == entity.Id) || (e.RightType == entity.EntityType && e.RightId == entity.Id)
                select e;

            // ToArray takes a snapshot first, because removing from the dictionary while the query
            // enumerates it would throw.
            RemoveRelations(relations.ToArray());
        }
    }
}
