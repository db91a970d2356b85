using System;

namespace PELDEBEX.ServerCluster.Property
{
	/// <summary>
	/// One post address of an entity.
	/// </summary>
	[Serializable]
	public class PostAddress
	{
		public Guid Id { get; set; }

		public string Street { get; set; }

		public string City { get; set; }

		public bool IsDefault { get; set; }
	}
}
