using System;
using System.Collections.Generic;

namespace PELDEBEX.ServerCluster.Module
{
	/// <summary>
	/// A set of items sent to the server to be stored, and the list it answers with.
	/// </summary>
	[Serializable]
	public class UpdateBag<T>
	{
		public IList<T> ItemList { get; set; } = new List<T>();
	}
}
