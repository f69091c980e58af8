/*
 * Describes a search source by its title and Guid, tells whether it is available and what its UI
 * allows, and creates searches scoped to one search folder.
 */
using System;

namespace Providers
{
    /// <summary>
    /// A source of search results.
    /// </summary>
    public interface IProvider
    {
        string Title { get; }

        Guid Guid { get; }

        bool IsAvailable { get; }

        bool AllowFoldersDrag { get; }

        bool SupportsActionPopup { get; }

        ISearch NewSearch(ISearchFolder searchScope);

        ISearch NewSearch(ISearchFolder searchScope, bool bSearching);
    }
}
