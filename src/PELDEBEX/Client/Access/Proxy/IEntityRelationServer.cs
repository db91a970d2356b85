using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;

namespace PELDEBEX.Client.Access.Proxy
{
	/// <summary>
	/// The server's links between entities.
	/// </summary>
	public interface IEntityRelationServer
	{
		/// <summary>
		/// The links between entities the user sees.
		/// </summary>
		IList<EntityRelation> ReadAllBusinessRelations(Guid userId);

		Guid[] ListAllIds(EntityType type, Guid id, EntityType otherType, EntityRelationType relationType);

		IList<Entity> ListAllEntities(EntityType type, Guid id, EntityRelationType relationType);

		void Insert(EntityRelation relation);

		void Delete(EntityType leftType, Guid leftId, EntityType rightType, Guid rightId, EntityRelationType relationType);

		void MoveLink(EntityRelation oldRelation, EntityRelation newRelation);
	}
}
