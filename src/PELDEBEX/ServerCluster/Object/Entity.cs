using System;

namespace PELDEBEX.ServerCluster.Object
{
	/// <summary>
	/// Reference to an entity by type and id; two references are equal when both match.
	/// </summary>
	[Serializable]
	public class Entity
	{
		public Entity()
		{
		}

		public Entity(EntityType entityType, Guid id)
		{
			EntityType = entityType;
			Id = id;
		}

		public EntityType EntityType { get; set; }

		public Guid Id { get; set; }

		public override bool Equals(object obj)
		{
			return obj is Entity other && other.EntityType == EntityType && other.Id == Id;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode() ^ (int)EntityType;
		}

		public override string ToString()
		{
			return EntityType + ":" + Id;
		}
	}
}
