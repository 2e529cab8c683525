/*
 * Copies the pixels of a whole screen or of one window into a managed bitmap through GDI. In
 * Screen mode the handle argument is not used as a window; it is turned into an int for
 * DeviceUtils.GetScreenBounds, and the desktop window's device context is the source. In the other
 * modes the given or foreground window is copied from its own window DC. Both paths create a
 * memory DC and a compatible bitmap, blit into it, release the DCs, wrap the bitmap with
 * Image.FromHbitmap and delete the GDI handle. The out rectangle is set on every path, even when
 * null is returned.
 */
using System;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows;
using System.Drawing;

using RealPresenceDesktop.View;

using View = RealPresenceDesktop.View;

namespace RealPresenceDesktop.Utilities
{
    public class ScreenCaptureUtil
    {
        /// <summary>
        /// Static, so every instance shares it. It holds the GDI bitmap handle only between its
        /// creation and DeleteObject within one Capture call.
        /// </summary>
        protected static IntPtr m_HBitmap;

        public System.Drawing.Bitmap Capture(enmScreenCaptureMode screenCaptureMode, IntPtr hWnd, out Rectangle wndRect)
        {
            IntPtr hwnd = hWnd;

            if (screenCaptureMode == enmScreenCaptureMode.Screen)
            {
                //Full Screen
                hwnd = PlatformInvokeUSER32.GetDesktopWindow();
                int flags = hWnd.ToInt32();
                System.Drawing.Rectangle bounds = DeviceUtils.GetScreenBounds(flags);
            
                // Converts edge coordinates to width and height. Bounds with Left 1920, Top 0,
                // Right 3840 and Bottom 1080 give a rectangle at (1920, 0) sized 1920 by 1080.
                wndRect = new System.Drawing.Rectangle(bounds.Left, bounds.Top, bounds.Right - bounds.Left, bounds.Bottom - bounds.Top);

                IntPtr hDest = PlatformInvokeUSER32.GetWindowDC(hwnd);
                IntPtr hDC = PlatformInvokeGDI32.CreateCompatibleDC(hDest);
                m_HBitmap = PlatformInvokeGDI32.CreateCompatibleBitmap(hDest, bounds.Right - bounds.Left, bounds.Bottom - bounds.Top);
                if (m_HBitmap != IntPtr.Zero)
                {
                    IntPtr hOld = PlatformInvokeGDI32.SelectObject(hDC, m_HBitmap);
                    // The source offset is the screen's own corner on the desktop DC. A secondary
                    // monitor is therefore copied from its place in desktop coordinates rather
                    // than from the origin.
                    PlatformInvokeGDI32.BitBlt(hDC, 0, 0, bounds.Right - bounds.Left, bounds.Bottom - bounds.Top, hDest, bounds.Left, bounds.Top, PlatformInvokeGDI32.SRCCOPY);
                    // The old object is selected back before DeleteDC so that the memory DC
                    // releases the bitmap. Only then can the bitmap be wrapped and deleted.
                    PlatformInvokeGDI32.SelectObject(hDC, hOld);
                    PlatformInvokeGDI32.DeleteDC(hDC);
                    PlatformInvokeUSER32.ReleaseDC(hwnd, hDest);

                    // FromHbitmap builds a managed copy of the pixels, which is why the GDI bitmap
                    // can be deleted right after.
                    System.Drawing.Bitmap screenBmp = System.Drawing.Image.FromHbitmap(m_HBitmap);
                    PlatformInvokeGDI32.DeleteObject(m_HBitmap);
                    return screenBmp;
                }
            }
            else
            {
                // Any mode other than Screen or TopMostWindow keeps the handle passed in by the
                // caller.
                if (screenCaptureMode == enmScreenCaptureMode.TopMostWindow)
                {
                    //TopMostWindow
                    hwnd = PlatformInvokeUSER32.GetForegroundWindow();
                }

                CaptureRect rect = new CaptureRect();
                PlatformInvokeUSER32.GetWindowRect(hwnd, ref rect);

                wndRect = new System.Drawing.Rectangle(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);

                IntPtr hDest = PlatformInvokeUSER32.GetWindowDC(hwnd);

                IntPtr hDC = PlatformInvokeGDI32.CreateCompatibleDC(hDest);

                m_HBitmap = PlatformInvokeGDI32.CreateCompatibleBitmap(hDest, rect.Right - rect.Left, rect.Bottom - rect.Top);
                if (m_HBitmap != IntPtr.Zero)
                {
                    IntPtr hOld = PlatformInvokeGDI32.SelectObject(hDC, m_HBitmap);
                    // GetWindowDC covers the whole window including its frame, which matches the
                    // area GetWindowRect reports, so the copy starts at the DC origin.
                    PlatformInvokeGDI32.BitBlt(hDC, 0, 0, rect.Right - rect.Left, rect.Bottom - rect.Top, hDest, 0, 0, PlatformInvokeGDI32.SRCCOPY);
                    PlatformInvokeGDI32.SelectObject(hDC, hOld);
                    PlatformInvokeGDI32.DeleteDC(hDC);
                    PlatformInvokeUSER32.ReleaseDC(hwnd, hDest);

                    System.Drawing.Bitmap wndBmp = System.Drawing.Image.FromHbitmap(m_HBitmap);
                    PlatformInvokeGDI32.DeleteObject(m_HBitmap);
                    return wndBmp;
                }
           }

           // Reached only when CreateCompatibleBitmap returned zero. The out rectangle still holds
           // the computed bounds.
           return null;
        }
    }
}
