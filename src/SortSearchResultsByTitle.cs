using System.Collections.Generic;
namespace Providers
{
    public class SortSearchResultsByTitle : IComparer<ISearchResultViewModel>
    {
        public int Compare(ISearchResultViewModel item1, ISearchResultViewModel item2)
        {
            // Case-insensitive title order; null items are not handled here.
            return string.Compare(item1.Title,item2.Title, true);
        }
    }
}
