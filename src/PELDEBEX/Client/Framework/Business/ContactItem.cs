/*
 * A cached contact filled from a Contact, a ContactLong or a ContactOwner. Every form first copies
 * the base fields and sets UserType by comparing OwnerId with Global.LoginUserId. The long form
 * then picks the default e-mail and post address and the IM handles; the owner form takes the
 * system flag, system id and ready-made addresses.
 */
using System;
using System.Linq;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;

namespace PELDEBEX.Client.Framework.Business
{
	[Serializable]
	public class ContactItem : EntityItem
	{
		public ContactItem(Guid contactId) : base(contactId)
		{
		}

		public ContactItem(Contact contact) : base(contact.Id)
		{
			OwnerId = contact.OwnerId;
			UserType = OwnerId == Global.Global.LoginUserId ? UserType.Owner : UserType.Shared;
			FirstName = contact.FirstName;
			LastName = contact.LastName;
			Website = contact.Homepage;
			IsPurchased = contact.IsPurchased;
			Prohibited = contact.Prohibited;
		}

		/// <summary>
		/// The stored copy with its default addresses and accounts.
		/// </summary>
		public ContactItem(ContactLong contact) : this(contact.Contact)
		{
			// EmailAddress stays null when no address is marked default; with several defaults the
			// first in list order wins.
			EmailAddress = contact.EmailAddresses.FirstOrDefault(e => e.IsDefault)?.Email;
			PostAddress = contact.PostAddresses.FirstOrDefault(p => p.IsDefault);
			// IMAccount may be null, and each handle then stays null.
			Skype = contact.IMAccount?.Skype;
			Facebook = contact.IMAccount?.Facebook;
			LinkedIn = contact.IMAccount?.LinkedIn;
			Twitter = contact.IMAccount?.Twitter;
		}

		public ContactItem(ContactOwner contact) : this(contact.Contact)
		{
			IfSystem = contact.UserEntityType == UserEntityType.System;
			SystemId = contact.SystemId;
			EmailAddress = contact.EmailAddress;
			PostAddress = contact.PostAddress;
		}

		public Guid ContactSystemId => SystemId;

		public string FirstName { get; set; }

		public string LastName { get; set; }

		/// <summary>
		/// Null or empty parts are dropped before joining: first "Anna" with last null gives
		/// "Anna", and both empty give an empty string.
		/// </summary>
		public override string Name => string.Join(" ", new[] { FirstName, LastName }.Where(n => !string.IsNullOrEmpty(n)));

		public override EntityType EntityType => EntityType.Contact;

		public string Website { get; set; }

		public PostAddress PostAddress { get; set; }

		public string Skype { get; set; }

		public string Facebook { get; set; }

		public string LinkedIn { get; set; }

		public string Twitter { get; set; }

		public bool IsPurchased { get; set; }

		public bool Prohibited { get; set; }
	}
}
