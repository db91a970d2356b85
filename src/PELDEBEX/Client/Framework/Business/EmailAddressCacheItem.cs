using System;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// A logged use of an e-mail address.
	/// </summary>
	[Serializable]
	public class EmailAddressCacheItem
	{
		public EmailAddressCacheItem(DateTime timestamp, string name, string address)
		{
			Timestamp = timestamp;
			Name = name;
			Address = address;
		}

		public DateTime Timestamp { get; }

		public string Name { get; }

		public string Address { get; }
	}
}
