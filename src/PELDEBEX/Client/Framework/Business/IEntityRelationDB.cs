using System;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// The cached links between entities.
	/// </summary>
	public interface IEntityRelationDB
	{
		bool Contains(EntityRelationItem e);

		bool IfOwnEntity(EntityType e, Guid o);

		bool IfSystemEntity(EntityType e, Guid o);

		Entity GetLinkEntity(EntityType e, Guid o);

		Guid[] ListAllIds(EntityType e, Guid o, EntityType t, EntityRelationType s);

		Entity[] ListAllEntities(EntityType e, Guid o, EntityRelationType t);

		void Insert(object sender, EntityRelationItem r);

		void DeleteRemove(object sender, EntityType l, Guid li, EntityType ri, Guid ro, EntityRelationType s);

		void DeleteRemove(object sender, EntityRelationItem r);

		void MoveLink(object sender, EntityRelationItem o, EntityRelationItem r);

		void Load();
	}
}
