using System;
using System.IO;

namespace Providers
{
    /// <summary>
    /// A local file.
    /// </summary>
    public class FileSystemItem : ISearchResultItem
    {
        private readonly string m_path;

        public FileSystemItem(string path)
        {
            m_path = path;
        }

        public string Title
        {
            get { return Path.GetFileName(m_path); }
        }

        public string URI
        {
            get { return m_path; }
        }

        public AssetType AssetType
        {
            get
            {
                switch (Path.GetExtension(m_path).ToLowerInvariant())
                {
                    case ".cdt":
                        return AssetType.Template;
                    case ".cdr":
                    case ".cmx":
                        return AssetType.Vector;
                    case ".jpg":
                    case ".jpeg":
                    case ".png":
                    case ".bmp":
                    case ".gif":
                    case ".tif":
                    case ".tiff":
                        return AssetType.Photo;
                    case ".ttf":
                    case ".otf":
                        return AssetType.Font;
                    default:
                        return AssetType.None;
                }
            }
        }

        /// <summary>
        /// In bytes; -1 when the file is missing.
        /// </summary>
        public long FileSize
        {
            get { return File.Exists(m_path) ? new FileInfo(m_path).Length : -1; }
        }

        /// <summary>
        /// The file name without extension, so copies of one content file share it.
        /// </summary>
        public string ProviderItemID
        {
            get { return Path.GetFileNameWithoutExtension(m_path); }
        }

        /// <summary>
        /// A downloaded copy named after its online item's Guid is that item.
        /// </summary>
        public Guid UniqueID
        {
            get
            {
                Guid id;
                return Guid.TryParse(ProviderItemID, out id) ? id : Guid.Empty;
            }
        }

        public string LargeImageUrl
        {
            get { return null; }
        }

        public bool ShowingNoImageThumb { get; set; }

        public bool ShowingEmptyThumb { get; set; }
    }
}
