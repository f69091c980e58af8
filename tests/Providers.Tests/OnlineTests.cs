/*
 * Runs online and mixed searches against one ContentService that xUnit shares across the class
 * through IClassFixture. Each test instance writes user templates under the service's Birthday and
 * Wedding ids plus a Menus template, and sets a FileSystemProvider over them as the shared local
 * provider. Each test then registers an online provider on SearchProviders.Instance, mostly
 * through NewProvider, which waits for its categories. The checks cover category merging, local
 * and online template merging, an unreachable service, hybrid searches, web folders, view-model
 * rules and WebSearch filtering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static Providers.Tests.TestContent;

namespace Providers.Tests
{
    public class OnlineTests : IClassFixture<ContentService>
    {
        private readonly ContentService m_service;
        private readonly string m_user = NewFolder();
        private readonly FileSystemProvider m_local;

        public OnlineTests(ContentService service)
        {
            m_service = service;
            InstalledContent();
            Write(m_user, new Dictionary<string, CachedMetaData>
            {
                { ContentService.Birthday + ".cdt", Template("Cards", "Retail") },
                { ContentService.Wedding + ".cdt", Template("Cards", "Events", 11) },
                { "Menu.cdt", Template("Menus", "Food") },
            });
            m_local = new FileSystemProvider(m_user);
            SearchProviders.Instance.LocalSearchProvider = m_local;
        }

        /// <summary>
        /// Every search here is limited to the Cards type, so Menu.cdt and the online Sale Flyer
        /// never appear in its results.
        /// </summary>
        private static ITemplateSearch Search(TemplateProvider provider, string keywords, SearchSource sources)
        {
            TemplateSearch search = (TemplateSearch)provider.NewSearch(null);
            search.TemplateType = "Cards";
            search.Keywords = keywords;
            search.Sources = sources;
            search.StartSearch(true);
            return search;
        }

        [Fact]
        public void OnlineCategoriesJoinAfterProviderIsAvailable()
        {
            CyrofenContentSearchProvider online = new CyrofenContentSearchProvider(m_service.Url);
            SearchProviders.Instance.CyrofenContentSearchProvider = online;
            TemplateProvider provider = new TemplateProvider();
            List<string> types = provider.GetTemplateTypes();

            // The list grows after it is returned: Flyers occurs only in the service's catalog, so
            // a third type means the online categories joined, and the repeated Cards adds
            // nothing.
            WaitFor(() => types.Count == 3);
            Assert.Equal(new[] { "Cards", "Menus", "Flyers" }, types);
            // All three industries already occur in the local files; the online Retail and Events
            // entries are not added again.
            Assert.Equal(new[] { "Retail", "Events", "Food" }, provider.GetTemplateIndustries());
            // Online metadata is looked up by the item's full URL.
            Assert.Equal("Events", provider.GetCachedMetaData(m_service.Url + "files/" + ContentService.Wedding + ".cdt").Template_Industry);
        }

        [Fact]
        public void TemplateSearchMergesLocalAndOnlineByProviderItemId()
        {
            m_service.NewProvider();
            TemplateProvider provider = new TemplateProvider { FileFormatVersionSupported = 12 };
            string localBirthday = Path.Combine(m_user, ContentService.Birthday + ".cdt");
            string onlineWedding = m_service.Url + "files/" + ContentService.Wedding + ".cdt";

            // "*" and, below, "*.*" are expected to give the same matches.
            ITemplateSearch search = Search(provider, "*", SearchSource.LocalAndOnline);
            // With the service up, Birthday comes from the local file but Wedding from the
            // service; the local Wedding copy was written with 11 where the provider supports 12.
            WaitForUris(search, localBirthday, onlineWedding);

            ITemplateSearch cached = Search(provider, "*.*", SearchSource.LocalAndOnline);
            WaitForUris(cached, localBirthday, onlineWedding);

            ITemplateSearch local = Search(provider, "*.*", SearchSource.LocalOnly);
            // LocalOnly returns both local files, including the Wedding copy.
            WaitForUris(local, localBirthday, Path.Combine(m_user, ContentService.Wedding + ".cdt"));
        }

        [Fact]
        public void UnreachableServiceGivesLocalResultsOnly()
        {
            // A port with nothing listening, so every request to this provider fails.
            CyrofenContentSearchProvider online = new CyrofenContentSearchProvider("http://127.0.0.1:" + ContentService.FreePort() + "/");
            SearchProviders.Instance.CyrofenContentSearchProvider = online;
            // The category cache still reaches 100 when the service never answers, and the
            // provider reports itself unavailable.
            WaitFor(() => online.CategoryCacheProgress == 100);
            Assert.False(online.IsAvailable);

            ITemplateSearch search = Search(new TemplateProvider { FileFormatVersionSupported = 12 }, "*", SearchSource.LocalAndOnline);
            // With the service unavailable, the local Wedding copy is expected in place of the
            // online one.
            WaitForUris(search, Path.Combine(m_user, ContentService.Birthday + ".cdt"), Path.Combine(m_user, ContentService.Wedding + ".cdt"));
        }

        [Fact]
        public void HybridSearchMergesOnTheDispatcherOncePerUniqueId()
        {
            CyrofenContentSearchProvider online = m_service.NewProvider();
            VirtualFolder folder = new VirtualFolder { Title = "All" };
            folder.Subfolders.Add(new VirtualFolder { BaseProvider = m_local, BaseFolder = new FileSystemFolder(m_user) });
            folder.Subfolders.Add(new VirtualFolder { BaseProvider = online });
            // Merging runs on this dispatcher thread, so the results below are awaited rather than
            // checked at once.
            HybridProvider hybrid = new HybridProvider { UIThread = ContentService.NewDispatcherThread() };

            ISearch search = hybrid.NewSearch(folder, true);
            search.Keywords = "*";
            search.StartSearch(true);
            string localBirthday = Path.Combine(m_user, ContentService.Birthday + ".cdt");
            Func<ItemViewModel> birthday = () => search.Results.OfType<ItemViewModel>().FirstOrDefault(result => result.URI == localBirthday);
            // Four results: three local files plus the online Sale Flyer; the online Birthday Card
            // and Wedding Card share ids with local files and fold into them, while the hidden
            // Beach and both folders stay out.
            WaitFor(() => search.Progress == 100 && Uris(search).Length == 4 && birthday()?.ItemForSCI != null);
            Assert.Equal(new[] { ContentService.Birthday + ".cdt", ContentService.Wedding + ".cdt", "Menu.cdt", "Sale Flyer" },
                Titles(search).OrderBy(title => title));
            // The local birthday item carries the online item, with its catalog title.
            Assert.Equal("Birthday Card", birthday().ItemForSCI.Title);

            // With merging off and a folder of one provider, the hybrid hands out that provider's
            // own search type.
            Assert.IsType<FileSystemSearch>(hybrid.NewSearch(new VirtualFolder { BaseProvider = m_local }, false));
            Assert.IsType<WebSearch>(hybrid.NewSearch(new VirtualFolder { BaseProvider = online }, false));
        }

        [Fact]
        public void WebFolderLoadsSubfoldersThroughItsProvider()
        {
            CyrofenContentSearchProvider online = m_service.NewProvider();
            WebItemFolder templates = (WebItemFolder)online.Items.First(item => item.Title == "Templates");
            // Known to have children before any are loaded.
            Assert.True(templates.HasChildren);

            // Reading Subfolders starts the load and returns a collection at once;
            // AreChildrenLoaded marks when it is filled.
            Assert.NotNull(templates.Subfolders);
            WaitFor(() => templates.AreChildrenLoaded);
            WebItemFolder cards = (WebItemFolder)templates.Subfolders.Single();
            // The lookup matches an upper-cased URL, so folder URLs are compared without regard to
            // case.
            Assert.Same(cards, templates.FindSubfolder(m_service.Url.ToUpper() + "TEMPLATES/CARDS/"));
            Assert.True(templates.HasChildren);
            Assert.NotNull(cards.Subfolders);
            WaitFor(() => cards.AreChildrenLoaded);
            // After loading, Cards has no child folders, so HasChildren turns false.
            Assert.False(cards.HasChildren);

            ItemProperties props = new ItemProperties();
            cards.GetProperties(ref props);
            Assert.Equal("Cards", props.Name);
            Assert.Equal(m_service.Url + "templates/cards/", props.Location);
            Assert.Equal("Cyrofen Content", props.Provider);
            Assert.Equal("pack://application:,,,/Providers;component/GenericFolderThumb.png", props.thumbnailUri);
            Assert.NotNull(cards.Icon);
            Assert.False(cards.OnTransfer(null, null, false));
        }

        [Fact]
        public void WebItemViewModelRules()
        {
            CyrofenContentSearchProvider online = m_service.NewProvider();
            Func<string, WebItemViewModel> model = title => new WebItemViewModel(online, online.Items.First(item => item.Title == title));
            WebItemViewModel card = model("Birthday Card"), folder = model("Cards"), photo = model("Beach");
            // Built directly on the local provider to check Blend and Font rules, which no catalog
            // entry covers.
            WebItemViewModel blend = new WebItemViewModel(m_local, new WebItem(m_local, "b", "Blend", AssetType.Blend, "", "http://x/b.cdt", "http://x/b.png", null, "b.cdt", true, 1));
            WebItemViewModel font = new WebItemViewModel(m_local, new WebItem(m_local, "f", "Font", AssetType.Font, "", "http://x/f.ttf", "http://x/f.png", null, "f.ttf", true, 1));

            // An online template is bordered, marked online, draggable and has a popup, but cannot
            // be navigated into.
            Assert.True(card.IsBorderVisible && card.IsContentOnlineIconVisible && card.IsDraggable && card.SupportsActionPopup);
            Assert.False(card.CanNavigateTo);
            Assert.True(folder.CanNavigateTo);
            Assert.False(folder.IsBorderVisible || folder.IsDraggable || folder.SupportsActionPopup);
            Assert.False(photo.IsBorderVisible || photo.IsContentOnlineIconVisible);
            Assert.False(font.IsBorderVisible);
            // A blend is marked online and navigable but neither draggable nor given a popup.
            Assert.True(blend.IsContentOnlineIconVisible && blend.CanNavigateTo);
            Assert.False(blend.IsDraggable || blend.SupportsActionPopup);
        }

        [Fact]
        public void WebSearchScopeRecursionHiddenItemsAndOrder()
        {
            CyrofenContentSearchProvider online = m_service.NewProvider();
            ISearch templates = online.NewSearch(online.Items.First(item => item.Title == "Templates") as WebItemFolder);
            // Not recursive: Sale Flyer is the only template directly in Templates, and the Cards
            // folder is left out because folders are off by default.
            Assert.Equal(new[] { "Sale Flyer" }, Run(templates, "*.*"));
            templates.Recursive = true;
            templates.SortOrder = new SortSearchResultsByTitle();
            Assert.Equal(new[] { "Birthday Card", "Sale Flyer", "Wedding Card" }, Run(templates, "*.*"));
            // "Birthday Card" contains "card" but not "wed", so every token has to match.
            Assert.Equal(new[] { "Wedding Card" }, Run(templates, "wed card"));

            ISearch all = online.NewSearch(null);
            // Beach is hidden, so it stays out of a default search.
            Assert.DoesNotContain("Beach", Run(all, "*.*"));
            all.IncludeNonBrowsable = true;
            all.IncludeFolders = true;
            // With hidden items and folders included, all six catalog entries come back.
            Assert.Equal(6, Run(all, "*.*").Length);

            // An unavailable provider gives no results but still ends at progress 100.
            online.IsAvailable = false;
            Assert.Empty(Run(all, "*.*"));
            Assert.Equal(100, all.Progress);
        }
    }
}
