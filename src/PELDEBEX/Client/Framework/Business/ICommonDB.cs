/*
 * Look-ups that span entity types. They find entities by e-mail address for a given login user,
 * turn an Entity or EntityView into an IEntityItem, and give names, a current-user test and bulk
 * item lists, optionally filtered by type.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// Look-ups across every kind of cached entity.
	/// </summary>
	public interface ICommonDB
	{
		Entity GetEntityFromEmailAddress(Guid loginUserId, string emailAddress);

		IList<Entity> GetEntitiesFromEmailAddress(Guid loginUserId, string emailAddress);

		IList<string> ReadAllEmailAddresses(Guid loginUserId);

		IEntityItem GetItemFromServer(Entity e);

		IEntityItem GetEntityItemFromView(EntityView e);

		IEntityItem GetEntityItem(Entity e);

		string GetEntityName(Entity e);

		IList<IEntityItem> GetEntityItemsFromName(EntityType type, string name, bool ownedOnly);

		bool IfCurrentUser(Entity e);

		IList<IEntityItem> GetBulkEntityItems(IEntityItem entity);

		IList<IEntityItem> GetBulkEntityItems(IEntityItem entity, EntityType filterType);
	}
}
