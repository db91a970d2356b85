using System.Resources;

namespace PELDEBEX.Client.Language
{
	/// <summary>
	/// The client's texts in the user's language, by key.
	/// </summary>
	public static class LanguageService
	{
		private static readonly ResourceManager Strings =
			new ResourceManager("PELDEBEX.Client.Language.LanguageStrings", typeof(LanguageService).Assembly);

		/// <summary>
		/// The text for a key; the key itself when there is none.
		/// </summary>
		public static string GetString(string key)
		{
			return Strings.GetString(key) ?? key;
		}
	}
}
