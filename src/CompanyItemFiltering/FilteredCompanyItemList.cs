using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Access.Cache;

namespace CompanyItemFiltering
{
    /// <summary>
    /// A list that returns only companies of type <see cref="UserType.Owner"/> and <see cref="UserType.Shared"/>.
    /// </summary>
    internal class FilteredCompanyItemList : ItemList<CompanyItem>
    {
        /// <summary>
        /// Returns a new list, so changes to it never reach the base list; the order of the base
        /// list is kept and every other user type is dropped.
        /// </summary>
        public override System.Collections.Generic.IList<CompanyItem> GetAllItems()
        {
            return System.Linq.Enumerable.ToList(
                System.Linq.Enumerable.Where(base.GetAllItems(), e =>
                e.UserType == UserType.Owner
                || e.UserType == UserType.Shared
                ));
        }
    }
}
