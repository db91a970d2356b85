/*
 * Looks up server users: all of them, or one by user id or by contact id.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Entity;

namespace PELDEBEX.Client.Access.Proxy
{
	/// <summary>
	/// The server's users.
	/// </summary>
	public interface IUserServer
	{
		IList<UserShort> ReadAll();

		UserShort UserFromUserId(Guid userId);

		UserShort UserFromContactId(Guid contactId);
	}
}
