using System.Collections.Generic;
using System.Linq;
using Indexing;
using PELDEBEX.Client.Framework.Business;

namespace ContactItems
{
    /// <summary>
    /// Store that hides contacts whose user type is neither Owner nor Shared from the full
    /// listing only.
    /// </summary>
    internal class ActiveContacts : IndexedEntityStore<ContactItem>
    {
        public override IList<ContactItem> GetAllItems()
        {
            return base.GetAllItems().Where(e => e.UserType == UserType.Owner || e.UserType == UserType.Shared).ToList();
        }
    }
}
