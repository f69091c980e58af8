using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using Cyrofen.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Providers.Tests
{
    /// <summary>
    /// Writes test content into folders and waits for searches.
    /// </summary>
    public static class TestContent
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "providers-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The installed content folder, emptied.
        /// </summary>
        public static string InstalledContent()
        {
            string folder = AppBoxInfo.GetInstance().AppInstalledContentDir;
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static CachedMetaData Template(string type, string industry, double coreVersion = 12)
        {
            return new CachedMetaData { AssetType = "Template", Title = type, Template_Type = type, Template_Industry = industry, CoreVersion = coreVersion };
        }

        /// <summary>
        /// Writes the files and, for those with metadata, the folder's CachedMetaData.json.
        /// </summary>
        public static void Write(string folder, Dictionary<string, CachedMetaData> files, params string[] withoutMetaData)
        {
            foreach (string file in files.Keys.Concat(withoutMetaData))
            {
                string path = Path.Combine(folder, file);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, file);
            }
            WriteMetaData(folder, files);
        }

        public static void WriteMetaData(string folder, Dictionary<string, CachedMetaData> files)
        {
            string path = Path.Combine(folder, FileSystemProvider.MetaDataFileName);
            using (FileStream stream = File.Create(path))
                new DataContractJsonSerializer(typeof(Dictionary<string, CachedMetaData>)).WriteObject(stream, files);
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddSeconds(files.Count));
        }

        public static void WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            for (int waited = 0; !condition() && waited < milliseconds; waited += 20)
                Thread.Sleep(20);
        }

        /// <summary>
        /// Runs the search to its end and gives the titles it found, in its order.
        /// </summary>
        public static string[] Run(ISearch search, string keywords)
        {
            search.Keywords = keywords;
            search.StartSearch(true);
            WaitFor(() => !search.Running);
            return Titles(search);
        }

        public static string[] Titles(ISearch search)
        {
            return Snapshot(search).Select(result => result.Title).ToArray();
        }

        public static string[] Uris(ISearch search)
        {
            return Snapshot(search).Select(result => result.URI).OrderBy(uri => uri).ToArray();
        }

        /// <summary>
        /// Waits until the search's results are these URIs, in any order.
        /// </summary>
        public static void WaitForUris(ISearch search, params string[] uris)
        {
            WaitFor(() => Uris(search).SequenceEqual(uris.OrderBy(uri => uri)));
            Assert.Equal(uris.OrderBy(uri => uri), Uris(search));
        }

        /// <summary>
        /// The results as they are now; a search may be changing them on another thread.
        /// </summary>
        private static ISearchResultViewModel[] Snapshot(ISearch search)
        {
            try
            {
                return search.Results.ToArray();
            }
            catch (Exception)
            {
                return new ISearchResultViewModel[0];
            }
        }
    }
}
