using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Property;

namespace PELDEBEX.ServerCluster.Entity
{
	/// <summary>
	/// A company with its addresses, the entities it is filed under and the users it is shared to.
	/// </summary>
	[Serializable]
	public class CompanyLong
	{
		public Company Company { get; set; } = new Company();

		public IList<EmailAddress> EmailAddresses { get; set; } = new List<EmailAddress>();

		public IList<PostAddress> PostAddresses { get; set; } = new List<PostAddress>();

		public IMAccount IMAccount { get; set; }

		public IList<Object.Entity> BusinessEntities { get; set; } = new List<Object.Entity>();

		public IList<Guid> SharedToUsers { get; set; } = new List<Guid>();
	}
}
