using System;

namespace PELDEBEX.ServerCluster.Module
{
	/// <summary>
	/// A file kept by the server, with the path of its local copy.
	/// </summary>
	[Serializable]
	public class ServerFile
	{
		public string FileFullPath { get; set; }
	}
}
