// Part of the stand-in for the PELDEBEX server (see InMemoryServer.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Module;

namespace Stubs.Server
{
    internal class AccountServer : IAccountServer
    {
        private readonly InMemoryServer server;

        public AccountServer(InMemoryServer server)
        {
            this.server = server;
        }

        public IList<AccountBase> LoadAll(bool includeDisabled) => LoadAll(InMemoryServer.SessionUserId, includeDisabled);

        public IList<AccountBase> LoadAll(Guid userId, bool includeDisabled)
        {
            return AccountsOf(userId).Where(a => a.Enabled || includeDisabled).Select(InMemoryServer.Copy).ToList();
        }

        public UpdateBag<AccountBase> Update(UpdateBag<AccountBase> updates)
        {
            foreach (var account in updates.ItemList)
            {
                Update(account);
            }
            return new UpdateBag<AccountBase> { ItemList = LoadAll(true) };
        }

        /// <summary>
        /// Stores the session user's account: a new one gets an id, a known one is replaced.
        /// </summary>
        public AccountBase Update(AccountBase account)
        {
            var accounts = AccountsOf(InMemoryServer.SessionUserId);
            var stored = InMemoryServer.Copy(account);
            if (stored.Id == Guid.Empty)
            {
                stored.Id = Guid.NewGuid();
            }
            accounts.RemoveAll(a => a.Id == stored.Id);
            accounts.Add(stored);
            return InMemoryServer.Copy(stored);
        }

        private List<AccountBase> AccountsOf(Guid userId)
        {
            if (!server.Accounts.TryGetValue(userId, out var accounts))
            {
                server.Accounts[userId] = accounts = new List<AccountBase>();
            }
            return accounts;
        }
    }
}
