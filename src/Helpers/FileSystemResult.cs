using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SearchResultXmlSerializer;
using System.Xml.Serialization;
using System.Xml.Schema;
using Microsoft.Win32;
using System.Threading;
using ShellInterop;
using System.Runtime.InteropServices;
using System.Drawing.Text;
using System.Drawing;

namespace Providers.Helpers
{
    /// <summary>
    /// Tracks and validates file system results.
    /// </summary>
    public class  FileSystemResult : IconicObject, ISearchResult, IXmlSerializable
    {
        private string              _path;
        private string              m_ShortCutTargetPath;
        private string              m_title;
        private Visibility          m_Visibility = Visibility.Visible;
        private BitmapImage         _fullImage   = null;
        private bool                m_borderVisible = false;
        private ImageSource         m_Thumbnail  = null;
        private bool                bRealThumbLoaded    = false;
        private bool                bLoadingRealThumb   = false;
        /// <summary>
        /// Read once per process from SystemRoot; path comparisons against it are ordinal, so a
        /// different spelling or a trailing separator will not match.
        /// </summary>
        private static string       kSystemFontFolder = Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), "Fonts");

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemResult"/> class.
        /// </summary>
        public FileSystemResult()
        {}

        /// <summary>
        /// Parameterization constructor.
        /// </summary>
        /// <param name="path">The path to the result item.</param>
        public FileSystemResult(string path)
        {
            _path = path;
            // Images that can show a full image get a border straight away; the thumbnail loaders
            // may change this later.
            IsBorderVisible = IsCompositeAvailable;
            LoadTitle();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemResult"/> class from a given file path
        /// and target shortCut path.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <param name="shortCutTargetPath">The path of the file/folder referenced by the short cut.</param>
        public FileSystemResult(string path, string shortCutTargetPath)
        {
            _path = path;
            m_ShortCutTargetPath = shortCutTargetPath;
            IsBorderVisible = IsCompositeAvailable;
            LoadTitle();
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        /// <summary>
        /// Loads the title from the resulting path.
        /// </summary>
        private void LoadTitle()
        {
            if (IsRootUNCPath)
            {
                // For "\\server" this drops the leading two backslashes, giving "server".
                Title = _path.Substring(2);
            }
            else
            {
                string extension = Path.GetExtension(_path).ToUpper();

                // Font files get their family name in place of the shell display name, which for
                // fonts can be the file name.
                if (extension == ".TTF" || extension == ".OTF")
                {
                    Title = GetFontName(_path);
                }
                else
                {
                    Shell32.SHFILEINFO shFileInfo = new Shell32.SHFILEINFO();
                    if (Shell32.SHGetFileInfo(_path, 0, ref shFileInfo, Marshal.SizeOf(typeof(Shell32.SHFILEINFO)), Shell32.SHGFI.SHGFI_DISPLAYNAME) != IntPtr.Zero)
                    {
                        Title = shFileInfo.szDisplayName;
                        // The path is root, and we have to avoid invalid characters.
                        if (_path == Path.GetPathRoot(_path))
                        {
                            // Display names of drive roots can carry "?" characters, which are
                            // stripped here.
                            Title = Title.Replace("?", "");
                        }
                    }
                    else
                    {
                        // Something went wrong - fall back to browser clone mode.
                        Title = Path.GetFileName(_path);
                        // GetFileName is empty for paths ending in a separator, for example
                        // "C:\Data\", so the last directory name is used.
                        if (Title == "")
                        {
                            DirectoryInfo dir = new DirectoryInfo(_path);
                            Title = dir.Name.TrimEnd(Path.DirectorySeparatorChar);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the font name. For system fonts, the registry is searched for the font family name using the font file name.
        /// </summary>
        /// <param name="fontPath">Path of the font.</param>
        /// <returns>Font family name.</returns>
        private string GetFontName(string fontPath)
        {
            string fontFileName = Path.GetFileName(fontPath).ToUpper();

            try
            {
                // Only files directly inside the system font folder are looked up in the registry,
                // by file name, because they are registered there under their display name.
                if (Path.GetDirectoryName(fontPath) == Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), "Fonts"))
                {
                    RegistryKey fonts = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Fonts");
                    foreach (string fontName in fonts.GetValueNames())
                    {
                        string file = fonts.GetValue(fontName).ToString().ToUpper();
                        // Registry values may hold a bare file name or a full path; only the
                        // upper-cased file name part is compared.
                        if (Path.GetFileName(file) == fontFileName)
                        {
                            fonts.Close();
                            // fonts is null when the key is missing, which throws here and falls
                            // through to the catch, giving the file name back.
                            return fontName;
                        }
                    }
                    fonts.Close();
                }

                using (PrivateFontCollection fontCollection = new PrivateFontCollection())
                {
                    fontCollection.AddFontFile(fontPath);
                    // Only the first family of a collection file is used.
                    return fontCollection.Families[0].Name;
                }
            }
            catch (Exception) { }

            // This is reached only when every lookup fails, giving the upper-cased file name, for
            // example "ARIAL.TTF".
            return fontFileName;
        }
        
        #region Providers.SearchResult
        /// <summary>
        /// Gets the URI.
        /// </summary>
        /// <value>The URI.</value>
        public string URI
        {
            get { return _path; }
        }

        /// <summary>
        /// Returns a string representation of the resulting item.
        /// </summary>
        /// <returns>String representation of the resulting item.</returns>
        public override string ToString()
        {
            return Title;
        }

        /// <summary>
        /// Returns the provider guid.
        /// </summary>
        /// <value>The provider unique identifier.</value>
        public Guid              ProviderGuid   
        {
            get { return SearchProviders.kFileSystemProviderGuid; }
        }
        #endregion

        /// <summary>
        /// The folder the resulting item resides in.
        /// </summary>
        public string            Folder      
        {
            // Null for a root path such as "C:\".
            get { return Path.GetDirectoryName(_path); }        
        }

        /// <summary>
        /// Gets the path of the file/folder referenced by the short cut.
        /// </summary>
        /// <value>The short cut target path.</value>
        public string            ShortCutTargetPath 
        { 
            get { return m_ShortCutTargetPath; } 
        }

        /// <summary>
        /// The path to the target the this item references.
        /// </summary>
        public string            TargetPath
        {
            // Shortcuts resolve to their target; any other item is its own target.
            get { return ShortCutTargetPath ?? URI; }
        }

        /// <summary>
        /// Checks if this is the root UNC path ( \\server ).
        /// </summary>
        /// <value><c>true</c> if this is the root UNC path, otherwise <c>false</c>.</value>
        public bool              IsRootUNCPath
        {
            // True only for "\\server" with no further separator; "\\server\share" is false.
            get { return _path.StartsWith(@"\\") && _path.IndexOf(@"\", 2) == -1; }
        }

        /// <summary>
        /// Gets whether this thing is to be displayed on screen.
        /// Actually checks the state of the Visibility so that the UI thread isn't blocked in the Getter.
        /// This is a bit unconventional, since the physical property might not be accurate at the moment.
        /// </summary>
        /// <value><c>true</c> if visible, otherwise <c>false</c>.</value>
        public Visibility Visible
        {
            get { return m_Visibility; }
            set
            {
                // Hiding a result drops its images to free memory; showing it again reloads them
                // on the next read.
                m_Visibility = value;

                if (m_Visibility != Visibility.Visible)
                {
                    _fullImage      = null;
                    m_Thumbnail     = null;
                    // bLoadingRealThumb is not reset here, so a load still running can store a
                    // thumbnail after the item has been hidden.
                    bRealThumbLoaded= false;
                }
            }
        }

        /// <summary>
        /// Gets the full image.
        /// </summary>
        /// <value>The full image.</value>
        public BitmapImage       FullImage
        {
            get 
            {
                // A failed load is not cached, so every read after a failure tries to decode the
                // file again.
                if (_fullImage == null)
                {
                    try
                    {
                        _fullImage = new BitmapImage(new Uri(URI));
                        // Frozen so it can be used from threads other than the one that made it.
                        _fullImage.Freeze();
                    }
                    catch
                    {
                    }
                }

                return _fullImage;
            }            
        }

        /// <summary>
        /// Gets the size of the file in KB.
        /// </summary>
        /// <value>The size of the file in KB.</value>
        public string            FileSize
        {
            get
            {
                FileInfo info = new FileInfo(URI);
                // Integer division rounds down: 1500 bytes gives "1". This throws when the path is
                // not a file.
                return ( info.Length / 1024 ).ToString();
            }
        }

        /// <summary>
        /// Gets the logo.
        /// </summary>
        /// <value>The logo.</value>
        public Uri               Logo
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the thumbnail URI.
        /// </summary>
        /// <value>The thumbnail URI.</value>
        public string            ThumbnailURI
        {
            get 
            { 
                return null; 
            }
        }

        /// <summary>
        /// Gets the composite URI.
        /// </summary>
        /// <value>The composite URI.</value>
        public string            CompositeURI
        {
            get 
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the purchase URI.
        /// </summary>
        /// <value>The purchase URI.</value>
        public string            PurchaseURI
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a border is to be drawn around the search results.
        ///  e.g. when a big image has to be displayed.
        /// </summary>
        /// <value><c>true</c> if this instance is border visible; otherwise, <c>false</c>.</value>
        public bool              IsBorderVisible
        {
            get { return m_borderVisible; }
            set { m_borderVisible = value; }
        }

        /// <summary>
        /// Gets a value indicating whether a composite view of this SearchResult is available.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is composite available; otherwise, <c>false</c>.
        /// </value>
        public bool              IsCompositeAvailable
        {
            get 
            { 
                // First check if the object exists
                if (!File.Exists(_path))
                    return false;

                // Then check if the extension is valid
                string extension = Path.GetExtension(_path);
                // Compared case-insensitively; files with other extensions show only a thumbnail
                // and no border to begin with.
                return
                    0 == string.Compare(extension, ".jpg", true) ||
                    0 == string.Compare(extension, ".png", true) ||
                    0 == string.Compare(extension, ".bmp", true) ||
                    0 == string.Compare(extension, ".tif", true) ||
                    0 == string.Compare(extension, ".gif", true) ||
                    0 == string.Compare(extension, ".ico", true) ||
                    0 == string.Compare(extension, ".wdp", true) ||
                    0 == string.Compare(extension, ".cdr", true) ||
                    0 == string.Compare(extension, ".cdt", true) ||
                    0 == string.Compare(extension, ".cmx", true) ||
                    0 == string.Compare(extension, ".des", true) ||
                    0 == string.Compare(extension, ".cpt", true);
            }
        }

        /// <summary>
        /// Gets a composite information bitmap for this search result.
        /// </summary>
        /// <value>The composite.</value>
        public object            Composite
        {
            get 
            {
                // Reading FullImage tries to decode any path, not only image extensions, so a
                // failed decode here costs one attempt per read.
                if (FullImage != null)
                    return FullImage;
                return Thumbnail;
            }
        }

        /// <summary>
        /// Gets the warning icon.
        /// </summary>
        /// <value>The warning icon.</value>
        public object            WarningThumbnail
        {
            get
            {
                Icon icon = SystemIcons.Warning;
                return Imaging.CreateBitmapSourceFromHIcon(
                    icon.Handle,
                    System.Windows.Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
        }

        /// <summary>
        /// Gets a value indicating whether the path is available.
        /// </summary>
        /// <value><c>true</c> if the path is available; otherwise, <c>false</c>.</value>
        public bool              IsPathAvailable
        {
            get
            {
                if (IsRootUNCPath)
                    return true;

                // *** Root directory is always available - but may not
                // *** respond to Directory.Exists()
                string RootDir = Directory.GetDirectoryRoot(_path);
                // The comparison is exact, so "C:" against the root "C:\" falls through to the
                // Exists checks.
                if (RootDir == _path)
                    return true;

                // *** If the root is available, check the rest of the path
                return Directory.Exists( RootDir ) &&
                       (File.Exists(_path) || Directory.Exists(_path));
            }
        }

        /// <summary>
        /// Gets the file thumbnail.
        /// </summary>
        /// <value>The file thumbnail.</value>
        public object            Thumbnail
        {
            get 
            {
                // Once a real thumbnail is loaded it is returned without touching the disk again.
                if (bRealThumbLoaded)
                    return m_Thumbnail;

                if (!IsPathAvailable)
                    return null;
          
                // The flag stops a second load while one is running; hidden items load nothing.
                if (!bLoadingRealThumb && Visible == Visibility.Visible)
                {
                    bLoadingRealThumb = true;

                    // Get as much as we can right away.
                    LoadThumbMTA();

                    // If we couldn't get any real results, then we're going to have to show
                    // an error image and wait until the STA thread can come through and bail us out.
                    // Good news: the initial MTA call will give us the FFI icon.
                    // Bad news: we won't always know that we're a folder.
                    if (m_Thumbnail == null)
                    {
                        // Start a new STA Thread to set our icon correctly.
                        Thread thread = new Thread(new ThreadStart(() => { LoadThumbSTA(); }));
                        // Icon extraction through the shell's COM interfaces needs a
                        // single-threaded apartment, which thread-pool and other MTA threads do
                        // not provide.
                        thread.SetApartmentState(ApartmentState.STA);

                        // Show an empty thumbnail until the STA thread has finished. It is stored
                        // before the thread starts, so it cannot overwrite the thread's thumbnail.
                        m_Thumbnail = new BitmapImage(new Uri("pack://application:,,,/Providers;component/EmptyThumb.png", UriKind.Absolute));
                        // The placeholder is frozen so the binding can read it while the STA
                        // thread replaces it.
                        m_Thumbnail.Freeze();
                        thread.Start();
                    }
                }

                return m_Thumbnail;
            }
        }

        public void LoadThumbMTA()
        {
            try
            {
                if (Visible == Visibility.Visible)
                {
                    ImageSource returnSource = null;
                    // A "\\server" root has no file system item of its own, so the icon for the
                    // computer's drives is used.
                    if (IsRootUNCPath)
                    {
                        returnSource = LoadRootUNCThumb();
                    }
                    else
                    {
                        returnSource = LoadThumbFromThumbnailInterfaces();
                    }

                    // If we didn't find a thumbnail, try loading the old way.
                    if (returnSource == null)
                    {
                        returnSource = LoadThumbFromIconInterfaces();
                    }

                    // Freeze and notify on whatever we got back.
                    if (returnSource != null)
                    {
                        returnSource.Freeze();
                        m_Thumbnail = returnSource;
                        bRealThumbLoaded = true;
                        NotifyPropertyChanged("Thumbnail");
                        NotifyPropertyChanged("IsBorderVisible");
                        // The loading flag is cleared only on success; when nothing is found it
                        // stays set until LoadThumbSTA ends.
                        bLoadingRealThumb = false;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public ImageSource LoadThumbFromThumbnailInterfaces()
        {
            ImageSource returnSource = null;

            // Major version 6 and above is the first to have IShellItemImageFactory; older systems
            // go straight to IExtractImage.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                Shell32.SIIGBF options = Shell32.SIIGBF.SIIGBF_THUMBNAILONLY;

                // If the item is a folder and doesn't have a cached image of itself,
                // doing a non-thumbnail lookup is going to cause too much I/O. We'll
                // just need to load the file icon later.
                if (Directory.Exists(_path))
                {
                    // Folders are asked only for images already in the thumbnail cache, to avoid
                    // heavy I/O.
                    options |= Shell32.SIIGBF.SIIGBF_INCACHEONLY;
                }

                returnSource = Shell.GetThumbnailFromIShellItemImageFactory(_path, (int)options);

                // use a temp folder to avoid $FONTS IShellItemImageFactory bugs
                if (returnSource == null && Path.GetDirectoryName(_path) == kSystemFontFolder)
                {
                    string tempPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(_path));
                    // A copy left in the temp folder is overwritten.
                    File.Copy(_path, tempPath, true);
                    try
                    {
                        returnSource = Shell.GetThumbnailFromIShellItemImageFactory(tempPath, (int)options);
                    }
                    finally
                    {
                        // The temp copy is removed even when the thumbnail call throws.
                        File.Delete(tempPath);
                    }
                }

                // Then fallback to an old method.
                if (returnSource == null)
                {
                    returnSource = Shell.GetThumbnailFromIThumbnailProvider(_path);
                }
            }

            // Then fallback to an old method.
            if (returnSource == null)
            {
                returnSource = Shell.GetThumbnailFromIExtractImage(_path);
            }

            return returnSource;
        }

        public ImageSource LoadThumbFromIconInterfaces()
        {
            // Icons are never bordered; only LoadThumbSTA's NoThumb fallback turns the border back
            // on.
            IsBorderVisible = false;

            ImageSource returnSource = null;

            // If this is Vista, try using the shell to get a larger icon.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                returnSource = Shell.GetThumbnailFromIShellItemImageFactory(_path, (int)Shell32.SIIGBF.SIIGBF_ICONONLY);
            }

            // Either it's not vista, or the larger icon wasn't available, so try falling back to a smaller one.
            if (returnSource == null)
            {
                // SHIL_JUMBO exists only from version 6 on, so older systems get the extra-large
                // list.
                Shell32.SHIL shilResult = Environment.OSVersion.Version.Major >= 6 ? Shell32.SHIL.SHIL_JUMBO : Shell32.SHIL.SHIL_EXTRALARGE;
                int iIcon = ShellUtils.GetFolderIconIndex(_path);
                returnSource = ShellUtils.GetFolderIcon(iIcon, shilResult);
            }

            return returnSource;
        }

        public void LoadThumbSTA()
        {
            try
            {
                if (Visible == Visibility.Visible)
                {
                    ImageSource returnSource = Shell.GetThumbnailFromIExtractIcon(_path);
                    if (returnSource == null)
                    {
                        // Fall back to the NoThumb image
                        returnSource = new BitmapImage(new Uri("pack://application:,,,/Providers;component/NoThumb.png", UriKind.Absolute));
                        // The border frames the NoThumb placeholder.
                        IsBorderVisible = true;
                    }

                    returnSource.Freeze();
                    m_Thumbnail = returnSource;
                    bRealThumbLoaded = true;
                    NotifyPropertyChanged("Thumbnail");
                    NotifyPropertyChanged("IsBorderVisible");
                }
            }
            catch (Exception)
            {
            }

            // Cleared even after a failure, so a later read of Thumbnail can start a new load when
            // no real thumbnail was stored.
            bLoadingRealThumb = false;
        }

        public ImageSource LoadRootUNCThumb()
        {
            int iIcon = ShellUtils.GetFolderIconIndex(CSIDL.CSIDL_DRIVES);
            return ShellUtils.GetFolderIcon(iIcon, Environment.OSVersion.Version.Major >= 6 ? Shell32.SHIL.SHIL_JUMBO :  Shell32.SHIL.SHIL_EXTRALARGE);
        }

        #region IXmlSerializable Members

        /// <summary>
        /// Writes the specified writer.
        /// </summary>
        /// <param name="writer">The XML writer to serialize data to.</param>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("path", _path);
        }

        /// <summary>
        /// Reads from the specified reader.
        /// </summary>
        /// <param name="reader">XML reader containing a serialized version of this class.</param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            _path = reader.GetAttribute("path");
            // Only the path is stored, so the title is loaded from it as the constructors do.
            LoadTitle();
            // Skip moves past the whole element so the reader is left on the next sibling.
            reader.Skip();
        }

        /// <summary>
        /// This method is reserved and should not be used. When implementing the IXmlSerializable interface, you should return null (Nothing in Visual Basic) from this method, and instead, if specifying a custom schema is required, apply the XmlSchemaProviderAttribute to the class.
        /// </summary>
        /// <returns>
        /// An XmlSchema that describes the XML representation of the object that is produced by the WriteXml method and consumed by the ReadXml method.
        /// </returns>
        public XmlSchema GetSchema()
        {
            return null;
        }
        #endregion
    }
}
