/*
 * Declares a contract with two parameterless, result-less methods for clearing cached data and a
 * thumbnail cache.
 */
namespace Providers
{
    public interface ICyrofenContentProvider
    {
        void ClearCachedData();

        void ClearThumbnailCache();
    }
}
