/*
 * Wraps a local directory path as both a result item and a search scope. Title is the last path
 * segment once a trailing separator is trimmed, so a path ending in Templates plus a separator
 * gives Templates. AssetType is None, FileSize is -1 and UniqueID is empty.
 */
using System;

namespace Providers
{
    /// <summary>
    /// A local folder.
    /// </summary>
    public class FileSystemFolder : ISearchResultItem, ISearchFolder
    {
        public FileSystemFolder(string path)
        {
            Path = path;
        }

        public string Title
        {
            get { return System.IO.Path.GetFileName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar)); }
        }

        public string URI
        {
            get { return Path; }
        }

        public string Path { get; private set; }

        public AssetType AssetType
        {
            get { return AssetType.None; }
        }

        public long FileSize
        {
            get { return -1; }
        }

        public string ProviderItemID
        {
            get { return Path; }
        }

        public Guid UniqueID
        {
            get { return Guid.Empty; }
        }

        public string LargeImageUrl
        {
            get { return null; }
        }
    }
}
