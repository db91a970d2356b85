using System.Collections.Generic;
using PELDEBEX.ServerCluster.Entity;

namespace PELDEBEX.Client.Global
{
	/// <summary>
	/// Project settings of the running client session, set by the library's caller.
	/// </summary>
	public static class ProjectGlobal
	{
		public static IList<ProjectType> ProjectTypes { get; set; } = new List<ProjectType>();
	}
}
