namespace Providers
{
    /// <summary>
    /// Changes the content of a folder.
    /// </summary>
    public interface ISearchFolderManipulator
    {
    }
}
