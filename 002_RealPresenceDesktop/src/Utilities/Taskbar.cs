using System;

namespace RealPresenceDesktop.Utilities
{
    /// <summary>
    /// The Windows taskbar (window class "Shell_TrayWnd").
    /// </summary>
    public static class Taskbar
    {
        private const string TASKBAR_CLASS_NAME = "Shell_TrayWnd";

        /// <summary>
        /// Redraws the taskbar with its notification area at once. The floating toolbars call it
        /// when they come up, so that after a click in the notification area the taskbar does not
        /// stay painted over the new topmost toolbar.
        /// </summary>
        public static void Refresh()
        {
            IntPtr taskbar = NativeMethods.FindWindow(TASKBAR_CLASS_NAME, null);
            if (taskbar == IntPtr.Zero)
            {
                LogManager.Debug("Taskbar::Refresh -- taskbar window not found");
                return;
            }
            PlatformInvokeUSER32.RedrawWindow(taskbar, IntPtr.Zero, IntPtr.Zero,
                PlatformInvokeUSER32.RDW_INVALIDATE | PlatformInvokeUSER32.RDW_ERASE | PlatformInvokeUSER32.RDW_FRAME
                | PlatformInvokeUSER32.RDW_ALLCHILDREN | PlatformInvokeUSER32.RDW_UPDATENOW);
        }
    }
}
