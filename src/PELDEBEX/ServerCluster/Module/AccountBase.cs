using System;

namespace PELDEBEX.ServerCluster.Module
{
	/// <summary>
	/// A mail account of a user.
	/// </summary>
	[Serializable]
	public class AccountBase
	{
		public Guid Id { get; set; }

		public bool Enabled { get; set; }

		public string FullName { get; set; }

		public string EmailAddress { get; set; }

		public bool IsDefault { get; set; }

		public ServerFile SignatureServerFile { get; set; }
	}
}
