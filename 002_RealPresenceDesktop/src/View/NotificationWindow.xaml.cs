/*
 * Keeps a borderless, non-activating notification window over a control inside another window,
 * moving it whenever that window moves, resizes, changes state or is activated. The two-argument
 * constructor wires these events, and each position update reads the control's screen origin,
 * converts it from device pixels to device-independent units, and assigns it to Left and Top.
 * ShowNotification shows the window only while a window named "contentWindow" is open, and starts
 * an eight-second timer that hides it again. The isShowing and isNeedToHide flags carry state
 * between the timer, activation and window-state handlers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Reflection;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// NotificationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NotificationWindow : Window
    {
        protected FrameworkElement _relativeControl = null;
        protected Window _relativeWindow = null;

        /// <summary>
        /// True once ShowNotification(true) has run, even if the window stayed hidden because the
        /// host was minimized or invisible; the Activated handler uses it to bring the window back.
        /// </summary>
        public bool isShowing = false;
        /// <summary>
        /// Eight seconds from the start of showing to automatic hiding.
        /// </summary>
        TimeSpan hideNotification = new TimeSpan(0,0, 8);

        private DispatcherTimer hideTimer = new DispatcherTimer();

        /// <summary>
        /// Set when the hide timer fires; a later restore of the host to Normal then hides the
        /// notification again after two seconds and clears the flag.
        /// </summary>
        bool isNeedToHide = false;

        protected Window _baseWindow;

        protected Point _relativePoint;

        /// <summary>
        /// Does not call InitializeComponent; only the two-argument constructor loads the XAML and
        /// hooks the host events.
        /// </summary>
        public NotificationWindow() : base() {

        }

        public void SetAttchWindowBase(Window BaseWindow) {
            _baseWindow = BaseWindow;
        }

        public NotificationWindow(Window RelativeWindow, FrameworkElement RelativeControl) : this() {

            InitializeComponent();
            // These settings make the window a frameless overlay that is left out of the taskbar
            // and does not take focus from the host when shown.
            this.WindowStyle = WindowStyle.None;
            this.Focusable = false;
            this.ResizeMode = ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.ShowActivated = false;
            this.AllowsTransparency = true;

            _relativeWindow = RelativeWindow;
            _relativeControl = RelativeControl;
            _relativeWindow.SizeChanged += _relativeWin_SizeChanged;
            _relativeWindow.LocationChanged += _relativeWindow_LocationChanged;
            _relativeWindow.Deactivated += _relativeWindow_Deactivated;
            _relativeWindow.Activated += _relativeWindow_Activated;
            _relativeWindow.Closing += _relativeWindow_Closing;
            _relativeControl.IsVisibleChanged += _relativeControl_IsVisibleChanged;
            // The control's resize shares the window's SizeChanged handler, so either change
            // repositions the overlay.
            _relativeControl.SizeChanged += _relativeWin_SizeChanged;
            this.Loaded += PinWindow_Loaded;
            
            _relativeWindow.StateChanged += WPFWindow_StateChanged;
        }

        private void WPFWindow_StateChanged(object sender, EventArgs e) {
            if (_relativeWindow.WindowState == WindowState.Normal) {
                if (isNeedToHide) {
                    // Starting before the Tick subscription is harmless, because the tick is
                    // raised on this same dispatcher thread after the handler returns.
                    DispatcherTimer delayTimer = new DispatcherTimer();
                    delayTimer.Interval = new TimeSpan(0, 0, 2);
                    delayTimer.Start();
                    delayTimer.Tick += (s, p) => {
                        ShowNotification(false);
                        isNeedToHide = false;
                        delayTimer.Stop();
                    };
                }
            }
        }

        private void Storyboard_Completed(object sender, EventArgs e) {
        }

        private void _relativeWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Collapses the overlay and clears isShowing when the host starts closing, so a later
            // activation does not show it again.
            this.Visibility = Visibility.Collapsed;
            isShowing = false;
        }

        private void _relativeWindow_Activated(object sender, EventArgs e) {
            // Restores a notification that is still marked as showing but was hidden, for example
            // while the host was minimized, and restarts its hide countdown.
            if (isShowing && !this.IsVisible) {
                this.Visibility = Visibility.Visible;
                this.hideAnimation();
            }
            // Topmost follows the host's activation, so the overlay does not cover other
            // applications while the host is in the background.
            this.Topmost = true;
        }

        private void _relativeWindow_Deactivated(object sender, EventArgs e) {
            this.Topmost = false;
        }

        private void PinWindow_Activated(object sender, EventArgs e) {
            _relativeWindow.Activate();
        }

        private void _relativeControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
        }

        /// <summary>
        /// 获取控件相对窗口的坐标
        /// </summary>
        public Point GetOriginRelativePoint() {
            Point _originPoint = new Point();
            Point _relativePoint = new Point();

            // Reads non-public static SystemParameters properties through reflection; the getDPIX
            // and getDPIY helpers below perform the same reads.
            int dpiX = (int)typeof(System.Windows.SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null, null);
            int dpiY =(int) typeof(System.Windows.SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null, null);
            if (_relativeControl == null) {
                // With no control, the window's own position is scaled instead of a control
                // origin.
                _relativePoint.X = this.Left * getScaleFactorX();
                _relativePoint.Y = this.Top * getScaleFactorY();

            } else {
                // PointToScreen returns device pixels, so each coordinate is multiplied by 96/DPI;
                // at 144 DPI a control origin at (300, 150) pixels becomes Left 200, Top 100.
                _originPoint = _relativeControl.PointToScreen(new Point(0, 0));
                _relativePoint.Y = _originPoint.Y * getScaleFactorY();
                _relativePoint.X = _originPoint.X * getScaleFactorX();

                // The overlay takes the control's width so it spans exactly across it.
                this.Width = _relativeControl.ActualWidth;
            }

            return _relativePoint;
        }

        private void PinWindow_Loaded(object sender, RoutedEventArgs e) {
            Pin(GetOriginRelativePoint());
            this.Topmost = true;
        }

        private void _relativeWindow_LocationChanged(object sender, EventArgs e) {
            Pin(GetOriginRelativePoint());
            this.Topmost = true;
        }

        private void _relativeWin_SizeChanged(object sender, SizeChangedEventArgs e) {
            Pin(GetOriginRelativePoint());
            this.Topmost = true;
        }

        public void Pin(Point RelativeControlOriginPoint) {
            Left = RelativeControlOriginPoint.X;
            Top = RelativeControlOriginPoint.Y ;
            this.InvalidateVisual();
            // Invalidating the host makes it measure, arrange and redraw after the overlay has
            // moved.
            if(_relativeWindow != null) {
                _relativeWindow.InvalidateMeasure();
                _relativeWindow.InvalidateArrange();
            }
        }

        /// <summary>
        /// With no name it checks whether any open window is of type T; with a name it matches on
        /// Window.Name, so an empty name matches every window of that type.
        /// </summary>
        public static bool IsWindowOpen<T>(string name = "") where T : System.Windows.Window {
            return string.IsNullOrEmpty(name)
               ? System.Windows.Application.Current.Windows.OfType<T>().Any()
               : System.Windows.Application.Current.Windows.OfType<T>().Any(w => w.Name.Equals(name));
        }

        public void ShowNotification(bool toShow) {
            if (toShow) {
                if (IsWindowOpen<Window>("contentWindow")) {
                    // The countdown starts and isShowing is set even when the host is minimized or
                    // hidden; the overlay then appears on the next activation.
                    if (_relativeWindow.IsVisible && _relativeWindow.WindowState != WindowState.Minimized) {
                        this.Visibility = Visibility.Visible;
                    }
                    this.hideAnimation();
                    isShowing = true;
                } else {
                    this.Visibility = Visibility.Hidden;
                    isShowing = false;
                }
            } else {
                this.Visibility = Visibility.Hidden;
                isShowing = false;
            }
        }

        private void hideAnimation() {
            hideTimer.Interval = hideNotification;
            hideTimer.Start();
            // Hiding, stopping the timer and setting isNeedToHide happen together on the first
            // tick after eight seconds.
            hideTimer.Tick += (object sender, EventArgs e) => { ShowNotification(false);hideTimer.Stop();isNeedToHide = true;};
        }

        private int getDPIX() {
            int dpiX = (int)typeof(System.Windows.SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null, null);
            return dpiX;
        }

        private int getDPIY() {
            int dpiY = (int)typeof(System.Windows.SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null, null);
            return dpiY;
        }

        private float getScaleFactorX() {
            int dpiX = this.getDPIX();
            if(dpiX != 0) {
                // 96 is the DPI at which one device-independent unit equals one pixel; at 120 DPI
                // the factor is 0.8. A zero DPI falls back to 1 so the division cannot fail.
                return 96.0f / dpiX;
            }
            return 1.0f;
        }

        private float getScaleFactorY() {
            int dpiY = this.getDPIY();
            if(dpiY != 0) {
                return 96.0f / dpiY;
            }

            return 1.0f;
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            ShowNotification(false);
        }
    }
}
