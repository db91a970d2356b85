using PELDEBEX.Library.AutoCompleteTextbox;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// The addresses offered when an e-mail address is typed.
	/// </summary>
	public interface IEmailAddressCache
	{
		void Load();

		void Insert(string emailAddress, string name);

		void Insert(string memEmailAddresses);

		AutoCompleteEntryCollection Collection { get; }
	}
}
