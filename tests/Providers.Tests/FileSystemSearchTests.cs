/*
 * Drives FileSystemProvider searches over folders filled on disk. The first test restarts a search
 * while it runs; the second shows how roots, keyword tokens, folders, recursion and the
 * asset-type, industry, sub-type and result-count filters narrow the results. Each test sets the
 * shared SearchProviders.Instance.LocalSearchProvider to its own provider before searching.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static Providers.Tests.TestContent;

namespace Providers.Tests
{
    public class FileSystemSearchTests
    {
        [Fact]
        public void RestartWhileRunningGivesOneSetOfResults()
        {
            string folder = NewFolder();
            // Enough files that the search is still running when it is restarted.
            for (int i = 0; i < 300; i++)
                File.WriteAllText(Path.Combine(folder, "Card" + i + ".cdt"), "");
            FileSystemProvider provider = new FileSystemProvider(folder);
            SearchProviders.Instance.LocalSearchProvider = provider;
            ISearch search = provider.NewSearch(null);
            search.Keywords = "card";

            search.StartSearch(true);
            // A second start while running: 300 distinct URIs out of 300 results means the first
            // run's results are not kept alongside the second's.
            search.StartSearch(true);
            Assert.True(search.Running);
            WaitFor(() => !search.Running);
            Assert.Equal(300, search.Results.Select(result => result.URI).Distinct().Count());
            Assert.Equal(300, search.Results.Count);
            Assert.Equal(100, search.Progress);

            // Reset returns the search to a fresh state: no keywords, no results, progress 0.
            search.Reset();
            Assert.Null(search.Keywords);
            Assert.Empty(search.Results);
            Assert.Equal(0, search.Progress);
        }

        private static string[] RunSorted(ISearch search, string keywords)
        {
            // Results arrive in no fixed order, so sorting the strings Run returns makes the
            // comparisons stable.
            return Run(search, keywords).OrderBy(title => title).ToArray();
        }

        [Fact]
        public void RootsTokensFoldersAndFilters()
        {
            string folder = NewFolder();
            // Only the card gets the sub type Greeting, which the filter at 419 selects on.
            CachedMetaData card = Template("Cards", "Retail");
            card.AssetSubType = "Greeting";
            Write(folder, new Dictionary<string, CachedMetaData> { { "Birthday Card.cdt", card }, { "Sub/Sale Flyer.cdt", Template("Flyers", "Retail") } },
                "Beach.jpg");
            FileSystemProvider provider = new FileSystemProvider(folder);
            SearchProviders.Instance.LocalSearchProvider = provider;

            ITemplateSearch search = (ITemplateSearch)provider.NewSearch(new FileSystemFolder(folder));
            // Not recursive, so Sub/Sale Flyer.cdt is not reached, and folders are left out by
            // default.
            Assert.Equal(new[] { "Beach.jpg", "Birthday Card.cdt" }, RunSorted(search, "*.*"));
            search.IncludeFolders = true;
            Assert.Equal(new[] { "Beach.jpg", "Birthday Card.cdt", "Sub" }, RunSorted(search, "*"));
            // Tokens match regardless of case: "BIRTH" finds "Birthday Card.cdt".
            Assert.Equal(new[] { "Birthday Card.cdt" }, RunSorted(search, "card BIRTH"));

            search.IncludeFolders = false;
            search.Recursive = true;
            // Recursion reaches Sub, and the template filter drops Beach.jpg.
            search.AssetFilterList = new List<AssetType> { AssetType.Template };
            Assert.Equal(new[] { "Birthday Card.cdt", "Sale Flyer.cdt" }, RunSorted(search, "*.*"));
            search.MaxNumResultsToGet = 1;
            Assert.Single(RunSorted(search, "*.*"));
            search.MaxNumResultsToGet = 0;
            // Both templates are Retail; only the Greeting sub type leaves the birthday card.
            search.TemplateIndustry = "Retail";
            search.SubTypeFilterList = new List<string> { "Greeting" };
            Assert.Equal(new[] { "Birthday Card.cdt" }, RunSorted(search, "*.*"));

            ISearch library = provider.NewSearch(null);
            // MultipleSearchFolders limits the roots to Sub, so only the flyer is found.
            library.MultipleSearchFolders = new List<ISearchFolder> { new FileSystemFolder(Path.Combine(folder, "Sub")) };
            Assert.Equal(new[] { "Sale Flyer.cdt" }, RunSorted(library, "*.*"));
            // No folder and no roots gives the same non-recursive result as the provider's root
            // folder at 406.
            Assert.Equal(new[] { "Beach.jpg", "Birthday Card.cdt" }, RunSorted(provider.NewSearch(null), "*.*"));
        }
    }
}
