// Stand-in for the maker's utility library (Cyrofen.Utilities): only the members the providers call.
namespace Cyrofen.Utilities
{
    /// <summary>
    /// The Windows shell constants the providers name.
    /// </summary>
    public static class NativeTypes
    {
        public enum CSIDL
        {
            CSIDL_COMMON_DOCUMENTS = 0x2E
        }

        public enum SHIL
        {
            SHIL_LARGE = 0
        }
    }
}
