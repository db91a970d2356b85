using System;

namespace PELDEBEX.ServerCluster.Property
{
	/// <summary>
	/// One e-mail address of an entity.
	/// </summary>
	[Serializable]
	public class EmailAddress
	{
		public Guid Id { get; set; }

		public string Email { get; set; }

		public bool IsDefault { get; set; }
	}
}
