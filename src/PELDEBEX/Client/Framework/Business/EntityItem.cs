/*
 * Holds the id, owner, address and system fields that its subclasses share. Two items are equal
 * when they have the same entity type and id, and Clone makes a shallow member copy.
 */
using System;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// What the cached companies, contacts, projects and users share: equal by entity type and id.
	/// </summary>
	[Serializable]
	public abstract class EntityItem : IEntityItem, IOwnerEntity
	{
		protected EntityItem(Guid id)
		{
			Id = id;
		}

		public Guid Id { get; }

		public abstract string Name { get; }

		public abstract EntityType EntityType { get; }

		public Guid OwnerId { get; set; }

		public string EmailAddress { get; set; }

		public UserType UserType { get; set; }

		public bool IfSystem { get; set; }

		public Guid SystemId { get; set; }

		public IEntityItem Clone()
		{
			// MemberwiseClone is shallow, so reference fields added in subclasses, such as a
			// PostAddress, are shared by both copies.
			return (IEntityItem)MemberwiseClone();
		}

		public override bool Equals(object obj)
		{
			// Any IEntityItem with the same type and id counts as equal, not just an EntityItem.
			return obj is IEntityItem other && other.EntityType == EntityType && other.Id == Id;
		}

		public override int GetHashCode()
		{
			// Both parts that Equals compares feed the hash, so equal items hash alike.
			return Id.GetHashCode() ^ (int)EntityType;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
