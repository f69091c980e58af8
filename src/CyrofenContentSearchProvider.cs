/*
 * Downloads the service's catalog.json on a background thread started by the constructor and turns
 * each entry into a WebItemFolder or a WebItem. It links items to their parent folders and keys
 * each entry's metadata by its absolute URI. From those items it then builds lists of template
 * view models grouped by template type and by industry. Each shared field is replaced only once
 * its new value is fully built, so until then readers see empty collections and a null
 * CategoryDictionary. WebSearch objects from NewSearch and NewTemplateSearch read these fields.
 * CategoryCacheProgress goes to 100 when the read ends, whether or not it failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Threading;

namespace Providers
{
    /// <summary>
    /// The online content: reads the service's catalog.json on a background thread, then keeps one
    /// WebItemFolder or WebItem per catalog entry, so the UI and every search share them.
    /// </summary>
    public class CyrofenContentSearchProvider : BaseProvider, ITemplateProvider
    {
        private readonly string m_serviceUrl;
        private bool m_isAvailable;
        private double m_categoryCacheProgress;
        /// <summary>
        /// These start empty rather than null, so lookups made before the catalog arrives return
        /// nothing instead of throwing.
        /// </summary>
        private List<WebItem> m_items = new List<WebItem>();
        private Dictionary<WebItem, WebItemFolder> m_parents = new Dictionary<WebItem, WebItemFolder>();
        private Dictionary<string, CachedMetaData> m_metaData = new Dictionary<string, CachedMetaData>();
        /// <summary>
        /// This stays null until the category lists are built, and also stays null if the read
        /// fails.
        /// </summary>
        private Dictionary<string, SearchList<ISearchResultViewModel>> m_categoryDictionary;

        /// <summary>
        /// Constructs the provider and starts reading the catalog.
        /// </summary>
        /// <param name="serviceUrl">The service's base URL, ending in a slash.</param>
        public CyrofenContentSearchProvider(string serviceUrl)
        {
            m_serviceUrl = serviceUrl;
            // The read starts before the constructor returns, so every field below may be swapped
            // at any moment afterwards.
            Thread thread = new Thread(ReadCatalog);
            thread.IsBackground = true;
            thread.Start();
        }

        public override string FeatureID
        {
            get { return "CyrofenContent"; }
        }

        public override string Title
        {
            get { return "Cyrofen Content"; }
        }

        public override Guid Guid
        {
            get { return new Guid("{B7E2D0A4-5C13-4F8E-A6D9-2E4F7C81B035}"); }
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
            get { return false; }
        }

        public override bool SupportsActionPopup
        {
            get { return true; }
        }

        /// <summary>
        /// True once the catalog has been read; a change raises PropertyChanged.
        /// </summary>
        public override bool IsAvailable
        {
            get { return m_isAvailable; }
            set
            {
                if (m_isAvailable != value)
                {
                    m_isAvailable = value;
                    NotifyPropertyChanged("IsAvailable");
                }
            }
        }

        /// <summary>
        /// The catalog's items and folders, in catalog order.
        /// </summary>
        public List<WebItem> Items
        {
            get { return m_items; }
        }

        /// <summary>
        /// The folder holding an item, else null.
        /// </summary>
        public WebItemFolder GetParent(WebItem item)
        {
            WebItemFolder parent;
            return m_parents.TryGetValue(item, out parent) ? parent : null;
        }

        public override ISearch NewSearch(ISearchFolder searchScope)
        {
            return new WebSearch(this, searchScope);
        }

        public ITemplateSearch NewTemplateSearch(ISearchFolder searchScope)
        {
            return new WebSearch(this, searchScope);
        }

        public List<string> GetTemplateTypes()
        {
            // Returns distinct, non-empty values, compared with case, in the order the metadata
            // dictionary enumerates them.
            return GetCategories(metaData => metaData.Template_Type);
        }

        public List<string> GetTemplateIndustries()
        {
            return GetCategories(metaData => metaData.Template_Industry);
        }

        /// <summary>
        /// The metadata of the item at this absolute URI, else null.
        /// </summary>
        public CachedMetaData GetCachedMetaData(string filePath)
        {
            CachedMetaData metaData;
            // The key is the absolute URI that Absolute produced, so a path relative to the
            // service does not match. A null path returns null.
            return filePath != null && m_metaData.TryGetValue(filePath, out metaData) ? metaData : null;
        }

        public Dictionary<string, SearchList<ISearchResultViewModel>> CategoryDictionary
        {
            get { return m_categoryDictionary; }
        }

        public double CategoryCacheProgress
        {
            get { return m_categoryCacheProgress; }
        }

        private List<string> GetCategories(Func<CachedMetaData, string> category)
        {
            List<string> categories = new List<string>();
            foreach (CachedMetaData metaData in m_metaData.Values)
            {
                string value = category(metaData);
                if (!string.IsNullOrEmpty(value) && !categories.Contains(value))
                    categories.Add(value);
            }
            return categories;
        }

        /// <summary>
        /// Reads the catalog, builds its items, then the category cache. A service that cannot be
        /// reached leaves the provider unavailable.
        /// </summary>
        private void ReadCatalog()
        {
            try
            {
                List<CatalogEntry> catalog;
                // Any failure here, in the network request or in the JSON, skips to the empty
                // catch and leaves the provider unavailable.
                using (WebResponse response = WebRequest.Create(m_serviceUrl + "catalog.json").GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    catalog = (List<CatalogEntry>)new DataContractJsonSerializer(typeof(List<CatalogEntry>)).ReadObject(stream);
                }

                Dictionary<string, WebItemFolder> folders = new Dictionary<string, WebItemFolder>();
                Dictionary<WebItem, string> parentIds = new Dictionary<WebItem, string>();
                List<WebItem> items = new List<WebItem>();
                Dictionary<string, CachedMetaData> metaData = new Dictionary<string, CachedMetaData>();
                foreach (CatalogEntry entry in catalog)
                {
                    // A folder entry without a Uri gets Id plus a slash. For example, Id shapes
                    // resolves to the service URL followed by shapes/.
                    string uri = Absolute(entry.Uri ?? entry.Id + "/");
                    WebItem item;
                    if (entry.IsFolder)
                    {
                        WebItemFolder folder = new WebItemFolder(this, entry.Id, entry.Title, entry.Description,
                            uri, Absolute(entry.LargeImage), Absolute(entry.Thumbnail));
                        // With a duplicate folder Id, the later folder wins as a parent target,
                        // but both folders stay in items.
                        folders[entry.Id] = folder;
                        item = folder;
                    }
                    else
                    {
                        AssetType assetType;
                        // A null or unknown name makes TryParse fail, which leaves assetType at
                        // its default, None.
                        Enum.TryParse(entry.AssetType, out assetType);
                        // The file name is Id plus the extension of Uri. When Uri is null,
                        // GetExtension returns null, so the name is just the Id. The opposite of
                        // Hidden is passed in.
                        item = new WebItem(this, entry.Id, entry.Title, assetType, entry.Description, uri,
                            Absolute(entry.LargeImage), Absolute(entry.Thumbnail),
                            entry.Id + Path.GetExtension(entry.Uri), !entry.Hidden, entry.FileSize);
                    }
                    if (entry.MetaData != null)
                        metaData[uri] = entry.MetaData;
                    if (entry.Parent != null)
                        parentIds[item] = entry.Parent;
                    items.Add(item);
                }

                Dictionary<WebItem, WebItemFolder> parents = new Dictionary<WebItem, WebItemFolder>();
                // Parents are resolved in a second pass because a folder may come after its
                // children in the catalog. A Parent Id that names no folder is dropped, so
                // GetParent returns null for that item.
                foreach (KeyValuePair<WebItem, string> parentId in parentIds)
                {
                    WebItemFolder parent;
                    if (folders.TryGetValue(parentId.Value, out parent))
                        parents[parentId.Key] = parent;
                }
                // The fields are swapped in only after both passes, and IsAvailable is set last,
                // so a true value means items, parents and metadata are all in place.
                m_items = items;
                m_parents = parents;
                m_metaData = metaData;
                IsAvailable = true;

                Dictionary<string, SearchList<ISearchResultViewModel>> categories =
                    new Dictionary<string, SearchList<ISearchResultViewModel>>();
                foreach (WebItem item in items)
                {
                    CachedMetaData itemMetaData = GetCachedMetaData(item.URI);
                    // Only templates that have metadata go into the category lists.
                    if (item.AssetType != AssetType.Template || itemMetaData == null)
                        continue;
                    // One view model is shared by the item's type list and its industry list.
                    WebItemViewModel viewModel = new WebItemViewModel(this, item);
                    foreach (string category in new[] { itemMetaData.Template_Type, itemMetaData.Template_Industry })
                    {
                        if (string.IsNullOrEmpty(category))
                            continue;
                        if (!categories.ContainsKey(category))
                            categories[category] = new SearchList<ISearchResultViewModel>();
                        categories[category].Add(viewModel);
                    }
                }
                // If something throws after IsAvailable was set, the provider stays available but
                // CategoryDictionary stays null.
                m_categoryDictionary = categories;
                NotifyPropertyChanged("CategoryDictionary");
            }
            catch (Exception)
            {
            }
            // The cache is complete, or there is nothing to cache.
            m_categoryCacheProgress = 100.0;
            // This runs after the catch, so listeners waiting on CategoryCacheProgress are always
            // told when the read ends.
            NotifyPropertyChanged("CategoryCacheProgress");
        }

        private string Absolute(string relative)
        {
            // Uses standard URI resolution: an absolute value passes through unchanged, and a base
            // URL without a trailing slash loses its last segment. For example, a base ending in
            // content resolves a.png beside content, not inside it.
            return relative == null ? null : new Uri(new Uri(m_serviceUrl), relative).ToString();
        }
    }
}
