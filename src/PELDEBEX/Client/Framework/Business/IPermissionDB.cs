/*
 * Answers whether the login user's role grants an AccessRight on owned entities or items, one at a
 * time or as a collection, and whether it allows RunAs and SystemConfig.
 */
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Entity;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// What the login user's role allows.
	/// </summary>
	public interface IPermissionDB
	{
		bool IsAuthorized(IOwnerEntity entity, AccessRight accessRight);

		bool IsAuthorized(IEnumerable<IOwnerEntity> entities, AccessRight accessRight);

		bool IsAuthorized(IOwnerItem item, AccessRight accessRight);

		bool IsAuthorized(IEnumerable<IOwnerItem> items, AccessRight accessRight);

		bool AllowRunAs();

		bool AllowSystemConfig();
	}
}
