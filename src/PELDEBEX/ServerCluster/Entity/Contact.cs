/*
 * Serializable contact record: its id, owner, first and last name, homepage, and the IsPurchased
 * and Prohibited flags.
 */
using System;

namespace PELDEBEX.ServerCluster.Entity
{
	[Serializable]
	public class Contact
	{
		public Guid Id { get; set; }

		public Guid OwnerId { get; set; }

		public string FirstName { get; set; }

		public string LastName { get; set; }

		public string Homepage { get; set; }

		public bool IsPurchased { get; set; }

		public bool Prohibited { get; set; }
	}
}
