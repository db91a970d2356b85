// Part of the stand-in for the PELDEBEX server (see InMemoryServer.cs).
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Server;

namespace Stubs.Server
{
    internal class ServerSettingServer : IServerSettingServer
    {
        private readonly InMemoryServer server;

        public ServerSettingServer(InMemoryServer server)
        {
            this.server = server;
        }

        public ServerSetting Get(string key)
        {
            return server.Settings.TryGetValue(InMemoryServer.SessionUserId, out var settings) && settings.TryGetValue(key, out var value)
                ? new ServerSetting { Key = key, Value = value }
                : null;
        }
    }
}
