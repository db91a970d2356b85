/*
 * Keeps each side of a link as its own EntityType and Guid pair rather than as an Entity, with
 * Type naming the kind of link.
 */
using System;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.ServerCluster.Relation
{
	/// <summary>
	/// A link between two entities as the server stores it.
	/// </summary>
	[Serializable]
	public class EntityRelation
	{
		/// <summary>
		/// Leaves both ids empty, both sides as Category and the link as Default.
		/// </summary>
		public EntityRelation()
		{
		}

		public EntityRelation(EntityType leftType, Guid leftId, EntityType rightType, Guid rightId, EntityRelationType type)
		{
			LeftType = leftType;
			LeftId = leftId;
			RightType = rightType;
			RightId = rightId;
			Type = type;
		}

		public EntityType LeftType { get; set; }

		public Guid LeftId { get; set; }

		public EntityType RightType { get; set; }

		public Guid RightId { get; set; }

		public EntityRelationType Type { get; set; }
	}
}
