/*
 * Defines a search that a caller configures through its properties, starts with StartSearch and
 * reads through Results, Progress and ProgressChanged; it is IDisposable, so its owner disposes
 * it.
 */
using System;
using System.Collections.Generic;

namespace Providers
{
    /// <summary>
    /// A search that runs in the background and fills Results.
    /// </summary>
    public interface ISearch : IDisposable
    {
        event EventHandler ProgressChanged;

        SearchList<ISearchResultViewModel> Results { get; }

        /// <summary>
        /// From 0 to 100.
        /// </summary>
        double Progress { get; }

        bool Running { get; }

        string Keywords { get; set; }

        bool Recursive { get; set; }

        bool IncludeFolders { get; set; }

        bool IncludeNonBrowsable { get; set; }

        /// <summary>
        /// In WebSearch, zero or less means no limit.
        /// </summary>
        int MaxNumResultsToGet { get; set; }

        List<AssetType> AssetFilterList { get; set; }

        /// <summary>
        /// Matched against CachedMetaData.AssetSubType.
        /// </summary>
        List<string> SubTypeFilterList { get; set; }

        /// <summary>
        /// WebSearch sorts each batch of new matches with this before adding it, and null keeps the
        /// provider's order.
        /// </summary>
        IComparer<ISearchResultViewModel> SortOrder { get; set; }

        List<ISearchFolder> MultipleSearchFolders { get; set; }

        string UserActionFilter { get; set; }

        string SearchFilter { get; set; }

        void StartSearch(bool bNewSearch);

        bool StopSearch();

        void Reset();

        void ListenForChanges(bool bListen);
    }
}
