using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Property;

namespace PELDEBEX.ServerCluster.Entity
{
	/// <summary>
	/// A contact with its addresses, the entities it is filed under and the users it is shared to.
	/// OwnerEntity is set only for a contact that stands for another entity.
	/// </summary>
	[Serializable]
	public class ContactLong
	{
		public Contact Contact { get; set; } = new Contact();

		public Object.Entity OwnerEntity { get; set; }

		public IList<EmailAddress> EmailAddresses { get; set; } = new List<EmailAddress>();

		public IList<PostAddress> PostAddresses { get; set; } = new List<PostAddress>();

		public IMAccount IMAccount { get; set; }

		public IList<Object.Entity> BusinessEntities { get; set; } = new List<Object.Entity>();

		public IList<Guid> SharedToUsers { get; set; } = new List<Guid>();
	}
}
