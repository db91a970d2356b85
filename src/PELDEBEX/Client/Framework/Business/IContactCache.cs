using PELDEBEX.Library.AutoCompleteTextbox;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// The contact names offered when a first or last name is typed.
	/// </summary>
	public interface IContactCache
	{
		AutoCompleteEntryCollection FirstNameCollection { get; }

		AutoCompleteEntryCollection LastNameCollection { get; }

		AutoCompleteEntryCollection GetLastNameCollection(string firstName);

		void Load();
	}
}
