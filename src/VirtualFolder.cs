using System.Collections.Generic;

namespace Providers
{
    /// <summary>
    /// A folder of the search UI. A folder that combines providers has no BaseProvider and one
    /// subfolder per provider.
    /// </summary>
    public class VirtualFolder : ISearchFolder
    {
        public string Title { get; set; }

        public string Path { get; set; }

        public IProvider BaseProvider { get; set; }

        public ISearchFolder BaseFolder { get; set; }

        public List<ISearchFolder> MultipleSearchFolders { get; set; }

        public string UserActionFilter { get; set; }

        public string SearchFilter { get; set; }

        public List<VirtualFolder> Subfolders { get; } = new List<VirtualFolder>();
    }
}
