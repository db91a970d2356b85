using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Module;

namespace PELDEBEX.Client.Access.Proxy
{
	/// <summary>
	/// The server's mail accounts.
	/// </summary>
	public interface IAccountServer
	{
		/// <summary>
		/// The session user's accounts.
		/// </summary>
		IList<AccountBase> LoadAll(bool includeDisabled);

		IList<AccountBase> LoadAll(Guid userId, bool includeDisabled);

		/// <summary>
		/// Stores the accounts and answers with all of the session user's accounts.
		/// </summary>
		UpdateBag<AccountBase> Update(UpdateBag<AccountBase> updates);

		AccountBase Update(AccountBase account);
	}
}
