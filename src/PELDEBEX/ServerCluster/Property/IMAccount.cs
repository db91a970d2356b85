using System;

namespace PELDEBEX.ServerCluster.Property
{
	/// <summary>
	/// Instant-messaging and social accounts of an entity.
	/// </summary>
	[Serializable]
	public class IMAccount
	{
		public string Skype { get; set; }

		public string Facebook { get; set; }

		public string LinkedIn { get; set; }

		public string Twitter { get; set; }
	}
}
