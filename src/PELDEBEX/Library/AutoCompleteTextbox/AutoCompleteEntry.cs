using System;

namespace PELDEBEX.Library.AutoCompleteTextbox
{
	/// <summary>
	/// One suggestion of an autocomplete text box: what it shows, the strings typed text is matched
	/// against, and when it was last used.
	/// </summary>
	public class AutoCompleteEntry
	{
		public AutoCompleteEntry(DateTime timestamp, string displayName, params string[] matchStrings)
		{
			Timestamp = timestamp;
			DisplayName = displayName;
			MatchStrings = matchStrings;
		}

		public DateTime Timestamp { get; set; }

		public string DisplayName { get; }

		public string[] MatchStrings { get; set; }

		public override string ToString()
		{
			return DisplayName;
		}
	}
}
