using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Business.Cache;

namespace CompanyItemFiltering
{
    /// <summary>
    /// A list that returns only companies of type <see cref="UserType.Company"/> and <see cref="UserType.Regional"/>.
    /// </summary>
    internal class FilteredCompanyItemList : ItemListBase<CompanyItem>
    {
        /// <summary>
        /// Returns a new list, so changes to it never reach the base list; the order of the base
        /// list is kept and every other user type is dropped.
        /// </summary>
        public override System.Collections.Generic.IList<CompanyItem> GetAllItems()
        {
            var original = base.GetAllItems();

            return System.Linq.Enumerable.ToList(
                System.Linq.Enumerable.Where(original, e =>
                e.UserType == UserType.Company
                || e.UserType == UserType.Regional
                ));
        }
    }
}
