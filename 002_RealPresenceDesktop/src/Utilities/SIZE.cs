/*
 * Holds a width and height pair laid out sequentially, matching the Win32 SIZE structure.
 */
using System.Runtime.InteropServices;

namespace RealPresenceDesktop.Utilities
{
    [StructLayout(LayoutKind.Sequential)]
    public struct SIZE
    {
       public int cx;
       public int cy;
    }
}
