/*
 * Serializable company record with its id, owner, name, homepage and IsPurchased flag.
 */
using System;

namespace PELDEBEX.ServerCluster.Entity
{
	[Serializable]
	public class Company
	{
		public Guid Id { get; set; }

		public Guid OwnerId { get; set; }

		public string CompanyName { get; set; }

		public string Homepage { get; set; }

		public bool IsPurchased { get; set; }
	}
}
