using System;

namespace Providers
{
    /// <summary>
    /// The model of one search result.
    /// </summary>
    public interface ISearchResultItem
    {
        string Title { get; }

        string URI { get; }

        AssetType AssetType { get; }

        /// <summary>
        /// In bytes; negative when unknown.
        /// </summary>
        long FileSize { get; }

        Guid UniqueID { get; }

        string ProviderItemID { get; }

        string LargeImageUrl { get; }
    }
}
