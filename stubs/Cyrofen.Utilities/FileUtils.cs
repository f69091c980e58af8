// Stand-in for the maker's utility library (Cyrofen.Utilities): only the members the providers call.
using System;
using System.IO;
using System.Text;

namespace Cyrofen.Utilities
{
    /// <summary>
    /// File helpers.
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// The local path a Windows shortcut (.lnk) points to, read from the LocalBasePath of its
        /// LinkInfo; null for any other file or a link that cannot be read.
        /// </summary>
        public static string GetShortCutTargetPath(string path)
        {
            if (path == null || string.Compare(Path.GetExtension(path), ".lnk", true) != 0)
                return null;
            try
            {
                byte[] data = File.ReadAllBytes(path);
                int flags = BitConverter.ToInt32(data, 20);
                int offset = 0x4C;
                if ((flags & 0x1) != 0)
                    offset += 2 + BitConverter.ToUInt16(data, offset);
                if ((flags & 0x2) == 0)
                    return null;
                int start = offset + BitConverter.ToInt32(data, offset + 16);
                int end = Array.IndexOf(data, (byte)0, start);
                return Encoding.Default.GetString(data, start, end - start);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
