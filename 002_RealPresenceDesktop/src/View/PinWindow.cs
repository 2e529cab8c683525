/*
 * Serves as a base window that stays attached to a host window, and optionally to a control inside
 * it, by following the host's size, location, activation and state and the control's visibility
 * and size. Each move recomputes the attach point in device-independent units into _relativePoint
 * and passes it to the virtual Pin method, which subclasses override to place themselves. The host
 * event subscriptions are added on construction and removed on Closed. HideAndStopAutoPin and
 * ShowAndStartAutoPin let callers suspend and resume following.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Reflection;

namespace RealPresenceDesktop.View
{
    public class PinWindow : Window
    {
        protected FrameworkElement _relativeControl = null;
        protected Window _relativeWindow = null;

        /// <summary>
        /// The last computed attach point, written only by GetOriginRelativePoint.
        /// </summary>
        protected Point _relativePoint;

        public PinWindow():base() {

        }

        public PinWindow(Window RelativeWindow, FrameworkElement RelativeControl) : this() {
            if (RelativeWindow == null) {
                // A host window is required, since every handler and the event registration use
                // it; the control may be null.
                throw new NullReferenceException();
            }

            _relativeWindow = RelativeWindow;
            _relativeControl = RelativeControl;

            RegisterAutoPinEvents();
            this.Loaded += PinWindow_Loaded;
            this.Closed += new EventHandler(PinWindow_Closed);
        }

        private void PinWindow_Closed(object sender, EventArgs e)
        {
            UnregisterAutoPinEvents();
        }

        private void RegisterAutoPinEvents() {
            // Unsubscribing first keeps each handler attached once, so repeated
            // ShowAndStartAutoPin calls do not stack handlers.
            UnregisterAutoPinEvents();

            _relativeWindow.SizeChanged += _relativeWin_SizeChanged;
            _relativeWindow.LocationChanged += _relativeWindow_LocationChanged;
            _relativeWindow.Deactivated += _relativeWindow_Deactivated;
            _relativeWindow.Activated += _relativeWindow_Activated;
            _relativeWindow.StateChanged += _relativeWindow_StateChanged;
            if (_relativeControl != null) {
                _relativeControl.IsVisibleChanged += _relativeControl_IsVisibleChanged;
                _relativeControl.SizeChanged += _relativeWin_SizeChanged;
            }
        }

        private void UnregisterAutoPinEvents() {
            _relativeWindow.SizeChanged -= _relativeWin_SizeChanged;
            _relativeWindow.LocationChanged -= _relativeWindow_LocationChanged;
            _relativeWindow.Deactivated -= _relativeWindow_Deactivated;
            _relativeWindow.Activated -= _relativeWindow_Activated;
            _relativeWindow.StateChanged -= _relativeWindow_StateChanged;
            if (_relativeControl != null) {
                _relativeControl.IsVisibleChanged -= _relativeControl_IsVisibleChanged;
                _relativeControl.SizeChanged -= _relativeWin_SizeChanged;
            }
        }

        private void _relativeWindow_StateChanged(object sender, EventArgs e) {
            // Hides the pinned window with a minimized host; on restore it shows it again and
            // repins it, since the host may have moved while minimized.
            if (_relativeWindow.WindowState == WindowState.Minimized) {
                this.Hide();
                this.Topmost = false;
            } else {
                this.Show();
                this.Topmost = true;

                //移动窗口位置
                GetOriginRelativePoint();
                this.Pin(_relativePoint);
            }
        }

        private void _relativeWindow_Activated(object sender, EventArgs e) {
            this.Topmost = true;
        }

        private void _relativeWindow_Deactivated(object sender, EventArgs e) {
            this.Topmost = false;
        }

        private void PinWindow_Activated(object sender, EventArgs e) {
            _relativeWindow.Activate();
        }

        private void _relativeControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // NewValue is the control's new IsVisible, so the pinned window appears and disappears
            // with it.
            if ((bool)e.NewValue) {
                this.Show();
                this.Topmost = true;
            } else {
                this.Hide();
                this.Topmost = false;
            }
        }

        /// <summary>
        /// 获取控件相对窗口的坐标
        /// </summary>
        private void GetOriginRelativePoint() {
            Point _originPoint = new Point();
            // This local shadows the field; the result is copied to the field only at the end.
            Point _relativePoint = new Point();

            int dpiX = (int)typeof(System.Windows.SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null, null);
            int dpiY =(int) typeof(System.Windows.SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null, null);
            if (_relativeControl == null) {
                // With no control, the window's own Left and Top are scaled, not a point on the
                // host.
                _relativePoint.X = this.Left * 96.0 / dpiX;
                _relativePoint.Y = this.Top * 96.0 / dpiY;

            } else {
                // Screen pixels are scaled by 96/DPI into device-independent units; at 120 DPI a
                // pixel offset of 240 becomes 192.
                _originPoint = _relativeControl.PointToScreen(new Point(0, 0));
                _relativePoint.Y = _originPoint.Y * 96.0 / dpiY;
                _relativePoint.X = _originPoint.X * 96.0 / dpiX;
            }

            this._relativePoint = _relativePoint;
        }

        private void PinWindow_Loaded(object sender, RoutedEventArgs e) {
            GetOriginRelativePoint();
            Pin(_relativePoint);
            this.Topmost = true;
        }

        private void _relativeWindow_LocationChanged(object sender, EventArgs e) {
            GetOriginRelativePoint();
            Pin(_relativePoint);
        }

        private void _relativeWin_SizeChanged(object sender, SizeChangedEventArgs e) {
            GetOriginRelativePoint();
            Pin(_relativePoint);
        }

        /// <summary>
        /// Does nothing here; subclasses decide how to place themselves at the given point.
        /// </summary>
        protected virtual void Pin(Point RelativeControlOriginPoint) {
            
        }

        public void HideAndStopAutoPin() {
            // Unsubscribing before hiding stops later host moves or restores from showing the
            // window again.
            UnregisterAutoPinEvents();
            this.Hide();
        }

        public void ShowAndStartAutoPin() {
            RegisterAutoPinEvents();
            // Shows and pins the window only if the host is visible and not minimized; otherwise
            // the restored subscriptions show it later.
            if (_relativeWindow.Visibility == Visibility.Visible && _relativeWindow.WindowState != WindowState.Minimized) {
                this.Show();
                GetOriginRelativePoint();
                this.Pin(_relativePoint);
            }
        }
    }
}
