using System;
using PELDEBEX.ServerCluster.Entity;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// A role as the role tree shows it.
	/// </summary>
	[Serializable]
	public class RoleItem
	{
		public RoleItem(Guid roleId)
		{
			Id = roleId;
		}

		public RoleItem(Role role) : this(role.Id)
		{
			Role = role;
		}

		public Guid Id { get; }

		public string Name => Role?.Name;

		public Role Role { get; }

		public RoleItem Clone()
		{
			return (RoleItem)MemberwiseClone();
		}
	}
}
