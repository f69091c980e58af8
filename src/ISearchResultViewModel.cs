namespace Providers
{
    /// <summary>
    /// What a result list shows of one search result.
    /// </summary>
    public interface ISearchResultViewModel
    {
        string Title { get; }

        string URI { get; }

        ISearchResultItem Model { get; }
    }
}
