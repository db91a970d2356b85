/*
 * An immutable link from a left entity to a right one, with a relation type, built from and turned
 * back into the server's EntityRelation. Direction counts for equality.
 */
using System;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// A cached link between two entities; equal when both sides and the type match.
	/// </summary>
	[Serializable]
	public class EntityRelationItem
	{
		public EntityRelationItem(EntityType leftType, Guid leftId, EntityType rightType, Guid rightId, EntityRelationType type)
		{
			LeftType = leftType;
			LeftId = leftId;
			RightType = rightType;
			RightId = rightId;
			Type = type;
		}

		public EntityRelationItem(EntityRelation relation)
			: this(relation.LeftType, relation.LeftId, relation.RightType, relation.RightId, relation.Type)
		{
		}

		public EntityType LeftType { get; }

		public Guid LeftId { get; }

		public EntityType RightType { get; }

		public Guid RightId { get; }

		public EntityRelationType Type { get; }

		/// <summary>
		/// The link as the server takes it.
		/// </summary>
		public EntityRelation EntityRelation => new EntityRelation(LeftType, LeftId, RightType, RightId, Type);

		public EntityRelationItem Clone()
		{
			return new EntityRelationItem(LeftType, LeftId, RightType, RightId, Type);
		}

		public override bool Equals(object obj)
		{
			return obj is EntityRelationItem other && other.LeftType == LeftType && other.LeftId == LeftId &&
			       other.RightType == RightType && other.RightId == RightId && other.Type == Type;
		}

		public override int GetHashCode()
		{
			// Only the two ids and the type are XORed, so a link and its reverse hash alike though
			// they are unequal.
			return LeftId.GetHashCode() ^ RightId.GetHashCode() ^ (int)Type;
		}

		public override string ToString()
		{
			// Gives text such as "Contact:<id> -Default- Company:<id>".
			return LeftType + ":" + LeftId + " -" + Type + "- " + RightType + ":" + RightId;
		}
	}
}
