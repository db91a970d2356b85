using System;

namespace PELDEBEX.ServerCluster.Server
{
	/// <summary>
	/// A setting stored on the server; the value is XML.
	/// </summary>
	[Serializable]
	public class ServerSetting
	{
		public string Key { get; set; }

		public string Value { get; set; }
	}
}
