/*
 * Declares the client's view of users and roles. It covers the current user and its e-mail
 * addresses, lookups of users and roles by id, the users in a role, and level comparisons between
 * two users or two roles. It also covers updates to mail accounts, singly or as an UpdateBag.
 * Clone returns an IItemTree ordered by the given comparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Module;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// Users, roles and the login user's accounts.
	/// </summary>
	public interface IUserDB
	{
		IItemTree Clone(IComparer comparer);

		UserItem CurrentUser();

		IList<EmailAddressItem> CurrentUserAddressList();

		ServerFile GetOutlookSyncAccountSignature();

		UpdateBag<AccountBase> UpdateAccounts(UpdateBag<AccountBase> updates);

		AccountBase UpdateAccount(AccountBase account);

		RoleItem RoleFromUserId(Guid userId);

		UserItem UserFromUserId(Guid userId);

		IList<UserItem> ReadAll();

		UserItem[] UsersFromRoleId(Guid roleId);

		bool IfHigherUserLevel(Guid userId, Guid otherUserId);

		bool IfHigherRoleLevel(Guid roleId, Guid otherRoleId);

		void Load();

		IList<EmailAddressItem> GetEmailAddressListFromUserId(Guid userId);
	}
}
