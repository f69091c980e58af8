/*
 * Runs a catalog search: it walks every item of the provider once, keeps those in scope that pass
 * the keyword, browsability and template filters and are not already in Results, then sorts that
 * batch and appends it. OnSearch starts from empty Results, while OnRefresh keeps them so only new
 * matches are added. On the way it collects the scope's direct child folders and, with
 * IncludeFolders, hands them to the scope.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Providers.Helpers;

namespace Providers
{
    /// <summary>
    /// Searches the online catalog: the children of a WebItemFolder scope (all below it when
    /// Recursive), else every item.
    /// </summary>
    public class WebSearch : ThreadedSearch, ITemplateSearch
    {
        private readonly CyrofenContentSearchProvider m_provider;
        private readonly WebItemFolder m_scope;

        public WebSearch(CyrofenContentSearchProvider provider, ISearchFolder searchScope)
        {
            m_provider = provider;
            // A scope that is not a WebItemFolder becomes null, and IsInScope then accepts every
            // item.
            m_scope = searchScope as WebItemFolder;
        }

        public string TemplateType { get; set; }

        public string TemplateIndustry { get; set; }

        public override void OnSearch(object sender, DoWorkEventArgs e)
        {
            Results.Clear();
            Search();
        }

        /// <summary>
        /// Keeps the current results and adds those not yet found.
        /// </summary>
        public override void OnRefresh(object sender, DoWorkEventArgs e)
        {
            Search();
        }

        private void Search()
        {
            Progress = 0;
            if (m_provider.IsAvailable)
            {
                List<ISearchResultViewModel> found = new List<ISearchResultViewModel>();
                SearchList<ISearchFolder> subfolders = new SearchList<ISearchFolder>();
                foreach (WebItem item in m_provider.Items)
                {
                    // A cancel returns before anything is added and leaves Progress at 0.
                    if (CancellationPending)
                        return;
                    WebItemFolder parent = m_provider.GetParent(item);
                    if (parent == m_scope && item is WebItemFolder)
                        subfolders.Add((WebItemFolder)item);
                    // With MaxNumResultsToGet 10 the loop stops adding after 10 matches but keeps
                    // walking, so subfolders are still collected; the FindIndex check skips items
                    // a refresh already holds.
                    if ((MaxNumResultsToGet <= 0 || found.Count < MaxNumResultsToGet) && IsInScope(parent) && Matches(item) &&
                        Results.FindIndex(result => result.Model == item) == -1)
                    {
                        found.Add(new WebItemViewModel(m_provider, item));
                    }
                }
                // Only the new batch is sorted, so after a refresh the new matches follow the old
                // results.
                if (SortOrder != null)
                    found.Sort(SortOrder);
                foreach (ISearchResultViewModel result in found)
                {
                    if (CancellationPending)
                        return;
                    Results.Add(result);
                }
                if (m_scope != null && IncludeFolders)
                    m_scope.SetSubfolders(subfolders);
            }
            Progress = 100;
        }

        /// <summary>
        /// An item held by the scope, or below it when Recursive; every item without a scope.
        /// </summary>
        private bool IsInScope(WebItemFolder parent)
        {
            if (m_scope == null)
                return true;
            // With Recursive false the loop never runs and only direct children match; with it
            // true the walk climbs parents until it meets the scope or runs out at null.
            while (parent != null && parent != m_scope && Recursive)
                parent = m_provider.GetParent(parent);
            return parent == m_scope;
        }

        private bool Matches(WebItem item)
        {
            // Folders pass on IncludeFolders and keywords alone, never on the browsability, asset
            // or template filters.
            if (item is WebItemFolder)
                return IncludeFolders && MatchesKeywords(item.Title);
            return (item.IsBrowsable || IncludeNonBrowsable) && MatchesKeywords(item.Title) &&
                MatchesFilters(item.AssetType, () => m_provider.GetCachedMetaData(item.URI), TemplateType, TemplateIndustry);
        }
    }
}
