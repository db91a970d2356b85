using System;

namespace PELDEBEX.ServerCluster.Entity
{
	/// <summary>
	/// A user as the server lists it: its role and its own contact.
	/// </summary>
	[Serializable]
	public class UserShort
	{
		public Guid Id { get; set; }

		public string Name { get; set; }

		public Guid ContactId { get; set; }

		public Role Role { get; set; }

		public Guid RoleId => Role == null ? Guid.Empty : Role.Id;
	}
}
