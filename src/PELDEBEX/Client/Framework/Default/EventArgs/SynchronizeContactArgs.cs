using System;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Entity;

namespace PELDEBEX.Client.Framework.Default.EventArgs
{
	/// <summary>
	/// A pushed contact change: the contact and the category it is filed under.
	/// </summary>
	public class SynchronizeContactArgs : System.EventArgs
	{
		public ContactMessageType MessageType { get; set; }

		public ContactOwner ContactOwner { get; set; }

		public Guid CategoryId { get; set; }
	}
}
