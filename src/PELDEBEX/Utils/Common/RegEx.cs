using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PELDEBEX.Utils.Common
{
	/// <summary>
	/// Patterns the client looks for in text.
	/// </summary>
	public static class RegEx
	{
		private static readonly Regex EmailAddress = new Regex(@"[\w.%+-]+@[\w-]+(\.[\w-]+)+", RegexOptions.Compiled);

		/// <summary>
		/// Every e-mail address in the text, in the order they stand.
		/// </summary>
		public static IList<string> findEmailAddresses(string text)
		{
			return EmailAddress.Matches(text ?? string.Empty).Cast<Match>().Select(m => m.Value).ToList();
		}
	}
}
