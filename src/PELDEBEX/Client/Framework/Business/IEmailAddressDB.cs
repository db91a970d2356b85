/*
 * Matches IEmailAddressServer for the client with the same calls, but without the user-default
 * address look-up and with owner ids where the server takes user ids.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// E-mail addresses of entities, as the server keeps them.
	/// </summary>
	public interface IEmailAddressDB
	{
		EmailAddress Read(Guid id);

		IList<EmailAddress> ReadAll(Entity owner);

		EmailAddress ReadDefault(Entity owner);

		IList<EmailAddressLong> ReadDefault(Entity[] owners);

		Entity FindSenderFromEmailAddress(Guid ownerId, string emailAddress);

		IList<Entity> FindEntitiesFromEmailAddress(Guid ownerId, string emailAddress);

		IList<string> ReadAllEmailAddresses(Guid ownerId);

		Guid Insert(Entity owner, EmailAddress emailAddressItem);
	}
}
