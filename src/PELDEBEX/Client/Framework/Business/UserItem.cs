/*
 * Wraps a user as an EntityItem keyed by the user id; the UserShort constructor copies name,
 * contact id and role, while the id-only constructor leaves them unset.
 */
using System;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Framework.Business
{
	[Serializable]
	public class UserItem : EntityItem
	{
		public UserItem(Guid userId) : base(userId)
		{
		}

		public UserItem(UserShort user) : base(user.Id)
		{
			UserName = user.Name;
			ContactId = user.ContactId;
			Role = user.Role;
		}

		public string UserName { get; set; }

		/// <summary>
		/// Null for an item built from an id alone, since UserName is then never set.
		/// </summary>
		public override string Name => UserName;

		public override EntityType EntityType => EntityType.User;

		public Guid ContactId { get; set; }

		public Role Role { get; set; }
	}
}
