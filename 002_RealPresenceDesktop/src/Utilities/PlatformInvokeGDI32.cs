using System;
using System.Runtime.InteropServices;

namespace RealPresenceDesktop.Utilities
{
    /// <summary>
    /// gdi32 calls used to copy the screen or a window into a bitmap (ScreenCaptureUtil) and to
    /// free the bitmaps made for it.
    /// </summary>
    public class PlatformInvokeGDI32
    {
        /// <summary>
        /// BitBlt raster operation: copies the source rectangle as it is.
        /// </summary>
        public const int SRCCOPY = 0x00CC0020;

        [DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
        public static extern bool DeleteDC(IntPtr hDc);

        [DllImport("gdi32.dll", EntryPoint = "BitBlt")]
        public static extern bool BitBlt(IntPtr hdcDest, int xDest, int yDest, int wDest, int hDest, IntPtr hdcSource, int xSrc, int ySrc, int RasterOp);

        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleBitmap")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll", EntryPoint = "SelectObject")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr bmp);

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
