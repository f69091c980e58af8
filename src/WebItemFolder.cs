/*
 * Presents a web item as a read-only folder whose subfolders load lazily. While children are not
 * loaded, HasChildren reports true so the folder can be expanded, and each read of Subfolders
 * starts a one-level search through the provider. SetSubfolders stores a list once and marks
 * children loaded, after which reads just return that list. MediaKeys, in its static constructor,
 * copies volume labels and paths from registry subkeys into a shared Hashtable, skipping any
 * subkey that fails to read.
 */
using System;
using System.Windows;

using Cyrofen.Utilities;

namespace Providers
{
    public class WebItemFolder : WebItem, ISearchFolder
    {
        #region Protected data members
        /// <summary>
        /// Starts empty, so Subfolders returns an empty list until SetSubfolders replaces it.
        /// </summary>
        protected SearchList<ISearchFolder> m_subFolders = new SearchList<ISearchFolder>();
        #endregion

        /// <summary>
        /// Base class for any folder-like web site item.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="id"></param>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="uri"></param>
        /// <param name="compositeURI"></param>
        /// <param name="thumbURI"></param>
        public WebItemFolder(IProvider provider, string id, string title, string description,
            string uri, string compositeURI, string thumbURI) 
            : base(provider, id, title, Providers.AssetType.Unknown, description, uri, compositeURI, thumbURI, title, true, 0)
        {
            // Starting unloaded makes HasChildren report true and makes the first Subfolders read
            // launch a search.
            AreChildrenLoaded = false;        
        }

        #region CLIB.ICompositeURIFetcher Members

        #region IFolderItem implementation
            
        public virtual bool HasChildren
        {
            get
            {
                if (!AreChildrenLoaded)
                {
                    // Since we do not know if it has children or not, let's return true then and
                    // enumerate children when the folder expands to determine if it has children or not.
                    return true;
                }
                else
                {
                    // We know they have been loaded so we can make an informed descision about having them or not
                    return (Subfolders.Count > 0);
                }
            }
        }

        public virtual bool LoadChildrenOnDemand
        {
            get { return true; }
        }

        /// <summary>
        /// Only SetSubfolders sets this to true here; once set, it stays true.
        /// </summary>
        public virtual bool AreChildrenLoaded { get; protected set; }

        public virtual SearchList<ISearchFolder> Subfolders
        {
            get
            {
                // Each read while unloaded starts another search, because only SetSubfolders marks
                // children loaded. The search result is not returned by this getter, so the caller
                // gets whatever list is current, which may still be empty. Any exception from
                // creating or starting the search is swallowed.
                if (!AreChildrenLoaded)
                {
                    try
                    {
                        ISearch search = ProviderInstance.NewSearch(this);
                        // Asks for folders one level down only, capped at 5000 results, with a
                        // match-all wildcard as keywords.
                        search.Recursive = false;
                        search.IncludeFolders = true;
                        search.MaxNumResultsToGet = 5000;
                        search.Keywords = "*.*";
                        search.StartSearch(false);
                    }
                    catch (Exception)
                    {
                    }
                }
                return m_subFolders;
            }
        }

        public void SetSubfolders(SearchList<ISearchFolder> folderList)
        {
            // The first list stored wins, even an empty one; a later call with a new list leaves
            // the first in place.
            if (AreChildrenLoaded)
            {
                // Only once
                return;
            }
            m_subFolders = folderList;
            AreChildrenLoaded = true;
        }

        public virtual ISearchFolderManipulator Manipulator
        {
            get { return null; }
        }

        public virtual ISearchResultItem SearchResultItem
        {
            get { return this; }
        }

        /// <summary>
        /// Walks Subfolders and returns the first subfolder whose Path equals pathToFind ignoring
        /// case, or null if none does. Reading Subfolders here can start a search when children are
        /// not yet loaded.
        /// </summary>
        public virtual ISearchFolder FindSubfolder(string pathToFind)
        {
            foreach (ISearchFolder subFolder in Subfolders)
            {
                if (String.Compare(subFolder.Path, pathToFind, true) == 0)
                {
                    return subFolder;
                }
            }
            return null;
        }
            
        #endregion

        #region CLIB.ICompositeURIResolver Members

        public virtual object Icon
        {
            get 
            {
                // Uses the large shell icon of the common documents folder as the icon for every
                // web folder.
                int iFolderIcon = ShellUtils.GetFolderIconIndex(Cyrofen.Utilities.NativeTypes.CSIDL.CSIDL_COMMON_DOCUMENTS);
                return ShellUtils.GetFolderIcon(iFolderIcon, Cyrofen.Utilities.NativeTypes.SHIL.SHIL_LARGE);
            }
        }

        public override object Thumbnail
        {
            get
            {
                // Falls back to the bundled generic folder image when no small image URL is set.
                // The assignment persists, so base.Thumbnail and later reads see it.
                if (SmallImageUrl == null)
                {
                    SmallImageUrl = "pack://application:,,,/Providers;component/GenericFolderThumb.png";
                }
                return base.Thumbnail;
            }
        }

        /// <summary>
        /// A web folder has no file name of its own, so its title serves as one.
        /// </summary>
        public override string FileName { get { return Title; } }        

        #endregion

        #region ISearchResultItem implementation

        public override void GetProperties(ref ItemProperties props)
        {
            props.Name = Title;
            props.Location = WebsiteUrl;
            props.Descr = Description;
            // The provider title is looked up through the shared SearchProviders registry by this
            // item's provider id.
            IProvider provider = SearchProviders.Instance.FindProviderById(ProviderID);
            props.Provider = provider.Title;
            props.thumbnailUri = Thumbnail.ToString();
        }

        public override bool OnTransfer(ITransferContext context, ITransferTarget target, bool bMove)
        {
            // For the moment, since this is just a web folder.... just don't accept anything
            return false;
        }

        /// <summary>
        /// Always reports failure without writing anything to path or calling progress.
        /// </summary>
        protected override bool Download(string path, Func<long, long, bool> progress = null)
        {
            return false;
        }

        #endregion
        #endregion

        #region ISearchFolder Members

        //ISearchFolder:ISearchResultItem
        public virtual bool CanInvert { get { return true; } }
        //ISearchFolder:ISearchResultItem
        public virtual bool CanAcceptFileDrops { get { return false; } }
        //ISearchFolder:ISearchResultItem
        public virtual bool CanAcceptFolderDrops { get { return false; } }
        //ISearchFolder:ISearchResultItem
        public virtual bool IsReadOnly { get { return true; /* Can't touch this */ } }

        /// <summary>
        /// The folder's identity is its URI, which FindSubfolder matches against and
        /// FullDisplayName shows.
        /// </summary>
        public virtual string Path
        {
            get 
            { 
                return URI; 
            }
        }

        public virtual string FullDisplayName
        {
            get { return Path;  }
        }

        #endregion
    }

    /// <summary>
    /// Maps media volume labels to their folder paths, read once from the local machine registry.
    /// </summary>
    public class MediaKeys
    {
        public static System.Collections.Hashtable KeyMap;

        /// <summary>
        /// Runs once before KeyMap is first used; all errors are caught, so KeyMap can end up empty
        /// or partly filled.
        /// </summary>
        static MediaKeys()
        {
            KeyMap = new System.Collections.Hashtable();
            try
            {
                string sKey = @"SOFTWARE\Cyrofen\Media";
                string sVolLabelKey = @"VolumeLabel";
                string sVolPathKey = @"Path";
                string sContentVolLabel = @"Cyrofen Content";
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(sKey);
                if (key != null)
                {
                    string[] subKeyNames = key.GetSubKeyNames();
                    foreach (string sSubKey in subKeyNames)
                    {
                        try
                        {
                            Microsoft.Win32.RegistryKey mediaKey = key.OpenSubKey(sSubKey);
                            if (mediaKey != null)
                            {
                                // The key is closed even when reading it throws.
                                try
                                {
                                    string sVolumeName = (string)mediaKey.GetValue(sVolLabelKey);
                                    // Trailing backslashes are trimmed, so a stored "D:\Media\"
                                    // becomes "D:\Media".
                                    string sVolumePath = ((string)mediaKey.GetValue(sVolPathKey)).TrimEnd(new char[] { '\\' });
                                    // The first subkey seen with a given label wins; later subkeys
                                    // with the same label are not added.
                                    if (sVolumeName != null && sVolumePath != null
                                        && !KeyMap.ContainsKey(sVolumeName))
                                    {
                                        KeyMap.Add(sVolumeName, sVolumePath);
                                    }
                                    // add special case - "Cyrofen Content" Volume Label is not reported correctly on some machines
                                    else if (string.Compare(sSubKey, sContentVolLabel, true) == 0
                                            && !KeyMap.ContainsKey(sContentVolLabel))
                                    {
                                        // When the label value is missing or already mapped, a
                                        // subkey whose own name matches the content label,
                                        // ignoring case, still maps that label to its path, unless
                                        // the label is already present.
                                        KeyMap.Add(sContentVolLabel, sVolumePath);
                                    }
                                }
                                finally
                                {
                                    // Closed in finally so each subkey handle is released even
                                    // when reading its values throws.
                                    mediaKey.Close();
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    // The parent key is closed only after every subkey has been visited.
                    key.Close();
                }
            }
            catch
            {
            }
        }    };
}
