/*
 * Checks TemplateProvider over two local roots, installed content and a user folder, with no
 * online provider registered. The constructor writes cards and flyers into both roots, with a
 * Birthday.cdt in each, so the tests can show category listing, filtering by type, by industry or
 * by the MyTemplates id, duplicate removal, the final title sort, a file added during a search and
 * metadata lookup. Results arrive asynchronously, so checks wait on URIs or titles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static Providers.Tests.TestContent;

namespace Providers.Tests
{
    public class TemplateSearchTests
    {
        /// <summary>
        /// Passed as TemplateType, this id asks for the user folder's own templates (see 759).
        /// </summary>
        private const string MyTemplates = "3c547205-445f-2386-4200-e3367df78127";
        private readonly string m_installed = InstalledContent();
        private readonly string m_user = NewFolder();
        private readonly TemplateProvider m_provider;

        public TemplateSearchTests()
        {
            Write(m_installed, new Dictionary<string, CachedMetaData>
            {
                { "Cards/Birthday.cdt", Template("Cards", "Retail") },
                { "Cards/Future.cdt", Template("Cards", "Retail", 13) },
                { "Cards/Congrats.cdt", Template("Cards", "Food") },
                { "Flyers/Sale.cdt", Template("Flyers", "Retail") },
            });
            Write(m_user, new Dictionary<string, CachedMetaData>
            {
                { "Anniversary.cdt", Template("Cards", "Food") },
                { "Birthday.cdt", Template("Cards", "Retail") },
            }, "NoMetaData.cdt");
            // The user's Birthday.cdt is made newer than the installed one; searches expect only
            // the user's copy.
            File.SetLastWriteTimeUtc(Path.Combine(m_user, "Birthday.cdt"), DateTime.UtcNow.AddHours(1));

            SearchProviders.Instance.LocalSearchProvider = new FileSystemProvider(m_installed, m_user);
            // No online provider, so categories and results come from the local roots only.
            SearchProviders.Instance.CyrofenContentSearchProvider = null;
            // Future.cdt was written with 13, above the 12.5 set here, and is never among the
            // expected results.
            m_provider = new TemplateProvider { FileFormatVersionSupported = 12.5 };
        }

        private ITemplateSearch Search(string type, string industry)
        {
            ITemplateSearch search = (ITemplateSearch)m_provider.NewSearch(null);
            search.TemplateType = type;
            search.TemplateIndustry = industry;
            search.Keywords = "*.*";
            search.StartSearch(true);
            return search;
        }

        [Fact]
        public void CategoriesComeFromLocalMetaData()
        {
            // Ordered because the checks do not depend on the order in which categories are found.
            Assert.Equal(new[] { "Cards", "Flyers" }, m_provider.GetTemplateTypes().OrderBy(t => t));
            Assert.Equal(new[] { "Food", "Retail" }, m_provider.GetTemplateIndustries().OrderBy(t => t));
        }

        [Fact]
        public void SearchByTypeFiltersDeduplicatesAndSortsOnceDone()
        {
            ITemplateSearch search = Search("Cards", null);
            // Three cards: the installed Birthday gives way to the user's copy, and Future.cdt is
            // left out.
            WaitForUris(search, Path.Combine(m_user, "Anniversary.cdt"), Path.Combine(m_user, "Birthday.cdt"),
                Path.Combine(m_installed, "Cards", "Congrats.cdt"));
            string[] sorted = { "Anniversary.cdt", "Birthday.cdt", "Congrats.cdt" };
            // The title sort is applied once the search is done, so the order is awaited
            // separately from the contents.
            WaitFor(() => Titles(search).SequenceEqual(sorted));
            Assert.Equal(sorted, Titles(search));
        }

        [Fact]
        public void SearchByIndustryAndMyTemplates()
        {
            // Retail gives the user's Birthday and the installed Sale flyer; the installed
            // Birthday is a duplicate and Future is left out.
            ITemplateSearch search = Search(null, "Retail");
            WaitForUris(search, Path.Combine(m_user, "Birthday.cdt"), Path.Combine(m_installed, "Flyers", "Sale.cdt"));

            // With both set, the type wins, as in the category check.
            ITemplateSearch both = Search("Flyers", "Food");
            WaitForUris(both, Path.Combine(m_installed, "Flyers", "Sale.cdt"));

            ITemplateSearch mine = Search(MyTemplates, null);
            // Only the user folder's templates with metadata; NoMetaData.cdt is left out.
            WaitForUris(mine, Path.Combine(m_user, "Anniversary.cdt"), Path.Combine(m_user, "Birthday.cdt"));
        }

        [Fact]
        public void SearchWithoutCategoryEndsEmpty()
        {
            // Neither a type nor an industry matches nothing, yet the search still completes at
            // progress 100.
            ITemplateSearch search = Search(null, null);
            WaitFor(() => !search.Running);
            Assert.Equal(100, search.Progress);
            Assert.Empty(search.Results);
        }

        [Fact]
        public void TemplateCreatedWhileListeningShowsUp()
        {
            ITemplateSearch search = Search("Flyers", null);
            string sale = Path.Combine(m_installed, "Flyers", "Sale.cdt");
            WaitForUris(search, sale);

            // Metadata goes in before the file, so the new file's Flyers type can be found when
            // its creation is noticed.
            WriteMetaData(m_user, new Dictionary<string, CachedMetaData> { { "Menu.cdt", Template("Flyers", "Food") } });
            File.WriteAllText(Path.Combine(m_user, "Menu.cdt"), "menu");
            WaitForUris(search, sale, Path.Combine(m_user, "Menu.cdt"));
        }

        [Fact]
        public void SearchListCanBeReadWhileItIsFilled()
        {
            SearchList<string> list = new SearchList<string> { "a" };
            // The list ends as "a, ab": the loop saw only "a", so enumeration covers the items
            // present when it began and adding during it does not throw.
            foreach (string item in list)
                list.Add(item + "b");
            Assert.Equal(new[] { "a", "ab" }, list);
        }

        [Fact]
        public void CachedMetaDataOfLocalPath()
        {
            Assert.Equal("Food", m_provider.GetCachedMetaData(Path.Combine(m_user, "Anniversary.cdt")).Template_Industry);
            // A file without cached metadata gives null.
            Assert.Null(m_provider.GetCachedMetaData(Path.Combine(m_user, "NoMetaData.cdt")));
        }
    }
}
