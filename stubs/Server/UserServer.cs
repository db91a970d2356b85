// Part of the stand-in for the PELDEBEX server (see InMemoryServer.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Entity;

namespace Stubs.Server
{
    internal class UserServer : IUserServer
    {
        private readonly InMemoryServer server;

        public UserServer(InMemoryServer server)
        {
            this.server = server;
        }

        public IList<UserShort> ReadAll() => server.Users.Select(InMemoryServer.Copy).ToList();

        public UserShort UserFromUserId(Guid userId) => InMemoryServer.Copy(server.Users.FirstOrDefault(u => u.Id == userId));

        public UserShort UserFromContactId(Guid contactId) => InMemoryServer.Copy(server.Users.FirstOrDefault(u => u.ContactId == contactId));
    }
}
