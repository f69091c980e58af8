using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Collections.Specialized;
using System.Threading;
using System.Windows.Threading;
using Cyrofen.Utilities;
using Providers.Helpers;
using Cyrofen.Interop;
using System.Windows;

namespace Providers
{
    /// <summary>
    /// Hybrid search class.
    /// </summary>
    public class HybridSearch : ThreadedSearch, ITemplateSearch
    {
        private object m_ModifyingResultsLock = new object();

        /// <summary>
        /// Constructs the search.
        /// </summary>
        /// <param name="folder">The folder to search.</param>
        public HybridSearch(VirtualFolder folder, bool bSearching, Dispatcher uiThread)
        {
            //Keywords must be null instead of an empty string; otherwise, the user can not apply a filter later on.
            Keywords = null;

            // save the ui thread dispatcher object
            UIThread = uiThread;

            // Each subfolder is matched by provider identity; a folder for any other provider is
            // ignored, and a later matching subfolder replaces the earlier search without
            // unhooking its handlers.
            var localSearchProvider = SearchProviders.Instance.LocalSearchProvider;
            var onlineSearchProvider = SearchProviders.Instance.CyrofenContentSearchProvider;

            foreach (VirtualFolder subfolder in folder.Subfolders)
            {
                if (subfolder.BaseProvider == localSearchProvider)
                {
                    LocalSearch = localSearchProvider.NewSearch(subfolder.BaseFolder, bSearching);
                    LocalSearch.MultipleSearchFolders = subfolder.MultipleSearchFolders;

                    LocalSearch.ProgressChanged += OnProgressChanged;
                    LocalSearch.Results.CollectionChanged += OnSearchWorkerCollectionChanged;
                }
                else if ((subfolder.BaseProvider == onlineSearchProvider) && InternetMonitor.GetInstance().IsInternetConnected)
                {
                    OnlineSearch = onlineSearchProvider.NewSearch(subfolder.BaseFolder, bSearching);
                    //this is important: UserActionFilter should be different for online & local; so we do not use the base folder's UserActionFilter
                    OnlineSearch.UserActionFilter = subfolder.UserActionFilter;
                    //SearchFilter is needed for retrieving paid products
                    OnlineSearch.SearchFilter = subfolder.SearchFilter;

                    OnlineSearch.ProgressChanged += OnProgressChanged;
                    OnlineSearch.Results.CollectionChanged += OnSearchWorkerCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Handlers are detached so child searches stop calling into this disposed search; local
        /// change listening is turned off before the workers are reset.
        /// </summary>
        protected override void OnDispose()
        {
            if (OnlineSearch != null)
            {
                OnlineSearch.ProgressChanged -= OnProgressChanged;
                OnlineSearch.Results.CollectionChanged -= OnSearchWorkerCollectionChanged;
            }
            if (LocalSearch != null)
            {
                LocalSearch.ListenForChanges(false);
                LocalSearch.ProgressChanged -= OnProgressChanged;
                LocalSearch.Results.CollectionChanged -= OnSearchWorkerCollectionChanged;
                ResetSearchWorkers();
            }
        }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~HybridSearch()
        {

        }

        private void ResetSearchWorkers()
        {
            if (OnlineSearch != null)
            {
                OnlineSearch.Reset();
            }

            if (LocalSearch != null)
            {
                LocalSearch.Reset();               
            }
        }

        #region properties
        public ISearch OnlineSearch
        {
            get;
            set;
        }
        public ISearch LocalSearch
        {
            get;
            set;
        }

        public string TemplateType
        {
            get;
            set;
        }

        public string TemplateIndustry
        {
            get;
            set;
        }

        public SearchSource Sources
        {
            get;
            set;
        }
        #endregion
        /// <summary>
        /// calls OnSearch
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void OnSearch(object sender, DoWorkEventArgs e)
        {
            m_bIsRefreshing = false;
            Start();
        }

        /// <summary>
        /// calls OnRefresh
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void OnRefresh(object sender, DoWorkEventArgs e)
        {
            m_bIsRefreshing = true;
            Start();
        }
        private bool m_bIsRefreshing = false;

        /// <summary>
        /// Starts the hybrid search.
        /// </summary>
        private void Start()
        {
            try
            {
                // Returns without touching Results when tokens are missing, so an earlier result
                // list stays visible.
                if (CancellationPending)
                    return;

                // If no TokenList then don't search
                if (Tokens == null)
                    return;

                Progress = 0.0;
                // A refresh keeps existing results and relies on AddResult to replace duplicates
                // in place, avoiding a flash of an empty list.
                if (!m_bIsRefreshing)
                {
                    // clears the items all at once so that the UI can update itself
                    // only one collection changed event can be broadcased
                    UIThread.BeginInvoke(DispatcherPriority.ApplicationIdle, new SendOrPostCallback(param =>
                        {
                            lock (m_ModifyingResultsLock)
                            {
                                Results.Clear();
                            }
                        }), null);

                }
                // Online starts first; both run concurrently and their results interleave on the
                // UI thread.
                StartOnlineSearch();
                StartLocalSearch();

                UpdateProgress();
            }
            catch (Exception)
            {
            }

            // Runs even after a swallowed exception, so a cancelled search always resets its child
            // searches.
            if (CancellationPending)
            {
                ResetSearchWorkers();
            }

        }

        private void StartOnlineSearch()
        {
            if ((OnlineSearch == null) || !InternetMonitor.GetInstance().IsInternetConnected)
                return;

            if (CancellationPending)
                return;

            if (Sources == SearchSource.LocalOnly)
                return;

            // Clearing and stopping first prevents results from a previous query mixing into the
            // new one.
            OnlineSearch.Results.Clear();
            OnlineSearch.StopSearch();

            OnlineSearch.Recursive = Recursive;
            OnlineSearch.AssetFilterList = AssetFilterList;
            OnlineSearch.SubTypeFilterList = SubTypeFilterList;
            OnlineSearch.IncludeFolders = IncludeFolders;
            OnlineSearch.IncludeNonBrowsable = IncludeNonBrowsable;
            ((ITemplateSearch)OnlineSearch).TemplateType = TemplateType;
            ((ITemplateSearch)OnlineSearch).TemplateIndustry = TemplateIndustry;
            OnlineSearch.MaxNumResultsToGet = MaxNumResultsToGet;
            OnlineSearch.Keywords = Keywords;
            OnlineSearch.SortOrder = SortOrder;
            OnlineSearch.StartSearch(true);
        }

        private void StartLocalSearch()
        {
            if (LocalSearch == null)
                return;
            if (CancellationPending)
                return;

            if (Sources == SearchSource.OnlineOnly)
                return;

            LocalSearch.Results.Clear();
            LocalSearch.StopSearch();

            LocalSearch.Recursive = Recursive;
            LocalSearch.AssetFilterList = AssetFilterList;
            LocalSearch.SubTypeFilterList = SubTypeFilterList;
            LocalSearch.IncludeFolders = IncludeFolders;
            ((ITemplateSearch)LocalSearch).TemplateType = TemplateType;
            ((ITemplateSearch)LocalSearch).TemplateIndustry = TemplateIndustry;
            LocalSearch.MaxNumResultsToGet = MaxNumResultsToGet;
            LocalSearch.Keywords = Keywords;
            // Only the local search watches for changes; StopSearch and OnDispose turn this off
            // again.
            LocalSearch.ListenForChanges(true);
            LocalSearch.StartSearch(true);
        }

        public override bool StopSearch()
        {
            if (OnlineSearch != null)
            {
                OnlineSearch.StopSearch();
            }
            if (LocalSearch != null)
            {
                LocalSearch.ListenForChanges(false);
                LocalSearch.StopSearch();               
            }
            return base.StopSearch();
        }

        /// <summary>
        /// Receives notifications when a child search notifies CollectionChanged.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">Event arguments containing information about the event.</param>
        public void OnSearchWorkerCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    // copy a list
                    List<ISearchResultViewModel> newItems = new List<ISearchResultViewModel>();
                    foreach (ISearchResultViewModel newItem in e.NewItems)
                        newItems.Add(newItem);

                    SendOrPostCallback addNewItems = delegate(object param)
                                           {
                                               foreach (ISearchResultViewModel newItem in newItems)
                                               {
                                                   // Stops adding mid-batch once cancelled, leaving
                                                   // later items unadded.
                                                   if (CancellationPending)
                                                       return;

                                                   //*** inserting items from two searches alternately is for performance requirements
                                                   //AddResult does not clear the result list, so the alternate search results will not be interfered
                                                   AddResult(newItem);
                                               }
                                               // one time member only updates
                                               UpdateProgress();
                                           };

                    //reports changes to controls by the following calls at once
                    UIThread.BeginInvoke(DispatcherPriority.ApplicationIdle, addNewItems, null);
                }

            }
            catch (Exception)
            {
            }
        }


        private void UpdateProgress()
        {
            // Progress follows whichever searches are active; with both active it is the mean,
            // e.g. online 40 and local 80 give 60. With neither it reports 100 so the search reads
            // as complete.
            if (((OnlineSearch == null) || (Sources == SearchSource.LocalOnly)) && (LocalSearch != null))
            {
                Progress = LocalSearch.Progress;
            }
            else if ((OnlineSearch != null) && ((LocalSearch == null) || (Sources == SearchSource.OnlineOnly)))
            {
                Progress = OnlineSearch.Progress;
            }
            else if ((OnlineSearch != null) && (LocalSearch != null))
            {
                Progress = (OnlineSearch.Progress + LocalSearch.Progress) / 2.0;
            }
            else
            {
                Progress = 100;
            }
        }

        /// <summary>
        /// Receives notification when a child provider notifies ProgressChanged.
        /// </summary>
        /// <param name="sender">The object that is reporting the event.</param>
        /// <param name="e">Event arguments containing information about the event.</param>
        private void OnProgressChanged(object sender, EventArgs e)
        {
            if (CancellationPending)
                return;

            UpdateProgress();
        }

        /// <summary>
        /// Called on the UI thread; the lock guards against the queued Clear. Items with an empty
        /// UniqueID are never deduplicated and are always added.
        /// </summary>
        private void AddResult(ISearchResultViewModel result)
        {
            if (CancellationPending)
                return;

            lock (m_ModifyingResultsLock)
            {
                //first check if result is duplicated
                Guid itemUniqueID = result.Model.UniqueID;
                if (itemUniqueID != Guid.Empty)
                {                  

                    //because we want to remove the duplicated old one then add the new item, so we should do the following:
                    int itemIndex = Results.FindIndex(existingItem => ((existingItem != null) && (existingItem.Model.UniqueID == itemUniqueID)));

                    if (itemIndex != -1)
                    {
                        //there are Duplicated definitions
                        //Usually this situation occurs in the first round search, duplicated items are from the same online library.
                        //2013-12-04: this situation also occurs when the first round of search is done, including the backup contents

                        // Local/Cyrofen content before online version and
                        // local/Cyrofen content wins
                        FileSystemItemViewModel existingItemAsFsItem =
                                Results[itemIndex] as FileSystemItemViewModel;
                        //if the new item is a web item but existing is not:
                        if (existingItemAsFsItem != null)
                        {
                            WebItemViewModel newItemAsWebItem = result as WebItemViewModel;
                            if (newItemAsWebItem != null)
                            {
                                // makes sure to keep the webinfo
                                existingItemAsFsItem.ItemForSCI = newItemAsWebItem;
                            }
                            else
                            {
                                // if item is not web, keep the existing item without needing to modify
                            }
                            return;
                        }
                        else
                        {
                            //in this case the new item is fsitem

                            FileSystemItemViewModel newItemAsFsItem = result as FileSystemItemViewModel;
                            if (newItemAsFsItem != null)
                            {
                                // A local item replacing an online one keeps the online details;
                                // if the existing item is not a web item this sets null.
                                newItemAsFsItem.ItemForSCI = Results[itemIndex] as WebItemViewModel;
                           }

                           // The replaced item is removed before the add, so the local item moves
                           // to the end of the list rather than keeping the old position.
                           Results.RemoveAt(itemIndex);
                        }
                    }
                }

                // Checked again after a possible removal, so a cancel here can drop the old item
                // without adding the new one.
                if (CancellationPending)
                    return;

                Results.Add(result);
            }
        }

    }
}
