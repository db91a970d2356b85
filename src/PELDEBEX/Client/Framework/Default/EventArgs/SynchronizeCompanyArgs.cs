using System;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Relation;

namespace PELDEBEX.Client.Framework.Default.EventArgs
{
	/// <summary>
	/// A pushed company change: the company and the category it is filed under, or the link that
	/// changed.
	/// </summary>
	public class SynchronizeCompanyArgs : System.EventArgs
	{
		public CompanyMessageType MessageType { get; set; }

		public CompanyOwner CompanyOwner { get; set; }

		public Guid CategoryId { get; set; }

		public EntityRelation Relation { get; set; }
	}
}
