/*
 * Works with links between entities as EntityRelationItems. It tests whether a link exists, checks
 * owner and system entities, and looks links up by entity type and id. Insert, both DeleteRemove
 * forms and MoveLink take a sender object; the two DeleteRemove forms take the same five values,
 * either separately or as one item.
 */
using System;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// The cached links between entities.
	/// </summary>
	public interface IEntityRelationDB
	{
		bool Contains(EntityRelationItem relation);

		bool IfOwnEntity(EntityType entityType, Guid entityId);

		bool IfSystemEntity(EntityType entityType, Guid entityId);

		Entity GetLinkEntity(EntityType entityType, Guid entityId);

		Guid[] ListAllIds(EntityType entityType, Guid entityId, EntityType relatedType, EntityRelationType relationType);

		Entity[] ListAllEntities(EntityType entityType, Guid entityId, EntityRelationType relationType);

		void Insert(object sender, EntityRelationItem relation);

		void DeleteRemove(object sender, EntityType leftType, Guid leftId, EntityType rightType, Guid rightId, EntityRelationType relationType);

		void DeleteRemove(object sender, EntityRelationItem relation);

		void MoveLink(object sender, EntityRelationItem oldRelation, EntityRelationItem newRelation);

		void Load();
	}
}
