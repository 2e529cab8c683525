/*
 * Moves the far end's video between this window and the main window. When the window becomes
 * visible, the remote people video is started in this window's handle at the size of its client
 * area. When it is hidden, the video is started in the main window again and fitted there, but
 * only if a call remains. While the window is visible, each resize moves the video to the new
 * size. Closing is turned into a hide, so it takes the same path back to the main window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// While the client shares content its main window is hidden; this small window shows the far
    /// end's video meanwhile. Closing it only hides it.
    /// </summary>
    public class SendContentPreviewWindow : Window
    {
        public SendContentPreviewWindow()
        {
            this.Title = "RealPresence Desktop";
            this.ShowInTaskbar = false;
            this.Topmost = true;
            this.ResizeMode = ResizeMode.CanResize;
            this.Background = Brushes.Black;
            // This empty Grid is the client area that VideoSize measures, so the video does not
            // cover the title bar or borders.
            this.Content = new System.Windows.Controls.Grid();
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(SendContentPreviewWindow_IsVisibleChanged);
            this.SizeChanged += new SizeChangedEventHandler(SendContentPreviewWindow_SizeChanged);
            this.Closing += new CancelEventHandler(SendContentPreviewWindow_Closing);
        }

        private void SendContentPreviewWindow_Closing(object sender, CancelEventArgs e)
        {
            // The window is kept for the next share.
            e.Cancel = true;
            this.Hide();
        }

        private void SendContentPreviewWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                int handle = new WindowInteropHelper(this).Handle.ToInt32();
                Size size = VideoSize();
                // The size is cut to whole pixels here, while the resize path passes the unrounded
                // values.
                DeviceUtils.StartMPVideo(TerminalId(), "remote_people", handle, 0, 0, (int)size.Width, (int)size.Height);
            }
            else
            {
                // The far end's video goes back to the main window.
                WPFWindow window = ViewUtils.WPFWindow();
                // With no call left, the video is not started anywhere.
                if (window != null && ModuleContext.Instance.CallManager.callSessions.Count > 0)
                {
                    DeviceUtils.StartMPVideo(TerminalId(), "remote_people", ViewUtils.MainWindowHandle);
                    window.AdjustVideoPosition();
                }
            }
        }

        private void SendContentPreviewWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A hidden window skips the move; the visibility handler places the video when the
            // window is shown.
            if (this.IsVisible)
            {
                int handle = new WindowInteropHelper(this).Handle.ToInt32();
                Size size = VideoSize();
                DeviceUtils.MoveMPVideo(TerminalId(), WindowId.REMOTEPEOPLE_ID, handle, 0, 0, size.Width, size.Height);
            }
        }

        // Client area in device pixels.
        private Size VideoSize()
        {
            FrameworkElement client = this.Content as FrameworkElement;
            // Falls back to the whole window size if Content is not a FrameworkElement.
            double width = client != null ? client.ActualWidth : this.ActualWidth;
            double height = client != null ? client.ActualHeight : this.ActualHeight;
            Size size = new Size();
            ViewUtils.ConvertCoordinatesBack(new Size(width, height), ref size);
            return size;
        }

        private static string TerminalId()
        {
            // The first session's terminal is used, or an empty id when there is no call.
            return ModuleContext.Instance.CallManager.callSessions.Count > 0 ?
                ModuleContext.Instance.CallManager.callSessions[0].terminalId : "";
        }
    }
}
