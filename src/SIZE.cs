/*
 * Holds two integers, cx then cy, laid out in order for native calls.
 */
using System.Runtime.InteropServices;

namespace Providers
{
    [StructLayout(LayoutKind.Sequential)]
    public struct SIZE
    {
        public int cx;
        public int cy;

        public SIZE(int cx, int cy)
        {
            this.cx = cx;
            this.cy = cy;
        }
    }

}
