using System;
using System.Runtime.InteropServices;

namespace RealPresenceDesktop
{
    /// <summary>
    /// P/Invoke declarations for user32 and kernel32 functions.
    /// </summary>
    internal class NativeMethods
    {
        public struct POINT
        {
          public int x;
          public int y;

          public POINT(int x, int y)
          {
            this.x = x;
            this.y = y;
          }
        }

        /// <summary>
        /// A class rather than a struct, so it is passed by reference to GetMonitorInfo. cbSize
        /// must hold the structure size before the call, which the initializer ensures.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
             {
                 public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
                 public RECT rcMonitor = new RECT();
                 public RECT rcWork = new RECT();
                 public int dwFlags = 0;
             }

        /// <summary>
        /// Set cbSize to SizeOf before calling GetLastInputInfo. dwTime receives the tick count of
        /// the last input event.
        /// </summary>
        public struct LASTINPUTINFO
             {
                 [MarshalAs(UnmanagedType.U4)]
                 public Int32 cbSize;
                 [MarshalAs(UnmanagedType.U4)]
                 public Int32 dwTime;
                 public static readonly int SizeOf = Marshal.SizeOf(typeof(LASTINPUTINFO));
             }
        
            /// <summary>
            /// Messages sent to this handle go to every top-level window.
            /// </summary>
            public const int HWND_BROADCAST = 0xFFFF;
            //MUST equal VCDefines.MSG_SHOWME
            public static readonly int WM_SHOWME = RegisterWindowMessage("WM_SHOWME");
            /// <summary>
            /// RegisterWindowMessage returns the same id for the same string in every process, so
            /// sender and receiver agree on the value.
            /// </summary>
            public static readonly int MSG_FULLSCREEN = RegisterWindowMessage("MSG_FULLSCREEN");
            /// <summary>
            /// The payload is described by a COPYDATASTRUCT passed in lparam.
            /// </summary>
            public const int WM_COPYDATA = 74;   // used to send messages to close down an application in a more graceful manner
            /// <summary>
            /// Used with ChangeWindowMessageFilter to let the message pass the filter from
            /// lower-integrity processes.
            /// </summary>
            public const int MSGFLT_ADD = 1;
            public const string processWindowName="Dratavia RealPresence Desktop";
            
            /// <summary>
            ///  Post a Windows Message
            /// </summary>
            [DllImport("user32")]
            public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
            
            /// <summary>
            ///  register window message
            /// </summary>
            [DllImport("user32", CharSet=CharSet.Auto)]
            public static extern int RegisterWindowMessage(string message);

            /// <summary>
            /// GetLastError
            /// </summary>
            [DllImport("kernel32.dll")]
            public static extern uint GetLastError();

            /// <summary>
            /// With SetLastError set, the error code is kept for Marshal.GetLastWin32Error after a
            /// failed call.
            /// </summary>
            [DllImport("user32", SetLastError=true)]
            public static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

            [DllImport("user32")]
            public static  extern bool ChangeWindowMessageFilter(uint msg, int flags);

             [DllImport("User32.dll")]
            public static extern IntPtr FindWindow(
                string lpClassName, // class name
                string lpWindowName // window name
                );

        [DllImport("user32.dll")]
        public static extern uint TrackPopupMenuEx(
            IntPtr hmenu,          // The handle to the popup menu to be displayed.
            uint fuFlags,           // options
            int x,          // x location of the menu
            int y,          // y location of the menu
            IntPtr hwnd,            // the owner window
            IntPtr lptpm            // lpTPMPARMS
        );

        /// <summary>
        /// Field order must match the Win32 layout. lpData points to cbData bytes owned by the
        /// sender, valid only while the message is being handled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public int dwData;
            public int cbData;
            public IntPtr lpData; // Actually a pointer
        }

        [DllImport("user32")]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);
         /// <summary>
         /// Filled through lparam when handling WM_GETMINMAXINFO; keep the field order as declared.
         /// </summary>
         [StructLayout(LayoutKind.Sequential)]
         public struct MINMAXINFO
         {
             /// <summary>
             /// Reserved, do not use.
             /// </summary>
             public POINT ptReserved;

             /// <summary>
             /// The maximized size of the window.
             /// </summary>
             public POINT ptMaxSize;

             /// <summary>
             /// The position of the left side of the maximized window (multimonitor support).
             /// </summary>
             public POINT ptMaxPosition;

             /// <summary>
             /// The minimum tracking size of the window.
             /// </summary>
             public POINT ptMinTrackSize;

             /// <summary>
             /// The maximum tracking size of the window.
             /// </summary>
             public POINT ptMaxTrackSize;
         };

         [DllImport("User32")]
         public static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

         /// <summary>
         /// Right and Bottom are exclusive, so width is Right - Left, e.g. 1920 - 0 = 1920.
         /// </summary>
         [StructLayout(LayoutKind.Sequential)]
         public struct RECT
         {
             public int Left;
             public int Top;
             public int Right;
             public int Bottom;
         }

        
        
      [DllImport("user32.dll")]
      public static extern bool GetLastInputInfo(out LASTINPUTINFO plii);

      /// <summary>
      /// The result is negative when the key is down; the low bit reflects the toggle state.
      /// </summary>
      [DllImport("USER32.dll")]
      public static extern short GetKeyState(int nVirtKey);

      
    }
}
