using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;

namespace PELDEBEX.Client.Access.Proxy
{
	/// <summary>
	/// The server's e-mail addresses of entities.
	/// </summary>
	public interface IEmailAddressServer
	{
		EmailAddress Read(Guid id);

		IList<EmailAddress> ReadAll(Entity owner);

		EmailAddress ReadDefault(Entity owner);

		IList<EmailAddressLong> ReadDefault(Entity[] owners);

		EmailAddress ReadUserDefaultEmailAddress(Guid userId);

		/// <summary>
		/// The first entity in the user's address book that has the address; null when none.
		/// </summary>
		Entity FindSenderFromEmailAddress(Guid userId, string emailAddress);

		IList<Entity> FindEntitiesFromEmailAddress(Guid userId, string emailAddress);

		IList<string> ReadAllEmailAddresses(Guid userId);

		Guid Insert(Entity owner, EmailAddress emailAddress);
	}
}
