using Cyrofen.Utilities;
using Providers.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using IO = System.IO;
using System.Threading.Tasks;
using System.Collections.Specialized;

namespace Providers
{
    /// <summary>
    /// Presents one result list built from the provider's shared local and online searches. Each
    /// candidate is filtered by category, format version and file existence, duplicates are removed
    /// by URI and by provider item id, and the list is sorted by title once both workers have
    /// finished.
    /// </summary>
    public class TemplateSearch : ThreadedSearch, ITemplateSearch
    {
        private TemplateProvider m_Provider;
        private string m_TemplateIndustry;
        private string m_TemplateType;
        private SearchSource m_Sources;
        private bool m_bIsRefreshing = false;
        private bool m_bSortRequired = false;
        /// <summary>
        /// Guards Results against the search thread and the background tasks from
        /// UpdateResultsInBackground, which may add items at the same time.
        /// </summary>
        private object m_ModifyingResultsLock = new Object();
        /// <summary>
        /// These locks are static, so configuring the shared worker searches is serialised across
        /// all TemplateSearch instances.
        /// </summary>
        private static Object m_StartOnlineSearchLock = new Object();
        private static Object m_StartLocalSearchLock = new Object();
        private static int m_NumActiveSearches = 0;
        private bool m_bInitSearch = false;
        private bool m_bMyTemplates = false;
        /// <summary>
        /// A category value meaning local "My Templates". It disables category filtering and online
        /// results.
        /// </summary>
        private const String kFilterMyTemplates = "3c547205-445f-2386-4200-e3367df78127";
        private static SortSearchResultsByTitle m_SortComparer = new SortSearchResultsByTitle();

        #region Constructor
        /// <summary>
        /// Constructs the template search
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="searchScope"></param>
        public TemplateSearch(TemplateProvider provider, ISearchFolder searchScope)
            : base()
        {
            Keywords = null;
            TemplateIndustry = null;
            TemplateType = null;
            Sources = SearchSource.LocalAndOnline;
            m_Provider = provider;


            // The handlers added here must match those removed in OnDispose. Otherwise the shared
            // worker searches keep this instance alive and keep calling it.
            if (m_Provider.OnlineSearch != null)
            {
                m_Provider.OnlineSearch.ProgressChanged += OnProgressChanged;
                m_Provider.OnlineSearch.Results.CollectionChanged += OnSearchWorkerCollectionChanged;

                (m_Provider.CyrofenContentProvider as SearchDataSource).PropertyChanged += OnOnlineCategoryCacheChanged;
            }
            m_Provider.LocalSearch.ProgressChanged += OnProgressChanged;
            m_Provider.LocalSearch.Results.CollectionChanged += OnSearchWorkerCollectionChanged;
            // Resetting at construction and at disposal keeps an earlier run of the shared workers
            // from feeding into a new search.
            ResetSearchWorkers();
        }
        #endregion

        #region Dispose
        protected override void OnDispose()
        {
            if (m_Provider.OnlineSearch != null)
            {
                m_Provider.OnlineSearch.ProgressChanged -= OnProgressChanged;
                m_Provider.OnlineSearch.Results.CollectionChanged -= OnSearchWorkerCollectionChanged;

                (m_Provider.CyrofenContentProvider as SearchDataSource).PropertyChanged -= OnOnlineCategoryCacheChanged;
            }
            m_Provider.LocalSearch.ProgressChanged -= OnProgressChanged;
            m_Provider.LocalSearch.Results.CollectionChanged -= OnSearchWorkerCollectionChanged;

            ResetSearchWorkers();
        }

        private void ResetSearchWorkers()
        {
            if (m_Provider.OnlineSearch != null)
            {
                m_Provider.OnlineSearch.Reset();
            }
            m_Provider.LocalSearch.Reset();
        }
        #endregion

        /// <summary>
        /// Gets or sets the template industry to limit search results to
        /// </summary>
        public string TemplateIndustry { get => m_TemplateIndustry; set => m_TemplateIndustry = value; }

        /// <summary>
        /// Gets or sets the template type to limit search results to
        /// </summary>
        public string TemplateType { get => m_TemplateType; set => m_TemplateType = value; }

        /// <summary>
        /// Manages the search sources property
        /// </summary>
        #region ManageProperties
        public SearchSource Sources { get => m_Sources; set => m_Sources = value; }
#endregion

#region Search or Refresh
        /// <summary>
        /// Starts a new search
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void OnSearch(object sender, DoWorkEventArgs e)
        {
            // A refresh keeps the current Results and only adds to them. A new search clears them
            // first.
            m_bIsRefreshing = false;
            Start();
        }

        /// <summary>
        /// Refreshes current search
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void OnRefresh(object sender, DoWorkEventArgs e)
        {
            m_bIsRefreshing = true;
            Start();
        }

        /// <summary>
        /// Starts a new search
        /// </summary>
        private void Start()
        {
            try
            {
                if (CancellationPending)
                    return;
                // Without tokens nothing runs, and Progress and Results are left untouched.
                if (Tokens == null)
                    return;
                m_NumActiveSearches++;

                m_bSortRequired = false;

                Progress = 0;
                if (!m_bIsRefreshing)
                {
                    lock (m_ModifyingResultsLock)
                    {
                        Results.Clear();
                    }
                }

                // Workers are started before results are collected. GetOnlineSearchResults skips
                // the online results while that worker is still running, and those results arrive
                // later through OnSearchWorkerCollectionChanged.
                if (InitSearch())
                {
                    StartOnlineSearch();
                    StartLocalSearch();

                    GetLocalSearchResults();
                    GetOnlineSearchResults();

                    // Sorting is done here only when neither worker is running. Otherwise items
                    // keep arriving, and UpdateProgress sorts once both are done.
                    if (m_bSortRequired && !CancellationPending &&
                        (!m_Provider.LocalSearch.Running) &&
                        (m_Provider.OnlineSearch == null || (!m_Provider.OnlineSearch.Running)))
                    {
                        lock (m_ModifyingResultsLock)
                        {
                            Results.Sort(m_SortComparer);
                            m_bSortRequired = false;
                        }
                    }
                }
                else
                {
                    // An invalid or missing filter finishes at once with 100% and no results.
                    Progress = 100;
                }
            }
            catch (Exception ) { }

            // Resetting the shared workers on cancel stops an abandoned search from finishing
            // against stale keywords.
            if (CancellationPending)
            {
                ResetSearchWorkers();
            }

            m_NumActiveSearches--;
        }

        /// <summary>
        /// Decide if the search should start
        /// </summary>
        /// <returns>True if the search criteria is valid</returns>
        private bool InitSearch()
        {
            // Cleared first so that worker events are ignored while a search is being validated.
            // OnSearchWorkerCollectionChanged, UpdateProgress and OnProgressChanged all check this
            // flag.
            m_bInitSearch = false;

            // A search needs either a type or an industry. When both are null, it returns false.
            if (TemplateType != null || TemplateIndustry != null)
            {
                // A non-empty type takes priority over the industry. The industry is only used
                // when the type is null or empty.
                bool bTemplateTypeSearch = TemplateType != null && TemplateType != "";
                String templateFilter = (bTemplateTypeSearch) ? TemplateType : TemplateIndustry;
                m_bMyTemplates = (templateFilter == kFilterMyTemplates);

                if (!m_bMyTemplates)
                {
                    // New search window will remove invalid template filters until Templates Search content 
                    // has finished initializing so this check is only for Legacy search.
                    if (( bTemplateTypeSearch && (!m_Provider.GetTemplateTypes().Exists(existingItem => existingItem == TemplateType))) ||
                        (!bTemplateTypeSearch && (!m_Provider.GetTemplateIndustries().Exists(existingItem => existingItem == TemplateIndustry))))
                    {
                        return false;
                    }
                }
                else if (Sources == SearchSource.OnlineOnly)
                { // My Templates folder is for local templates only
                    return false;
                }

                m_bInitSearch = true;
            }

            return m_bInitSearch;
        }

        /// <summary>
        /// Starts the online search for template.  This does nothing if the online content provider is not present
        /// </summary>
        private void StartOnlineSearch()
        {
            if (m_Provider.CyrofenContentProvider == null)
            {
                return;
            }

            if (CancellationPending)
                return;

            // My Templates never has online results, so the online worker is left as it is.
            if (Sources == SearchSource.LocalOnly || m_bMyTemplates)
                return;

            //Wild card search is handled differently so do
            //not run the online search as there is no point
            if (Keywords == "*.*")
            {
                return;
            }

            // acquire startup lock so that only 1 thread is doing this.
            lock (m_StartOnlineSearchLock)
            {
                //Create new search if the keywords are different
                //If they keywords are the same then we let it continue
                if (m_Provider.OnlineSearch.Keywords != Keywords && !CancellationPending)
                {
                    m_Provider.OnlineSearch.Results.Clear();
                    m_Provider.OnlineSearch.StopSearch();
                    m_Provider.OnlineSearch.Reset();
                    m_Provider.OnlineSearch.IncludeFolders = false;
                    m_Provider.OnlineSearch.IncludeNonBrowsable = true;
                    m_Provider.OnlineSearch.Recursive = true;
                    m_Provider.OnlineSearch.MaxNumResultsToGet = 5000; // This is the maximum supported by the online service - other clients apply no limit, which is equivalent
                    m_Provider.OnlineSearch.Keywords = Keywords;
                    m_Provider.OnlineSearch.TemplateType = null; //Online search dialog box has no support of template filters, they are handle separate synchronously
                    m_Provider.OnlineSearch.TemplateIndustry = null; //Online search dialog box has no support of template filters, they are handle separate

                    m_Provider.OnlineSearch.StartSearch(true);
                }
            }
        }

        /// <summary>
        /// Starts the local content search
        /// </summary>
        private void StartLocalSearch()
        {
            if (CancellationPending)
                return;

            if (Sources == SearchSource.OnlineOnly)
                return;

            // acquire startup lock so that only 1 thread is doing this.
            lock (m_StartLocalSearchLock)
            {
            // Same rule as the online worker. The local worker runs unfiltered with unchanged
            // keywords, and this class does the filtering.
            if (m_Provider.LocalSearch.Keywords != Keywords && !CancellationPending)
            {
                m_Provider.LocalSearch.Results.Clear();
                m_Provider.LocalSearch.StopSearch();
                    m_Provider.LocalSearch.IncludeFolders = false;
                m_Provider.LocalSearch.Recursive = true;
                    m_Provider.LocalSearch.MaxNumResultsToGet = 5000; // make consistent with the online search
                m_Provider.LocalSearch.Keywords = Keywords;
                    m_Provider.LocalSearch.TemplateType = null; //handled by this class - so don't let others process the filtering
                    m_Provider.LocalSearch.TemplateIndustry = null; //handled by this class - so don't let others process the filtering
                    m_Provider.LocalSearch.ListenForChanges(true); // make sure My Templates always has updated results

                    m_Provider.LocalSearch.StartSearch(true);
                }
            }
        }

        /// <summary>
        /// Publishes results from the local search
        /// </summary>
        private void GetLocalSearchResults()
        {
            if (CancellationPending)
                return;

            if (Sources == SearchSource.OnlineOnly)
                return;

            // Takes whatever the local worker has so far. Later additions come through
            // OnSearchWorkerCollectionChanged.
            foreach (ISearchResultViewModel result in m_Provider.LocalSearch.Results)
            {
                if (CancellationPending)
                    return;
                AddResult(result);
            }
            UpdateProgress();
        }

        /// <summary>
        /// Publishes results from the online search.  If the search end is *.* then it publishes results from the 
        /// online folder cache
        /// </summary>
        private void GetOnlineSearchResults()
        {
            if (m_Provider.CyrofenContentProvider == null)
            {
                return;
            }

            if (CancellationPending)
                return;

            if (Sources == SearchSource.LocalOnly)
                return;

            if (m_bMyTemplates) // then no online results possible
                return;

            if (Keywords == "*.*")
            {
                GetOnlineCategoryCachedResults();
            }
            else
            {
                // Results from a running online worker are not collected here. They arrive through
                // collection-change events as the worker adds them.
                if (m_Provider.OnlineSearch.Running)
                    return;
                foreach (ISearchResultViewModel result in m_Provider.OnlineSearch.Results)
                {
                    if (CancellationPending)
                        return;
                    AddResult(result);
                }
                UpdateProgress();
            }
        }

        /// <summary>
        /// Updates the contents of the group the collection with the search results from the cache 
        /// </summary>
        private void GetOnlineCategoryCachedResults()
        {
            try
            {
                if (CancellationPending)
                    return;

                SearchList<ISearchResultViewModel> list = null;
                if (m_Provider.CyrofenContentProvider.IsAvailable)
                {
                    if (m_Provider.CyrofenContentProvider.CategoryDictionary == null)
                    {
                        return;
                    }
                    //Check if the category is in the dictionary
                    //if so Figure out what the category we are searching for online is from TemplateType and TemplateIndustry
                    //Get the corresponding dictionary and add it to the search results
                    String keyString = (TemplateType != null && TemplateType != "") ? TemplateType : TemplateIndustry;
                    // The key follows the same rule as InitSearch, with a non-empty type preferred
                    // over the industry.
                    m_Provider.CyrofenContentProvider.CategoryDictionary.TryGetValue(keyString, out list);
                    if (list != null)
                    {
                        // The cached list is copied while it is locked and then processed on a
                        // task, so the lock is not held while results are added.
                        lock (list)
                        {
                            List<ISearchResultViewModel> listToProcessByTask = new List<ISearchResultViewModel>();
                            foreach (ISearchResultViewModel item in list)
                            {
                                listToProcessByTask.Add(item);
                            }
                            UpdateResultsInBackground(listToProcessByTask);
                        }
                    }
                }
                UpdateProgress();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Interested with handling the event where the OnlineCategory dictionary was changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnOnlineCategoryCacheChanged(Object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (Sources == SearchSource.LocalOnly)
                    return;

                // Only a "*.*" search reads from the category cache. Other keywords get online
                // results from the online worker.
                if (e.PropertyName == "CategoryDictionary")
                {
                    // we are only concerned with this if the search text is "*.*" - otherwise the online search engine supplies
                    // these added results
                    if (Keywords == "*.*")
                    {
                        GetOnlineCategoryCachedResults();
                    }
                }
                else if (e.PropertyName == "CategoryCacheProgress")
                {
                    UpdateProgress();
                }
            }
            catch (Exception) { }
        }
        #endregion

        #region Handling Search Collection Changed
        /// <summary>
        /// Notified when the underlying search worker collection
        /// has changed 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnSearchWorkerCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            //If we have cleared the result queue then we know
            //that this is a new search and we should ignore these updates
            if (m_bInitSearch == false)
            {
                return;
            }

            try
            {
                // Only additions are passed on. Removes and resets on the worker lists leave
                // Results unchanged.
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    List<ISearchResultViewModel> listToProcessByTask = new List<ISearchResultViewModel>();
                    foreach (ISearchResultViewModel item in e.NewItems)
                    {
                        listToProcessByTask.Add(item);
                    }
                    UpdateResultsInBackground(listToProcessByTask);
                }
            }
            catch (Exception ) { }
        }
#endregion

        /// <summary>
        /// Each call adds its items on a new task. Batches may therefore be added in any order, and
        /// AddResult's lock keeps Results consistent.
        /// </summary>
        private void UpdateResultsInBackground(List<ISearchResultViewModel> listToProcessByTask)
        {
            // spawn a task to update the sorted list
            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        if (CancellationPending)
                            return;
                        foreach (ISearchResultViewModel item in listToProcessByTask)
                        {
                            // A failed item does not lose the rest of the batch.
                            try
                            {
                                AddResult(item);
                            }
                            catch (Exception ) { }
                        }
                        UpdateProgress();
                    }
                    catch (Exception ) { }
                }
                );
        }

        /// <summary>
        /// Updates the search progress value
        /// </summary>
        private void UpdateProgress()
        {
            //Corner case where cancelled and busy on updating the progress
            if (m_bInitSearch == false)
                return;

            if (Sources == SearchSource.LocalOnly || m_bMyTemplates)
            {
                Progress = m_Provider.LocalSearch.Progress;
            }
            else
            {
                // Online counts as 100% when there is no online provider. For "*.*" the category
                // cache progress is used. Local and online are averaged with equal weight, so
                // online 100 and local 40 give 70.
                double online = 100;
                if (m_Provider.CyrofenContentProvider != null && m_Provider.OnlineSearch != null)
                {
                    online = (Keywords == "*.*" ? m_Provider.CyrofenContentProvider.CategoryCacheProgress : m_Provider.OnlineSearch.Progress);
                }
                if (Sources == SearchSource.OnlineOnly)
                {
                    Progress = online;
                }
                else
                {
                    Progress = (online + m_Provider.LocalSearch.Progress) / 2;
                }
            }

            // Once both workers are done the results are sorted; a batch added later sorts them
            // again when it updates the progress.
            if (Progress == 100 && m_bSortRequired && !CancellationPending)
            {
                lock (m_ModifyingResultsLock)
                {
                    Results.Sort(m_SortComparer);
                    m_bSortRequired = false;
                }
            }
        }

        /// <summary>
        /// Handles prosses changed on either the local or online search
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProgressChanged(Object sender, EventArgs e)
        {
            //check if we are doing a search 
            if (m_bInitSearch == false)
                return;
            //If we are busy moving new results into the active result queue
            //then we want to skip the progress update until that is completed
            //since any progress change will trigger an update of the View and 
            //we should wait until the new item has been added to the active
            //search queue before updating the view
            if (CancellationPending)
                return;
            UpdateProgress();
        }

        /// <summary>
        /// Adds search result to the current result viewmodel
        /// </summary>
        /// <param name="result">The result to add</param>
        private void AddResult(ISearchResultViewModel result)
        {
            // Quick out if out-of-scope
            if (m_bMyTemplates && result.URI.StartsWith(Cyrofen.Utilities.AppBoxInfo.GetInstance().AppInstalledContentDir, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            //Check if we already have this item - if so, return
            //Windows file system does not respect case or UNC formatting in URI in FindSame() - CompareUri() can be used on individual items if needed
            lock (m_ModifyingResultsLock)
            {
                if (Results.FindIndex(existingItem => (existingItem != null) && (existingItem.URI == result.URI)) != -1)
                {
                    return;
                }
            }

            // A result with no cached metadata is never shown, because the format version and
            // categories cannot be checked without it.
            CachedMetaData foundTemplateMetaData = m_Provider.GetCachedMetaData(result.URI);
            if (foundTemplateMetaData == null)
            {
                return;
            }

            //Check if the file format version < our determined value
            if (foundTemplateMetaData.CoreVersion > m_Provider.FileFormatVersionSupported)
            {
                return;
            }

            // No cached meta data exists for an asset that doesn't exist!
            if (result is FileSystemItemViewModel
                && !IO.File.Exists(result.URI))
            {
                return;
            }

            if (!m_bMyTemplates)
            {
                //check the filters pertaining to the filtering
                // As in InitSearch, a non-empty type takes priority over the industry.
                bool bTemplateIndustrySearch = TemplateType == null || TemplateType == "";

                //Filter by industry if the Template the Industry is the one that is we are interested in
                if (bTemplateIndustrySearch && foundTemplateMetaData.Template_Industry != TemplateIndustry)
                {
                    return;
                }

                //Filter by type if the template is set to the desired template type
                if (!bTemplateIndustrySearch && foundTemplateMetaData.Template_Type != TemplateType)
                {
                    return;
                }
            }

            if (CancellationPending)
                return;

            //Doing a lock because we might have 2 threads concurrently accessing
            //this piece if it is at startup when we are recieving alot of 
            //events
            lock (m_ModifyingResultsLock)
            {
                //Check if there is a result in our current queue which matches the provider item id
                //of our part result.  Provider item id's are only meant to be unique for the provider
                //and therefore are not a global id
                string providerItemID = result.Model.ProviderItemID;

                // Two results with the same provider item id are one template. Only the preferred
                // copy is kept: the higher CoreVersion wins, and when versions are equal the
                // choice falls to the checks below.
                int index = Results.FindIndex(existingItem =>
                    (existingItem != null) && (existingItem.Model.ProviderItemID == providerItemID));
                if (index != -1)
                {
                    CachedMetaData currentAddedTemplateMetaData = m_Provider.GetCachedMetaData(Results[index].URI);
                    if (currentAddedTemplateMetaData == null)
                    {
                        return;
                    }

                    //Templates in the cache store our preferred version of a template
                    //so do not add the result if the provider item id is already in the active results
                    //if we are choosing to based it on fileformatversion then use this
                    if (currentAddedTemplateMetaData.CoreVersion > foundTemplateMetaData.CoreVersion)
                    {
                        return;
                    }
                    else if (currentAddedTemplateMetaData.CoreVersion == foundTemplateMetaData.CoreVersion)
                    {
                        // Each flag is true for a FileSystemItemViewModel. An item already in the
                        // list is kept over a new item that is not a FileSystemItemViewModel. When
                        // both are FileSystemItemViewModel, the newer last-write time wins, and
                        // the existing item wins a tie.
                        bool bCurResultIsLocal = result is FileSystemItemViewModel;
                        bool bAddedResultIsLocal = Results[index] is FileSystemItemViewModel;

                        if (bAddedResultIsLocal && !bCurResultIsLocal)
                        {
                            return; // the file system item already added is kept
                        }
                        else if (bCurResultIsLocal == bAddedResultIsLocal)
                        {
                            // both offline or both online
                            if ((bCurResultIsLocal) && (IO.File.GetLastWriteTime(Results[index].URI) >= IO.File.GetLastWriteTime(result.URI)))
                            {
                                return; // silly, but this is what they do in the smart gallery
                            }
                        }
                    }

                    //At this point the item queue we have 2 items in the 
                    //queue which will be returned as the active search
                    //results that have the same providerItem id but 
                    //one has a higher file format version since this can be
                    //updated
                    Results.RemoveAt(index);
                }

                if (CancellationPending)
                    return;


                Results.Add(result);
                // The list is sorted in Start when both workers are idle, else in UpdateProgress
                // once they are done.
                m_bSortRequired = true;
            }
        }
    }
}
