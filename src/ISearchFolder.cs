namespace Providers
{
    /// <summary>
    /// A place to search in.
    /// </summary>
    public interface ISearchFolder
    {
        string Title { get; }

        string Path { get; }
    }
}
