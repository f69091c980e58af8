/*
 * Keeps the library folder paths and answers metadata and template category questions from each
 * folder's CachedMetaData.json. It caches the parsed file per folder and reads it again only when
 * the file's last write time changes. FileSystemSearch objects made by NewSearch and
 * NewTemplateSearch call back into LibraryFolders and GetCachedMetaData from worker threads, so
 * the cache is locked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;

namespace Providers
{
    /// <summary>
    /// Searches local content. A search with no scope covers the library folders; a library folder
    /// may hold CachedMetaData.json, the metadata of its templates keyed by their path relative to
    /// that folder.
    /// </summary>
    public class FileSystemProvider : BaseProvider, ITemplateProvider
    {
        public const string MetaDataFileName = "CachedMetaData.json";

        private readonly string[] m_libraryFolders;
        private readonly Dictionary<string, Dictionary<string, CachedMetaData>> m_metaData =
            new Dictionary<string, Dictionary<string, CachedMetaData>>();
        private readonly Dictionary<string, DateTime> m_metaDataTimes = new Dictionary<string, DateTime>();

        /// <summary>
        /// Constructs the provider.
        /// </summary>
        /// <param name="libraryFolders">The folders a search with no scope covers.</param>
        public FileSystemProvider(params string[] libraryFolders)
        {
            // With no arguments, params gives an empty array, so category lists are empty and a
            // search with no scope has no roots.
            m_libraryFolders = libraryFolders;
            IsAvailable = true;
        }

        public string[] LibraryFolders
        {
            get { return m_libraryFolders; }
        }

        public override string FeatureID
        {
            get { return "FileSystem"; }
        }

        public override Guid Guid
        {
            get { return new Guid("{6A1C3E52-8F0B-4C6D-9E27-3B5D41F0A8C4}"); }
        }

        public override bool IsDefaultChecked
        {
            get { return true; }
        }

        public override bool SupportsChildFolders
        {
            get { return true; }
        }

        public override bool IsLibrary
        {
            get { return true; }
        }

        public override bool IsAvailable { get; set; }

        public override ISearch NewSearch(ISearchFolder searchScope)
        {
            return new FileSystemSearch(this, searchScope);
        }

        public ITemplateSearch NewTemplateSearch(ISearchFolder searchScope)
        {
            return new FileSystemSearch(this, searchScope);
        }

        public List<string> GetTemplateTypes()
        {
            return GetCategories(metaData => metaData.Template_Type);
        }

        public List<string> GetTemplateIndustries()
        {
            return GetCategories(metaData => metaData.Template_Industry);
        }

        /// <summary>
        /// The cached metadata of a file in a library folder, else null.
        /// </summary>
        public CachedMetaData GetCachedMetaData(string filePath)
        {
            // The relative key is built like this: folder C:\Lib and file C:\Lib\Biz\a.cdt give
            // the key Biz/a.cdt. The first library folder holding an entry for the file wins.
            string fullPath = Path.GetFullPath(filePath);
            foreach (string folder in m_libraryFolders)
            {
                // The root is forced to end with exactly one separator, so a folder C:\Lib does
                // not match files under C:\Library.
                string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                CachedMetaData metaData;
                if (fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase) &&
                    ReadMetaData(folder).TryGetValue(fullPath.Substring(root.Length).Replace('\\', '/'), out metaData))
                {
                    return metaData;
                }
            }
            return null;
        }

        /// <summary>
        /// There is no category cache for local content, and its progress is reported as already
        /// complete.
        /// </summary>
        public Dictionary<string, SearchList<ISearchResultViewModel>> CategoryDictionary
        {
            // Local content has no online category cache.
            get { return null; }
        }

        public double CategoryCacheProgress
        {
            get { return 100.0; }
        }

        private List<string> GetCategories(Func<CachedMetaData, string> category)
        {
            List<string> categories = new List<string>();
            foreach (string folder in m_libraryFolders)
            {
                foreach (CachedMetaData metaData in ReadMetaData(folder).Values)
                {
                    string value = category(metaData);
                    if (!string.IsNullOrEmpty(value) && !categories.Contains(value))
                        categories.Add(value);
                }
            }
            return categories;
        }

        /// <summary>
        /// The metadata file of a library folder, read again when it changed; empty when missing.
        /// </summary>
        private Dictionary<string, CachedMetaData> ReadMetaData(string folder)
        {
            string file = Path.Combine(folder, MetaDataFileName);
            // A missing file is cached under DateTime.MinValue, so its later appearance counts as
            // a change and the file is read.
            DateTime time = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
            // The one lock guards both dictionaries, so a cached value and its timestamp are
            // always updated together.
            lock (m_metaData)
            {
                DateTime readTime;
                // The first call for a folder always reads, and any change in the timestamp, even
                // to an older time, reads again.
                if (!m_metaDataTimes.TryGetValue(folder, out readTime) || readTime != time)
                {
                    Dictionary<string, CachedMetaData> metaData = new Dictionary<string, CachedMetaData>();
                    if (File.Exists(file))
                    {
                        using (FileStream stream = File.OpenRead(file))
                        {
                            // A deserialization error reaches the caller before the cache is
                            // updated, so the next call tries the read again.
                            metaData = (Dictionary<string, CachedMetaData>)new DataContractJsonSerializer(
                                typeof(Dictionary<string, CachedMetaData>)).ReadObject(stream);
                        }
                    }
                    m_metaData[folder] = metaData;
                    m_metaDataTimes[folder] = time;
                }
                // Returns the cached dictionary itself, which all callers share.
                return m_metaData[folder];
            }
        }
    }
}
