/*
 * Wraps a local file or folder path in a search-result view model. Constructors pick a folder
 * model when the path is an existing directory and a file model otherwise, and, unless a provider
 * is passed in, attach the local search provider. Most properties test TargetPath against the file
 * system on every read, so their values follow the current disk state rather than state cached at
 * construction. A localized title takes the place of the model's title until a title is assigned.
 */
using System;
using System.IO;
using Cyrofen.Utilities;

namespace Providers {
    public class SearchProviderAttribute : Attribute {
    }

    public class FileSystemItemViewModel : ItemViewModel {
        public FileSystemItemViewModel(string path, string shortCutTargetPath = null,
                                       string localizedTitle = null) : base(
                                           SearchProviders.Instance.LocalSearchProvider, CreateModel(path)) {
            // Only a null argument triggers the lookup; a caller-supplied value, including an
            // empty string, is kept as given.
            if (null == shortCutTargetPath) shortCutTargetPath = FileUtils.GetShortCutTargetPath(path);
            ShortCutTargetPath = shortCutTargetPath;
            m_LocalizedTitle = localizedTitle;
        }

        /// <summary>
        /// Unlike the other constructors, this one leaves ShortCutTargetPath unset.
        /// </summary>
        public FileSystemItemViewModel(IProvider provider, string path) : base(provider, CreateModel(path)) {
        }

        public FileSystemItemViewModel(FileSystemItem fsModel) : base(SearchProviders.Instance.LocalSearchProvider,
                                                                      fsModel) {
            ShortCutTargetPath = FileUtils.GetShortCutTargetPath(fsModel.URI);
        }

        private static ISearchResultItem CreateModel(string path) {
            // Any path that is not an existing directory, including one that does not exist at
            // all, becomes a file item.
            return Directory.Exists(path) ? new FileSystemFolder(path) : (ISearchResultItem)new FileSystemItem(path);
        }

        #region Properties

        public string FileSize {
            get {
                long size = Model.FileSize;
                // Integer division truncates to whole kilobytes, so 1536 bytes gives "1" and 1023
                // gives "0"; a negative size yields null.
                return size < 0 ? null : (size / 1024).ToString();
            }
        }


        public override string Title {
            get {
                return (null != m_LocalizedTitle) ? m_LocalizedTitle : base.Title;
            }
            set {
                // Clearing the localized title lets the newly assigned value show through the
                // getter.
                m_LocalizedTitle = null;
                base.Title = value;
            }
        }

        public override bool IsBorderVisible {
            get {
                string fileName = TargetPath;
                // A folder model fails this cast and has no placeholder thumbnail flags.
                var model = Model as FileSystemItem;
                // A border shows for placeholder thumbnails, or for composite-capable assets
                // except icon and font extensions, compared case-insensitively.
                return (model != null && (model.ShowingNoImageThumb || model.ShowingEmptyThumb)) ||
                    (IsCompositeAvailable && string.Compare(Path.GetExtension(fileName), ".ico", true) != 0 &&
                     string.Compare(Path.GetExtension(fileName), ".otf", true) != 0 &&
                     string.Compare(Path.GetExtension(fileName), ".ttf", true) != 0);
            }
        }

        public override bool IsCompositeAvailable {
            get {
                string path = TargetPath;
                if (!File.Exists(path))
                    return false;

                switch (Model.AssetType) {
                    case AssetType.VectorPattern:
                    case AssetType.BitmapPattern:
                    case AssetType.PhotoFrame:
                    case AssetType.ImageList:
                    case AssetType.Vector:
                    case AssetType.Photo:
                    case AssetType.Template:
                    case AssetType.Font:
                    case AssetType.PhotoObject:
                    case AssetType.Fill:
                        return true;

                    default:
                        return false;
                }
            }
        }

        public bool IsPathAvailable {
            get {
                string path = TargetPath;
                // A bare UNC server path such as \\server, with no backslash after the leading
                // pair, counts as available without touching the file system.
                if (path.StartsWith(@"\\") &&
                    (path.IndexOf(@"\", 2) == -1))
                    return true;
                string root = Directory.GetDirectoryRoot(path);
                // A path that is its own root, such as a drive root, is reported available without
                // an existence check.
                if (root == path)
                    return true;
                // Any other path needs both its root and the path itself to exist.
                return Directory.Exists(root) && ((File.Exists(path)) ||
                                                  (Directory.Exists(path)));
            }
        }

        public override bool CanNavigateTo {
            get { return Provider.IsAvailable && (File.Exists(TargetPath) || Directory.Exists(TargetPath)); }
        }

        public override bool IsDraggable {
            get { return File.Exists(TargetPath) || Directory.Exists(TargetPath); }
        }

        public override bool SupportsActionPopup {
            get {
                return this.Model.AssetType != AssetType.None;
            }
        }

        #endregion

        #region Fields

        private string m_LocalizedTitle = null;

        #endregion
    }
}
