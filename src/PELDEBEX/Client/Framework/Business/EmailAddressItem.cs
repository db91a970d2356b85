using System;
using PELDEBEX.ServerCluster.Module;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// A sender address of the user, or an address to log, with its display name.
	/// </summary>
	public class EmailAddressItem
	{
		public EmailAddressItem(string name, string address)
		{
			Name = name;
			Address = address;
		}

		public string Name { get; }

		public string Address { get; }

		public ServerFile Signature { get; set; }

		public bool IsDefault { get; set; }

		public bool IsBulkEmailAccount { get; set; }
	}
}
