/*
 * Searches local files on ThreadedSearch's background worker. A new search clears Results and a
 * refresh keeps them, then both walk every root and test each path for keywords, skip the metadata
 * file, and apply the folder, asset type and category filters. A walk stops when the search is
 * cancelled or the result limit is reached. ListenForChanges adds one FileSystemWatcher per
 * existing root, and each created file goes through the same test, on the watcher's thread.
 * Results are never added twice for the same URI.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Providers.Helpers;

namespace Providers
{
    /// <summary>
    /// Searches local folders: the paths of MultipleSearchFolders, else the scope, else the
    /// provider's library folders.
    /// </summary>
    public class FileSystemSearch : ThreadedSearch, ITemplateSearch
    {
        private readonly FileSystemProvider m_provider;
        private readonly ISearchFolder m_scope;
        /// <summary>
        /// The list is also the lock for starting and stopping the watchers.
        /// </summary>
        private readonly List<FileSystemWatcher> m_watchers = new List<FileSystemWatcher>();

        public FileSystemSearch(FileSystemProvider provider, ISearchFolder searchScope)
        {
            m_provider = provider;
            m_scope = searchScope;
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

        /// <summary>
        /// Watches the roots and adds a created file that matches; false stops watching.
        /// </summary>
        public override void ListenForChanges(bool bListen)
        {
            lock (m_watchers)
            {
                if (!bListen)
                {
                    // Dispose comes here with false, which releases every watcher.
                    m_watchers.ForEach(watcher => watcher.Dispose());
                    m_watchers.Clear();
                }
                else if (m_watchers.Count == 0)
                {
                    // Watchers are created only when none exist, so a second call with true does
                    // nothing. Roots missing at this moment are never watched, and Recursive is
                    // read only now.
                    foreach (string root in GetRoots())
                    {
                        if (!Directory.Exists(root))
                            continue;
                        FileSystemWatcher watcher = new FileSystemWatcher(root);
                        watcher.IncludeSubdirectories = Recursive;
                        // This can run on a watcher thread at the same time as a search walk.
                        watcher.Created += (sender, e) => AddIfMatches(e.FullPath);
                        watcher.EnableRaisingEvents = true;
                        m_watchers.Add(watcher);
                    }
                }
            }
        }

        protected override void OnDispose()
        {
            ListenForChanges(false);
        }

        private void Search()
        {
            Progress = 0;
            // With null Keywords there are no tokens, so nothing is walked and Progress goes
            // straight to 100 with no results.
            if (Tokens != null)
            {
                SearchOption option = Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                foreach (string root in GetRoots())
                {
                    if (!Directory.Exists(root))
                        continue;
                    // Entries are enumerated lazily. With IncludeFolders set, directories are
                    // offered as candidates too.
                    IEnumerable<string> paths = IncludeFolders
                        ? Directory.EnumerateFileSystemEntries(root, "*", option)
                        : Directory.EnumerateFiles(root, "*", option);
                    foreach (string path in paths)
                    {
                        // Returning here skips the Progress = 100 step, so a cancelled or full
                        // search leaves Progress at 0.
                        if (CancellationPending || IsFull())
                            return;
                        AddIfMatches(path);
                    }
                }
            }
            Progress = 100;
        }

        private List<string> GetRoots()
        {
            List<string> roots = new List<string>();
            // MultipleSearchFolders takes precedence over the scope, and the scope over the
            // library folders.
            if (MultipleSearchFolders != null && MultipleSearchFolders.Count > 0)
                MultipleSearchFolders.ForEach(folder => roots.Add(folder.Path));
            else if (m_scope != null)
                roots.Add(m_scope.Path);
            else
                roots.AddRange(m_provider.LibraryFolders);
            return roots;
        }

        private bool IsFull()
        {
            // A limit of zero or less means no limit.
            return MaxNumResultsToGet > 0 && Results.Count >= MaxNumResultsToGet;
        }

        private void AddIfMatches(string path)
        {
            // Duplicates are found by a case-sensitive URI comparison, scanning the whole list
            // each time.
            if (Matches(path) && !IsFull() && Results.FindIndex(result => result.URI == path) == -1)
                Results.Add(new FileSystemItemViewModel(path));
        }

        /// <summary>
        /// Every token is in the name; a file also passes the asset type and category filters.
        /// </summary>
        private bool Matches(string path)
        {
            string name = Path.GetFileName(path);
            // The metadata file is never a result, whatever its letter case.
            if (!MatchesKeywords(name) || string.Compare(name, FileSystemProvider.MetaDataFileName, true) == 0)
                return false;
            // A directory skips the asset type and category filters.
            if (Directory.Exists(path))
                return IncludeFolders;
            // The metadata lookup runs only when a type, industry or sub-type filter is set.
            return MatchesFilters(new FileSystemItem(path).AssetType, () => m_provider.GetCachedMetaData(path),
                TemplateType, TemplateIndustry);
        }
    }
}
