/*
 * Puts a role or a user into a tree node, showing its name as the node text and keying it by kind
 * and id together, so a role and a user sharing a Guid stay distinct nodes.
 */
using System;
using PELDEBEX.ServerCluster.Entity;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// A role or a user in the role tree; equal by kind and id.
	/// </summary>
	public class UserTreeItem : ItemTreeNode
	{
		public enum ItemType
		{
			Role,
			User
		}

		public UserTreeItem(RoleItem role)
		{
			Type = ItemType.Role;
			RoleItem = role;
			Text = role.Name;
		}

		public UserTreeItem(Role role) : this(new RoleItem(role))
		{
		}

		public UserTreeItem(UserItem user)
		{
			Type = ItemType.User;
			UserItem = user;
			Text = user.Name;
		}

		public UserTreeItem(UserShort user) : this(new UserItem(user))
		{
		}

		public ItemType Type { get; }

		public RoleItem RoleItem { get; }

		public UserItem UserItem { get; }

		/// <summary>
		/// A new Tuple on each call; Tuple equality compares its components, so two nodes with
		/// equal kind and id match.
		/// </summary>
		protected override object Key => new Tuple<ItemType, Guid>(Type, Type == ItemType.Role ? RoleItem.Id : UserItem.Id);

		public override object Clone()
		{
			// RoleItem.Clone is a memberwise copy, so the cloned role still shares the same Role
			// object.
			return CopyNodeTo(Type == ItemType.Role ? new UserTreeItem(RoleItem.Clone()) : new UserTreeItem((UserItem)UserItem.Clone()));
		}
	}
}
