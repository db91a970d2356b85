using PELDEBEX.ServerCluster.Server;

namespace PELDEBEX.Client.Access.Proxy
{
	/// <summary>
	/// The server's settings of the session user.
	/// </summary>
	public interface IServerSettingServer
	{
		/// <summary>
		/// The setting under that key; null when there is none.
		/// </summary>
		ServerSetting Get(string key);
	}
}
