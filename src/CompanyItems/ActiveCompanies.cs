using System.Collections.Generic;
using System.Linq;
using Indexing;
using PELDEBEX.Client.Framework.Business;

namespace CompanyItems
{
    /// <summary>
    /// Store that hides companies whose user type is neither Owner nor Shared from the full
    /// listing only.
    /// </summary>
    internal class ActiveCompanies : IndexedEntityStore<CompanyItem>
    {
        public override IList<CompanyItem> GetAllItems()
        {
            return base.GetAllItems().Where(e => e.UserType == UserType.Owner || e.UserType == UserType.Shared).ToList();
        }
    }
}
