using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;

namespace Providers.Helpers
{
    /// <summary>
    /// The base of every search: a BackgroundWorker runs OnSearch for a new search and OnRefresh
    /// for a refresh. Starting while a run is going cancels that run and waits for its DoWork to
    /// end; RunWorkerCompleted is never waited on, since it is posted to the caller's
    /// SynchronizationContext.
    /// </summary>
    public abstract class ThreadedSearch : ISearch
    {
        private readonly object m_startLock = new object();
        private readonly ManualResetEvent m_workDone = new ManualResetEvent(true);
        private BackgroundWorker m_worker;
        private double m_progress;

        public event EventHandler ProgressChanged;

        /// <summary>
        /// The UI thread's dispatcher, for searches that update their results there.
        /// </summary>
        public Dispatcher UIThread { get; set; }

        public SearchList<ISearchResultViewModel> Results { get; } = new SearchList<ISearchResultViewModel>();

        public string Keywords { get; set; }

        /// <summary>
        /// Keywords split on white space; null when Keywords is null.
        /// </summary>
        protected string[] Tokens
        {
            get { return Keywords == null ? null : Keywords.Split((char[])null, StringSplitOptions.RemoveEmptyEntries); }
        }

        protected bool CancellationPending
        {
            get
            {
                BackgroundWorker worker = m_worker;
                return worker != null && worker.CancellationPending;
            }
        }

        public double Progress
        {
            get { return m_progress; }
            protected set
            {
                if (m_progress != value)
                {
                    m_progress = value;
                    ProgressChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// True from StartSearch until that run's DoWork has ended.
        /// </summary>
        public bool Running { get; private set; }

        public bool Recursive { get; set; }

        public bool IncludeFolders { get; set; }

        public bool IncludeNonBrowsable { get; set; }

        public int MaxNumResultsToGet { get; set; }

        public List<AssetType> AssetFilterList { get; set; }

        public List<string> SubTypeFilterList { get; set; }

        public IComparer<ISearchResultViewModel> SortOrder { get; set; }

        public List<ISearchFolder> MultipleSearchFolders { get; set; }

        public string UserActionFilter { get; set; }

        public string SearchFilter { get; set; }

        public abstract void OnSearch(object sender, DoWorkEventArgs e);

        public abstract void OnRefresh(object sender, DoWorkEventArgs e);

        public void StartSearch(bool bNewSearch)
        {
            lock (m_startLock)
            {
                m_worker?.CancelAsync();
                m_workDone.WaitOne();
                m_workDone.Reset();
                Running = true;

                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += (sender, e) =>
                {
                    try
                    {
                        if (bNewSearch)
                            OnSearch(sender, e);
                        else
                            OnRefresh(sender, e);
                    }
                    finally
                    {
                        Running = false;
                        m_workDone.Set();
                    }
                };
                m_worker = worker;
                worker.RunWorkerAsync();
            }
        }

        public virtual bool StopSearch()
        {
            m_worker?.CancelAsync();
            return true;
        }

        /// <summary>
        /// Stops the search and clears Keywords, so the next search with the same keywords runs
        /// again, Results and Progress.
        /// </summary>
        public void Reset()
        {
            StopSearch();
            Keywords = null;
            Results.Clear();
            Progress = 0;
        }

        /// <summary>
        /// Every token is in the text, ignoring case; * and *.* match all. False without Keywords.
        /// </summary>
        protected bool MatchesKeywords(string text)
        {
            string[] tokens = Tokens;
            if (tokens == null)
                return false;
            foreach (string token in tokens)
            {
                if (token != "*" && token != "*.*" && text.IndexOf(token, StringComparison.OrdinalIgnoreCase) < 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The asset type filter, then the category and sub-type filters against the item's cached
        /// metadata, which is only asked for when one of them is set.
        /// </summary>
        protected bool MatchesFilters(AssetType assetType, Func<CachedMetaData> getMetaData,
            string templateType, string templateIndustry)
        {
            if (AssetFilterList != null && AssetFilterList.Count > 0 && !AssetFilterList.Contains(assetType))
                return false;
            bool bSubTypeFilter = SubTypeFilterList != null && SubTypeFilterList.Count > 0;
            if (string.IsNullOrEmpty(templateType) && string.IsNullOrEmpty(templateIndustry) && !bSubTypeFilter)
                return true;
            CachedMetaData metaData = getMetaData();
            return metaData != null &&
                (string.IsNullOrEmpty(templateType) || metaData.Template_Type == templateType) &&
                (string.IsNullOrEmpty(templateIndustry) || metaData.Template_Industry == templateIndustry) &&
                (!bSubTypeFilter || SubTypeFilterList.Contains(metaData.AssetSubType));
        }

        public virtual void ListenForChanges(bool bListen)
        {
        }

        public void Dispose()
        {
            StopSearch();
            OnDispose();
        }

        protected virtual void OnDispose()
        {
        }
    }
}
