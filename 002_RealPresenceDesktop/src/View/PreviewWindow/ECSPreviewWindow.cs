using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using WindowState = System.Windows.WindowState;

namespace RealPresenceDesktop.View.PreviewWindow
{
    /// <summary>
    /// While a web meeting shows received content in the video area, the far end's video moves
    /// into this small window pinned to a corner of the video area. A double click fills the video
    /// area with it, another brings it back.
    /// </summary>
    public class ECSPreviewWindow : PinWindow
    {
        private const double NORMAL_WIDTH = 320;
        private const double NORMAL_HEIGHT = 180;
        private const double MARGIN = 10;

        /// <summary>
        /// Where the call video is shown now: in the main window or in this window.
        /// </summary>
        public ECSVideoState mVideoState = ECSVideoState.WPFWindow;

        private PinLocation _pinLocation = PinLocation.BottomLeft;
        private ECSPreviewWindowState _windowState = ECSPreviewWindowState.Normal;

        public ECSPreviewWindow(Window relativeWindow, FrameworkElement relativeControl)
            : base(relativeWindow, relativeControl)
        {
            this.WindowStyle = WindowStyle.None;
            this.ResizeMode = ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.ShowActivated = false;
            this.Background = Brushes.Black;
            this.Owner = relativeWindow;
            this.Width = NORMAL_WIDTH;
            this.Height = NORMAL_HEIGHT;
            this.WindowStartupLocation = WindowStartupLocation.Manual;

            this.MouseDoubleClick += new MouseButtonEventHandler(ECSPreviewWindow_MouseDoubleClick);
            this.SizeChanged += new SizeChangedEventHandler(ECSPreviewWindow_SizeChanged);
        }

        public ECSPreviewWindowState CurrentWindowState
        {
            get { return _windowState; }
        }

        /// <summary>
        /// Pins the window to another corner of the video area.
        /// </summary>
        public void ResetPinLocation(PinLocation location)
        {
            _pinLocation = location;
            RePin();
        }

        /// <summary>
        /// Back to the small window in its corner.
        /// </summary>
        public void ResetWindowToNormalState()
        {
            _windowState = ECSPreviewWindowState.Normal;
            RePin();
        }

        /// <summary>
        /// Fits the far end's video to this window.
        /// </summary>
        public void AdjustVideoPosition()
        {
            int handle = new WindowInteropHelper(this).Handle.ToInt32();
            if (handle == 0)
            {
                return;
            }
            string terminalId = ModuleContext.Instance.CallManager.callSessions.Count > 0 ?
                ModuleContext.Instance.CallManager.callSessions[0].terminalId : "";
            Size size = new Size();
            ViewUtils.ConvertCoordinatesBack(new Size(this.ActualWidth, this.ActualHeight), ref size);
            DeviceUtils.MoveMPVideo(terminalId, WindowId.REMOTEPEOPLE_ID, handle, 0, 0, size.Width, size.Height);
        }

        protected override void Pin(Point RelativeControlOriginPoint)
        {
            double areaWidth = _relativeControl.ActualWidth;
            double areaHeight = _relativeControl.ActualHeight;

            if (_windowState == ECSPreviewWindowState.Maximized)
            {
                this.Left = RelativeControlOriginPoint.X;
                this.Top = RelativeControlOriginPoint.Y;
                this.Width = areaWidth;
                this.Height = areaHeight;
                return;
            }

            this.Width = NORMAL_WIDTH;
            this.Height = NORMAL_HEIGHT;
            bool left = _pinLocation == PinLocation.TopLeft || _pinLocation == PinLocation.BottomLeft;
            bool top = _pinLocation == PinLocation.TopLeft || _pinLocation == PinLocation.TopRight;
            this.Left = left ? RelativeControlOriginPoint.X + MARGIN : RelativeControlOriginPoint.X + areaWidth - NORMAL_WIDTH - MARGIN;
            this.Top = top ? RelativeControlOriginPoint.Y + MARGIN : RelativeControlOriginPoint.Y + areaHeight - NORMAL_HEIGHT - MARGIN;
        }

        // Pins again to where the video area is now.
        private void RePin()
        {
            if (_relativeControl == null || PresentationSource.FromVisual(_relativeControl) == null)
            {
                return;
            }
            Point origin = _relativeControl.PointToScreen(new Point(0, 0));
            Rect originRect = new Rect(origin.X, origin.Y, 0, 0);
            ViewUtils.ConvertCoordinates(originRect, ref originRect);
            Pin(new Point(originRect.X, originRect.Y));
        }

        private void ECSPreviewWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _windowState = (_windowState == ECSPreviewWindowState.Maximized) ? ECSPreviewWindowState.Normal : ECSPreviewWindowState.Maximized;
            RePin();
        }

        private void ECSPreviewWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (mVideoState == ECSVideoState.PreviewWindow)
            {
                AdjustVideoPosition();
            }
        }
    }
}
