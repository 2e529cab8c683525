/*
 * Declares user32 functions as static extern methods that call straight into Windows: device
 * contexts and bounds of windows and the desktop, monitor enumeration with details per monitor,
 * and forced window redraws. A device context taken with GetWindowDC is paired with ReleaseDC on
 * the same window handle.
 */
using System;
using System.Runtime.InteropServices;

namespace RealPresenceDesktop.Utilities
{
    /// <summary>
    /// user32 calls of the Utilities classes: window and desktop device contexts for screen
    /// capture (ScreenCaptureUtil), monitor enumeration (DeviceUtils) and the taskbar redraw
    /// (Taskbar).
    /// </summary>
    public class PlatformInvokeUSER32
    {
        /// <summary>
        /// Called once per monitor by EnumDisplayMonitors; returning false stops the enumeration.
        /// </summary>
        public delegate bool MonitorEnumProc(IntPtr hMonitor, IntPtr hdcMonitor, ref CaptureRect lprcMonitor, IntPtr dwData);

        /// <summary>
        /// Flags are OR-ed together for RedrawWindow, e.g. RDW_INVALIDATE | RDW_ERASE |
        /// RDW_ALLCHILDREN gives 0x0085.
        /// </summary>
        public const uint RDW_INVALIDATE = 0x0001;
        public const uint RDW_ERASE = 0x0004;
        public const uint RDW_ALLCHILDREN = 0x0080;
        public const uint RDW_UPDATENOW = 0x0100;
        public const uint RDW_FRAME = 0x0400;

        [DllImport("user32.dll", EntryPoint = "GetDesktopWindow")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", EntryPoint = "GetWindowDC")]
        public static extern IntPtr GetWindowDC(IntPtr ptr);

        /// <summary>
        /// Gives back a device context from GetWindowDC; hWnd must be the window it came from, and
        /// a returned zero means it was not released.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);

        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref CaptureRect rect);

        /// <summary>
        /// With IntPtr.Zero for hdc and lprcClip, every monitor is passed to lpfnEnum with its
        /// rectangle in virtual-screen coordinates.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "EnumDisplayMonitors")]
        public static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumProc lpfnEnum, IntPtr dwData);

        /// <summary>
        /// The structure's size member must hold its size before the call, or the call fails.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetMonitorInfoW", CharSet = CharSet.Unicode)]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, ref DeviceUtils.MONITORINFOEX lpmi);

        [DllImport("user32.dll", EntryPoint = "RedrawWindow")]
        public static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, uint flags);
    }
}
