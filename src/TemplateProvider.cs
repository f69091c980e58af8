using Cyrofen.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using IO = System.IO;

namespace Providers
{
    /// <summary>
    /// Combines the local template collection with the online content provider when one exists.
    /// Template types and industries start as the local lists and gain online entries once the
    /// online provider reports it is available.
    /// </summary>
    public class TemplateProvider : BaseProvider, ITemplateProvider
    {
        #region Template Search related
        /// <summary>
        /// Compared against each template's cached CoreVersion in TemplateSearch.AddResult. A
        /// template whose version is strictly greater than this value is dropped, so with 12.0 set,
        /// a 12.0 template is kept and a 12.1 template is skipped.
        /// </summary>
        private double m_FileFormatVersionSupported;

        /// <summary>
        /// Gets the value of the highest file format that the application can read.
        /// Templates created with a higher file format version will not be included in the search results.
        /// </summary>
        public double FileFormatVersionSupported
        {
            get { return m_FileFormatVersionSupported; }
            set { m_FileFormatVersionSupported = value; }
        }

        /// <summary>
        /// These lists are returned by reference from GetTemplateTypes and GetTemplateIndustries,
        /// and ReadOnlineCategories appends to them. Callers therefore see online categories appear
        /// in the same list after it has been handed out.
        /// </summary>
        private List<string> m_TemplateTypes = null;
        private List<string> m_TemplateIndustries = null;

        /// <summary>
        /// Gets the online content provider if available
        /// </summary>
        public ITemplateProvider CyrofenContentProvider
        {
            get
            {
                // This is null when the registered online provider does not implement
                // ITemplateProvider. Every caller in this class checks for null before using it.
                return SearchProviders.Instance.CyrofenContentSearchProvider as ITemplateProvider;
            }
        }

        /// <summary>
        /// Gets the local search provider 
        /// </summary>
        public ITemplateProvider LocalProvider
        {
            get
            {
                // The constructor and IsAvailable dereference this without a null check, so a
                // local provider implementing ITemplateProvider must be registered before this
                // class is built.
                return SearchProviders.Instance.LocalSearchProvider as ITemplateProvider;
            }
        }
        /// <summary>
        /// Shared by every TemplateSearch created from this provider. Each search subscribes to its
        /// events and reconfigures it, so a search only restarts it when the keywords change.
        /// </summary>
        private ITemplateSearch m_OnlineSearch = null;
        /// <summary>
        /// Gets or sets the online content search that is currently running
        /// </summary>
        public ITemplateSearch OnlineSearch { get => m_OnlineSearch; set => m_OnlineSearch = value; }

        private ITemplateSearch m_LocalSearch = null;
        /// <summary>
        /// Gets or sets the local search that is currently running
        /// </summary>
        public ITemplateSearch LocalSearch { get => m_LocalSearch; set => m_LocalSearch = value; }
#endregion

        /// <summary>
        /// Constructs the search provider, Sets up the local content providers and starts initalizing the online content provider
        /// </summary>
        #region Constructor
        public TemplateProvider()
        {
            // Both shared searches are limited to template assets, whatever the caller asks for.
            List<AssetType> assetTypeList = new List<AssetType>();
            assetTypeList.Add(AssetType.Template);

            // The local category lists must be read before the online subscription is made.
            // ReadOnlineCategories appends to them and would fail on null lists.
            LocalSearch = LocalProvider.NewTemplateSearch(null);
            LocalSearch.AssetFilterList = assetTypeList;

            m_TemplateIndustries = LocalProvider.GetTemplateIndustries();
            m_TemplateTypes = LocalProvider.GetTemplateTypes();

            // With no online provider, OnlineSearch stays null. TemplateSearch checks it before
            // subscribing to or resetting the online search.
            if (CyrofenContentProvider != null)
            {
                OnlineSearch = CyrofenContentProvider.NewTemplateSearch(null);
                OnlineSearch.AssetFilterList = assetTypeList;

                (CyrofenContentProvider as SearchDataSource).PropertyChanged +=
                    new PropertyChangedEventHandler(OnContentProviderPropertyChanged);

                // Covers the case where the online provider is already available at construction.
                // A later change to IsAvailable goes through OnContentProviderPropertyChanged
                // instead.
                if (CyrofenContentProvider.IsAvailable)
                {
                    // Runs on a background thread so the online category calls do not block
                    // construction. Being a background thread, it does not keep the process alive
                    // on exit.
                    var thread = new Thread(ReadOnlineCategories);
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
        }
        #endregion

        public override string FeatureID
        {
            get { return "TemplateSearch"; }
        }

        /// <summary>
        /// Gets the id associated with template search
        /// </summary>
        #region Properties
        public override System.Guid Guid
        {
            // A fixed identifier, so every instance reports the same Guid.
            get { return new Guid("{29583FB0-D435-485A-857B-0F1138DDCE6C}"); }
        }

        /// <summary>
        /// Gets the default check-state of the content provider.  This has no effect on the local content provider.
        /// </summary>
        public override bool IsDefaultChecked
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating if this provider supports child folders
        /// </summary>
        public override bool SupportsChildFolders
        {
            get { return false; }
        }

        public override bool IsLibrary
        {
            get { return false; }
        }
#endregion

        /// <summary>
        /// Gets the availability of the local search provider.  We will say the template search if available
        /// if the local content provider is available.
        /// </summary>
        public override bool IsAvailable
        {
            get
            {
                return LocalProvider.IsAvailable;
            }
            // Assignments are ignored on purpose. Availability always comes from the local
            // provider.
            set
            {
                // do nothing
            }
        }

        /// <summary>
        /// Constructs a new search
        /// </summary>
        /// <param name="searchScope">Where to search.  This should be null unless it is a local content provider</param>
        /// <returns>A new Search</returns>
        #region SearchMethods
        public override ISearch NewSearch(ISearchFolder searchScope)
        {
            return new TemplateSearch(this, searchScope);
        }

        /// <summary>
        /// Creates a new template search
        /// </summary>
        /// <param name="searchScope">Where to search.  This should be null unless it is a local content provider</param>
        /// <returns>A new template search</returns>
        public ITemplateSearch NewTemplateSearch(ISearchFolder searchScope)
        {
            // searchScope is ignored and always passed as null, unlike NewSearch, which forwards
            // it.
            return new TemplateSearch(this, null);
        }

        /// <summary>
        ///  Gets a list of the template types
        /// </summary>
        /// <returns>List contains the names of the template types</returns>
        public List<string> GetTemplateTypes()
        {
            return m_TemplateTypes;
        }

        /// <summary>
        /// Gets a list template industrylist
        /// </summary>
        /// <returns>List containing names of template industries</returns>
        public List<string> GetTemplateIndustries()
        {
            return m_TemplateIndustries;
        }

        /// <summary>
        /// Gets the cached character and pixel count for a template
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>The cached properties</returns>
        public CachedMetaData GetCachedMetaData(String filePath)
        {
            CachedMetaData metaData = CyrofenContentProvider == null ? null : CyrofenContentProvider.GetCachedMetaData(filePath);
            if (metaData == null && !filePath.StartsWith("http://"))
            {
                metaData = LocalProvider.GetCachedMetaData(filePath);
            }
            return metaData;
        }
#endregion
        
#region Online Category Cache
        /// <summary>
        /// Gets a dictionary containing the list of search results by category 
        /// </summary>
        public Dictionary<string, SearchList<ISearchResultViewModel>> CategoryDictionary
        {
            // Always null here. GetOnlineCategoryCachedResults returns early when it sees null.
            get { return null; }
        }

        /// <summary>
        /// Gets the percent progress vailue of the cache operation
        /// </summary>
        public double CategoryCacheProgress
        {
            get
            {
                // Always reports the cache as complete, so UpdateProgress treats category-cache
                // progress as finished.
                return 100.0;
            }
        }

        /// <summary>
        /// Notified when the PropertyChange of the online content provider has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnContentProviderPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsAvailable")
            {
                // Runs on the thread that raised the event and repeats the merge on every
                // IsAvailable change. Because the merge skips duplicates, running it again adds
                // nothing new.
                ReadOnlineCategories();
            }
        }
        //This should only be called once
        /// <summary>
        /// Reads the online categories
        /// </summary>
        public void ReadOnlineCategories()
        {
            if (CyrofenContentProvider != null && CyrofenContentProvider.IsAvailable)
            {
                List<string> templateIndustryList = CyrofenContentProvider.GetTemplateIndustries();
                List<string> templateTypeList = CyrofenContentProvider.GetTemplateTypes();
                // Availability is checked again after the two calls. Nothing is merged unless both
                // online lists are non-empty.
                if (CyrofenContentProvider.IsAvailable && templateTypeList.Count > 0 && templateIndustryList.Count > 0)
                {
                    // The constructor's thread and an availability change may merge at the same
                    // time, so one merge runs at a time.
                    lock (m_TemplateTypes)
                    {
                        foreach (string templateType in templateTypeList)
                        {
                            // Exact, case-sensitive match. Entries that differ only in case are both
                            // kept.
                            if (m_TemplateTypes.FindIndex(val => val == templateType) == -1)
                            {
                                m_TemplateTypes.Add(templateType);
                            }
                        }
                        foreach (string templateIndustry in templateIndustryList)
                        {
                            if (m_TemplateIndustries.FindIndex(val => val == templateIndustry) == -1)
                            {
                                m_TemplateIndustries.Add(templateIndustry);
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
