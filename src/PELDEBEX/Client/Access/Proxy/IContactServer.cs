using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Access.Proxy
{
	/// <summary>
	/// The server's contacts.
	/// </summary>
	public interface IContactServer
	{
		ContactLong Read(Guid contactId);

		ContactOwner ContactFromContactId(Guid contactId);

		IList<ContactOwner> ContactFromIds(IList<Guid> contactIds);

		/// <summary>
		/// The contacts the user owns or that are shared to the user.
		/// </summary>
		IList<ContactOwner> LoadAllContactsByUserId(Guid userId);

		IList<Guid> GetLastModifiedIds(int qty, Entity owner);

		ContactLong Insert(ContactLong contact);

		void Update(ContactLong contact);

		void SetDisable(Guid[] contactIds, bool isDisable);

		void Delete(Guid contactId);
	}
}
