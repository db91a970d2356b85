/*
 * The client's contact service, matching the company one: reads return ContactItems or
 * ContactLong, and writes take a sender object. It adds look-ups of a contact id from an e-mail
 * address, one of them from the default address, and lists every e-mail address.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// The contacts in the login user's address book.
	/// </summary>
	public interface IContactDB
	{
		ContactLong Read(Guid id);

		ContactItem ContactFromContactId(Guid id);

		IList<ContactItem> GetLastModifiedContacts(int totalCount);

		IList<ContactItem> LoadAllContacts();

		ContactItem[] ContactsFromEntity(IEntityItem parentEntity, EntityRelationType relationType);

		Guid Insert(object sender, ContactLong contact);

		void Update(object sender, ContactLong contact);

		void UpdateCache(object sender, ContactLong contact);

		void EnableDisable(object sender, IList<Guid> ids, bool disable);

		void Delete(object sender, Guid id);

		void DeleteCache(object sender, Guid id);

		bool IsDuplicate(Guid id, string name);

		void Load();

		Guid GetContactIdByEmailAddress(string emailAddress);

		Guid GetContactIdFromDefaultEmailAddress(string email);

		IList<Guid> GetContactsFromName(string name);

		IList<string> GetAllEmailAddresses();
	}
}
