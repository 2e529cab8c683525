using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using RealPresenceDesktop.Model.MediaControl;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.Utilities
{
    /// <summary>
    /// The camera and the video windows of the media processor, as the views use them, on top of
    /// MediaController; and the monitors of the machine. Coordinates are handed to the media
    /// processor as they are given (rounded to whole numbers).
    /// The local preview belongs to no call, so it is addressed with an empty terminal id; call
    /// video is addressed with the call's terminal id and a stream name ("remote_people",
    /// "local_people", "remote_content", "pip_video").
    /// </summary>
    public static class DeviceUtils
    {
        /// <summary>
        /// What the views last did with the camera, for AVInputOutputManager.Initialize, which
        /// starts the camera at the end of start-up unless the views hid the local video or stopped
        /// the camera before.
        /// </summary>
        public enum CameraStartupCondition
        {
            NeedToStart = 0,
            LocalVideoHided,
            NoNeedToStart
        }

        public class CameraStartupConditionEventArgs : EventArgs
        {
            public CameraStartupConditionEventArgs(CameraStartupCondition startupCondition)
            {
                StartupCondition = startupCondition;
            }

            public CameraStartupCondition StartupCondition { get; private set; }
        }

        /// <summary>
        /// Layout of the Win32 MONITORINFOEX (Unicode): the monitor and work area rectangles,
        /// flags (1 for the primary monitor) and the display device name, e.g. "\\.\DISPLAY2".
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct MONITORINFOEX
        {
            public int size;
            public CaptureRect monitor;
            public CaptureRect workArea;
            public uint flags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string deviceName;
        }

        /// <summary>
        /// The monitors in the order Windows enumerates them, the same order as Screen.AllScreens,
        /// so an index into GetScreens() is an index here too.
        /// </summary>
        public class DisplayInfoCollection : List<MONITORINFOEX>
        {
        }

        public static event EventHandler<CameraStartupConditionEventArgs> CameraStartupConditionChanged;

        private const string LOCAL_TERMINAL_ID = "";
        private const string LOCAL_STREAM_NAME = "local_people";

        // Video slots of MP_MoveVideoWindow, as MediaController.PlayStreamOn numbers them.
        private const int LOCAL_WINDOW_TYPE = 0;
        private const int REMOTE_WINDOW_TYPE = 1;
        private const int CONTENT_WINDOW_TYPE = 2;
        private const int PIP_WINDOW_TYPE = 3;

        private static readonly object _lock = new object();
        private static int _localVideoHandle = 0;

        #region camera and local video

        public static void StartCamera()
        {
            LogManager.Debug("DeviceUtils::StartCamera");
            MediaController.Instance().EnableCamera = true;
            RaiseCameraStartupConditionChanged(CameraStartupCondition.NeedToStart);
        }

        public static void StopCamera()
        {
            LogManager.Debug("DeviceUtils::StopCamera");
            MediaController.Instance().EnableCamera = false;
            RaiseCameraStartupConditionChanged(CameraStartupCondition.NoNeedToStart);
        }

        /// <summary>
        /// Attaches the local preview to the window handle at the given rectangle.
        /// </summary>
        public static void StartLocalVideo(int handle, double x, double y, double width, double height)
        {
            LogManager.Debug("DeviceUtils::StartLocalVideo handle:{0} x:{1} y:{2} width:{3} height:{4}", handle, x, y, width, height);
            lock (_lock)
            {
                _localVideoHandle = handle;
            }
            MediaController.Instance().PlayStreamOn(LOCAL_TERMINAL_ID, LOCAL_STREAM_NAME, handle,
                Round(x), Round(y), Round(width), Round(height));
        }

        public static void StopLocalVideo()
        {
            LogManager.Debug("DeviceUtils::StopLocalVideo");
            lock (_lock)
            {
                _localVideoHandle = 0;
            }
            MediaController.Instance().StopStream(LOCAL_TERMINAL_ID, LOCAL_STREAM_NAME);
        }

        /// <summary>
        /// Moves the local preview; when it is shown in another window (or not attached yet), it is
        /// attached to this one first.
        /// </summary>
        public static void MoveLocalVideo(int handle, double x, double y, double width, double height)
        {
            bool attached;
            lock (_lock)
            {
                attached = (_localVideoHandle == handle);
            }
            if (!attached)
            {
                StartLocalVideo(handle, x, y, width, height);
                return;
            }
            MediaController.Instance().MoveVideoPosition(LOCAL_TERMINAL_ID, LOCAL_WINDOW_TYPE,
                Round(x), Round(y), Round(width), Round(height));
        }

        public static void ShowLocalVideo()
        {
            LogManager.Debug("DeviceUtils::ShowLocalVideo");
            MediaController.Instance().SetVideoState(WindowId.LOCALPEOPLE_ID, WindowState.WINDOW_PREVIEW);
            RaiseCameraStartupConditionChanged(CameraStartupCondition.NeedToStart);
        }

        public static void HideLocalVideo()
        {
            LogManager.Debug("DeviceUtils::HideLocalVideo");
            MediaController.Instance().SetVideoState(WindowId.LOCALPEOPLE_ID, WindowState.WINDOW_HIDDEN);
            RaiseCameraStartupConditionChanged(CameraStartupCondition.LocalVideoHided);
        }

        #endregion

        #region call video

        public static void StartMPVideo(string terminalId, string streamName, int handle,
            int x = 0, int y = 0, int width = 320, int height = 240)
        {
            LogManager.Debug("DeviceUtils::StartMPVideo terminal:{0} stream:{1} handle:{2}", terminalId, streamName, handle);
            MediaController.Instance().PlayStreamOn(terminalId, streamName, handle, x, y, width, height);
        }

        public static void StopMPVideo(string terminalId, string streamName)
        {
            LogManager.Debug("DeviceUtils::StopMPVideo terminal:{0} stream:{1}", terminalId, streamName);
            MediaController.Instance().StopStream(terminalId, streamName);
        }

        /// <summary>
        /// Moves a video window of the call. The window is the one StartMPVideo attached to handle.
        /// </summary>
        public static void MoveMPVideo(string terminalId, WindowId windowId, int handle,
            double x, double y, double width, double height)
        {
            int windowType = GetWindowType(windowId);
            LogManager.Debug("DeviceUtils::MoveMPVideo terminal:{0} window:{1} handle:{2} x:{3} y:{4} width:{5} height:{6}",
                terminalId, windowId, handle, x, y, width, height);
            MediaController.Instance().MoveVideoPosition(terminalId, windowType,
                Round(x), Round(y), Round(width), Round(height));
        }

        #endregion

        #region screens

        public static Screen[] GetScreens()
        {
            return Screen.AllScreens;
        }

        /// <summary>
        /// The monitor that holds the largest part of the window (the nearest one when none does).
        /// </summary>
        public static Screen GetScreen(IntPtr hwnd)
        {
            return Screen.FromHandle(hwnd);
        }

        /// <summary>
        /// Bounds of the monitor at index in GetScreens(); the primary monitor's for an index out
        /// of range.
        /// </summary>
        public static System.Drawing.Rectangle GetScreenBounds(int index)
        {
            Screen[] screens = Screen.AllScreens;
            if (index >= 0 && index < screens.Length)
            {
                return screens[index].Bounds;
            }
            return Screen.PrimaryScreen.Bounds;
        }

        public static System.Drawing.Rectangle GetScreenBounds(IntPtr hwnd)
        {
            return Screen.FromHandle(hwnd).Bounds;
        }

        public static DisplayInfoCollection GetDisplays()
        {
            DisplayInfoCollection displays = new DisplayInfoCollection();
            PlatformInvokeUSER32.MonitorEnumProc callback = delegate(IntPtr hMonitor, IntPtr hdcMonitor, ref CaptureRect lprcMonitor, IntPtr dwData)
            {
                MONITORINFOEX info = new MONITORINFOEX();
                info.size = Marshal.SizeOf(typeof(MONITORINFOEX));
                if (PlatformInvokeUSER32.GetMonitorInfo(hMonitor, ref info))
                {
                    displays.Add(info);
                }
                return true;
            };
            PlatformInvokeUSER32.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, callback, IntPtr.Zero);
            GC.KeepAlive(callback);
            return displays;
        }

        #endregion

        #region private methods

        private static void RaiseCameraStartupConditionChanged(CameraStartupCondition condition)
        {
            EventHandler<CameraStartupConditionEventArgs> handler = CameraStartupConditionChanged;
            if (handler != null)
            {
                handler(null, new CameraStartupConditionEventArgs(condition));
            }
        }

        /// <summary>
        /// The stream windows go to their slot (the slots of MediaController.PlayStreamOn); any
        /// other id is passed by its value.
        /// </summary>
        private static int GetWindowType(WindowId windowId)
        {
            switch (windowId)
            {
                case WindowId.LOCALPEOPLE_ID:
                    return LOCAL_WINDOW_TYPE;
                case WindowId.REMOTEPEOPLE_ID:
                    return REMOTE_WINDOW_TYPE;
                case WindowId.LOCALCONTENT_ID:
                    return CONTENT_WINDOW_TYPE;
                case WindowId.REMOTEPIPVIDEO_ID:
                    return PIP_WINDOW_TYPE;
                default:
                    return (int)windowId;
            }
        }

        private static int Round(double value)
        {
            return (int)Math.Round(value);
        }

        #endregion
    }
}
