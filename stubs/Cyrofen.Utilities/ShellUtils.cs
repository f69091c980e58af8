// Stand-in for the maker's utility library (Cyrofen.Utilities): only the members the providers call.
// It stands in for the Windows shell's system image list, which does not exist here.
using System.Drawing;

namespace Cyrofen.Utilities
{
    /// <summary>
    /// Folder icons of the shell's image list.
    /// </summary>
    public static class ShellUtils
    {
        /// <summary>
        /// The image list index of a special folder's icon.
        /// </summary>
        public static int GetFolderIconIndex(NativeTypes.CSIDL folder)
        {
            return (int)folder;
        }

        /// <summary>
        /// A blank placeholder image of the image list's size (32x32 for SHIL_LARGE).
        /// </summary>
        public static object GetFolderIcon(int iconIndex, NativeTypes.SHIL imageList)
        {
            int size = imageList == NativeTypes.SHIL.SHIL_LARGE ? 32 : 16;
            return new Bitmap(size, size);
        }
    }
}
