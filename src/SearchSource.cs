namespace Providers
{
    /// <summary>
    /// Which content a combined search takes its results from.
    /// </summary>
    public enum SearchSource
    {
        LocalAndOnline,
        LocalOnly,
        OnlineOnly
    }
}
