using System;
using System.ComponentModel;
using Cyrofen.Utilities;
using System.Windows.Threading;
using Providers.Helpers;

namespace Providers
{
    /// <summary>
    /// Hybrid provider class.
    /// </summary>
    public class HybridProvider : BaseProvider
    {
        private double m_fileFormatVersionSupported;

        // we are interested to get the UI thread Dispatcher in the HybridSearch
        private Dispatcher m_uiThread;

        /// <summary>
        /// Constructs the provider.
        /// </summary>
        public HybridProvider()
        {
        }

        #region properties
        /// <summary>
        /// Identifies this provider as the hybrid search feature; the Guid below is fixed and must
        /// stay stable across runs.
        /// </summary>
        public override string FeatureID => "HybridSearch";

        public override Guid Guid
        {
            get
            {
                return new Guid("29583fb0-d435-485a-857b-0f1138ddce6c");
            }
        }

        public override bool IsDefaultChecked => false;

        public override bool SupportsChildFolders => false;

        public override bool IsLibrary => false;

        /// <summary>
        /// Gets or sets the file version supported by this hybrid provider.
        /// </summary>
        public double FileFormatVersionSupported
        {
            get
            {
                return m_fileFormatVersionSupported;
            }
            set
            {
                m_fileFormatVersionSupported = value;
            }
        }

        /// <summary>
        /// Gets or sets the dispatcher object, which is our ui thread
        /// </summary>
        public Dispatcher UIThread
        {
            get
            {
                return m_uiThread;
            }
            set
            {
                m_uiThread = value;
            }
        }

        /// <summary>
        /// Always reports available and ignores assignments, so the hybrid provider is never
        /// disabled by availability changes.
        /// </summary>
        public override bool IsAvailable
        {
            get
            {
                // Hybrid provider doesn't need to check the flag IsAvailable.
                return true;
            }
            set
            {
                // no operation
            }
        }

        #endregion

        /// <summary>
        /// A folder that is not a VirtualFolder yields no search at all, so callers must handle
        /// null.
        /// </summary>
        public override ISearch NewSearch(ISearchFolder searchScope, bool bSearching)
        {
            VirtualFolder vFolder = searchScope as VirtualFolder;
            if (vFolder == null)
                return null;

            // if the vFolder has a base provider, then use that provider
            if (vFolder.BaseProvider != null)
            {
                // A folder backed by a single provider bypasses the hybrid merge and gets that
                // provider's own search, with the virtual folder's filters copied onto it.
                ISearch enabledProviderSearch = vFolder.BaseProvider.NewSearch(vFolder.BaseFolder, bSearching);
                enabledProviderSearch.MultipleSearchFolders = vFolder.MultipleSearchFolders;
                enabledProviderSearch.UserActionFilter = vFolder.UserActionFilter;

                enabledProviderSearch.SearchFilter = vFolder.SearchFilter;

                return enabledProviderSearch;
            }
            else
            {
                // Make sure to use our UI dispatcher object
                return new HybridSearch(vFolder, bSearching, UIThread);
            }
        }

        /// <summary>
        /// Receives notifications when a child online provider notifies NotifyPropertyChanged.
        /// </summary>
        /// <param name="sender">The provider object which raised the event.</param>
        /// <param name="e">Information about the event that was raised.</param>
        public void OnContentProviderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the IsAvailable change is singled out; it currently triggers nothing.
            if (e.PropertyName == "IsAvailable")
            {
            }
        }
    }
}
