/*
 * A mail account that adds only the IsBulkEmailAccount flag to AccountBase.
 */
using System;

namespace PELDEBEX.ServerCluster.Module
{
	[Serializable]
	public class EmailAccount : AccountBase
	{
		public bool IsBulkEmailAccount { get; set; }
	}
}
