using System.Collections.ObjectModel;

namespace PELDEBEX.Library.AutoCompleteTextbox;

/// <summary>
/// The suggestions of an autocomplete text box.
/// </summary>
public class AutoCompleteEntryCollection : Collection<AutoCompleteEntry>
{
}
