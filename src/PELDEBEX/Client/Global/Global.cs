using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Module;

namespace PELDEBEX.Client.Global
{
	/// <summary>
	/// Values of the running client session, set by the library's caller.
	/// </summary>
	public static class Global
	{
		public static Guid LoginUserId { get; set; }

		public static IList<AccountBase> Accounts { get; set; }

		/// <summary>
		/// Log file of the e-mail addresses used most recently.
		/// </summary>
		public static string MRUEmailAddressesPath { get; set; }

		/// <summary>
		/// Log file of the e-mail addresses typed in that no contact has.
		/// </summary>
		public static string ExternalEmailAddressesPath { get; set; }
	}
}
