/*
 * Handles sizing, system-menu commands and native window messages for the main WPF window, and
 * holds the window geometry saved for full-screen mode. OnSourceInitialized adds custom items to
 * the system menu and installs WinProc as a message hook. WinProc then sends menu commands, live
 * resizing, maximize limits, power events, setting changes and messages from other processes to
 * handlers elsewhere in this class. Resizing keeps the video area at 16:9 in two places: the drag
 * handlers for the border thumbs, and the sizing branch of WinProc. Most properties only forward
 * to WPFWindowViewModel, while the width getters pick fixed limits by DPI.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;
using RealPresenceDesktop.Model;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.CCE;
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.View.Licence;
using System.Threading;
using Application = System.Windows.Application;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using WindowState = System.Windows.WindowState;

namespace RealPresenceDesktop.View
{
    public partial class WPFWindow : Window
    {
        #region Private Fields
        
        /// <summary>
        /// Backing store for SplashWindow; this class only stores and returns it.
        /// </summary>
        private System.Windows.Window _splashWindow;

        /// <summary>
        /// Created with the window, so ViewModel and every forwarding property below are non-null
        /// from construction on.
        /// </summary>
        private WPFWindowViewModel _viewmodel = new WPFWindowViewModel();

        // Save Horizontal Scroll Bar status when enter full screen mode
        private bool _immersed = false;

        /// <summary>
        /// Backing field for PreviousWinStateNormal. It is set from outside and only read back
        /// through the property.
        /// </summary>
        private bool _previousWinStateNormal = false;
        // Save Window size and coordinates when enter full screen mode
        private double _winLeft = 0;

        /// <summary>
        /// Top edge saved with _winLeft, _winWidth and _winHeight so the window can be put back
        /// after full screen.
        /// </summary>
        private double _winTop = 0;

        /// <summary>
        /// Width saved for the return from full screen. It keeps its default of 0 until something
        /// assigns WinWidth.
        /// </summary>
        private double _winWidth = 0;

        /// <summary>
        /// Height saved for the return from full screen, paired with _winWidth.
        /// </summary>
        private double _winHeight = 0;

        #endregion

        #region Properties

        // add splash window
        public System.Windows.Window SplashWindow
        {
            get { return _splashWindow; }
            set { _splashWindow = value; }
        }

        public WPFWindowViewModel ViewModel
        {
            get { return _viewmodel; }
        }

        // Properties of full screen mode ( With / Without Scroll Bar )
        public bool Immersed
        {
            get
            {
                return _immersed;
            }

            set
            {
                _immersed = value;
            }
        }

        public bool PreviousWinStateNormal
        {
            get
            {
                return _previousWinStateNormal;
            }

            set
            {
                _previousWinStateNormal = value;
            }
        }

        // Properties of full screen mode ( Original Window status )
        public double WinLeft
        {
            get
            {
                return _winLeft;
            }

            set
            {
                _winLeft = value;
            }
        }

        public double WinTop
        {
            get
            {
                return _winTop;
            }

            set
            {
                _winTop = value;
            }
        }

        public double WinWidth
        {
            get
            {
                return _winWidth;
            }

            set
            {
                _winWidth = value;
            }
        }

        public double WinHeight
        {
            get
            {
                return _winHeight;
            }

            set
            {
                _winHeight = value;
            }
        }
        // Properties of central panel
        /// <summary>
        /// Which will dispaly in centralDockPanel
        /// </summary>
        public UIElement CentralPanel
        {
            // The panel lives in the view model; this property adds the logging and background
            // switching around the assignment.
            get { return this.ViewModel.CentralPanel; }
            set
            {
                // Clearing the panel (null) is allowed and is the case that can bring back a tab
                // background below.
                if(value != null)
                {
                    LogManager.Debug("WPFWindow::Set central panel, target is {0}", value.GetType().Name);
                }

                this.ViewModel.CentralPanel = value;

                // Clearing the panel while compact shrinks the window again, except during an
                // incoming call, when the window must keep its current layout.
                if (value == null && IsCompact && CallStatus != CallStatus.incomingCall)
                {
                    CompactWPFWindow();
                }

                // A tab background shows only when no panel is set and neither the connecting view
                // nor the disconnecting view is on screen. Which background shows depends on which
                // sidebar button is active.
                if (this.ViewModel.CentralPanel == null && this.connectingView.Visibility != Visibility.Visible && this.disconnectingView.Visibility != Visibility.Visible)
                {
                    if (siderBar.MainPanel.activeBtn == siderBar.MainPanel._ppcipBtn)
                    {
                        this.ppcipBackground.ViewModel.IsPPCIPBackgroundVisible = true;
                    }
                    // The cloud pairing tab has no background while cloud pairing is unavailable.
                    else if (siderBar.MainPanel.activeBtn == siderBar.MainPanel._cceBtn && this.cceBackground != null)
                    {
                        this.cceBackground.ViewModel.IsCCEBackgroundVisible = true;
                    }
                }
                else
                {
                    // Any other state hides both backgrounds. The null checks cover windows where
                    // a background control was never created.
                    if (cceBackground != null)
                    {
                        this.cceBackground.ViewModel.IsCCEBackgroundVisible = false;
                    }
                    if (ppcipBackground != null)
                    {
                        this.ppcipBackground.ViewModel.IsPPCIPBackgroundVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Which can be used to restored when turn from view's mode to home page.
        /// </summary>
        public UIElement NeedsToRestoredCentralPanel
        {
            get { return this.ViewModel.NeedsToRestoredCentralPanel; }
            set { this.ViewModel.NeedsToRestoredCentralPanel = value; }
        }

        public DispatcherTimer AutoDismissTimer
        {
            // Exposed read-only; RestartAutoDismissTimer is the way to restart it through this
            // class.
            get { return this.ViewModel.AutoDismissTimer; }
        }

        public bool IsShowPIP
        {
            get { return this.ViewModel.IsShowPIP; }
        }
        // Properties of full screen mode
        public bool IsFullScreen
        {
            get { return this.ViewModel.IsFullScreen; }
        }

        public bool IsOriginalFullScreen
        {
            get { return this.ViewModel.IsOriginalFullScreen; }
        }

        public bool InPreviewMode
        {
            get
            {
                return this.ViewModel.InPreviewMode;
            }
            set
            {
                // The value is only written when it changes, so setting the same value again never
                // reaches the view model.
                if (this.ViewModel.InPreviewMode != value)
                {
                    this.ViewModel.InPreviewMode = value;
                }
            }
        }

        //used in CameraPane.xaml
        public CallStatus CallStatus
        {
            get
            {
                return this.ViewModel.CallStatus;
            }
        }
        
        public bool IsPipVideoArrived
        {
            get { return this.ViewModel.IsPipVideoArrived; }
        }

        public bool AudioOnly
        {
            get { return this.ViewModel.AudioOnly; }
        }

        public bool IsRemoteVideoArrived
        {
            get { return this.ViewModel.IsRemoteVideoArrived; }
        }

        public bool IsContentVideoArrived
        {
            get { return this.ViewModel.IsContentVideoArrived; }
        }

        public int SIDEBAR_WIDTH
        {
            get
            {
                // Every branch yields 324. At 110 DPI or above, the getter also writes 324 to
                // siderBar.Width whenever the two differ, so reading this property can resize the
                // sidebar.
                int retSize = 324;

                if (ViewUtils.CurrentDPI < 110d)
                {
                    retSize = 324;
                }
                else
                {
                    if (ActualWidth > 1024d && WindowState != System.Windows.WindowState.Maximized)
                    {
                        retSize = 324;
                        if (siderBar.Width != retSize)
                            siderBar.Width = retSize;
                    }
                    else
                    {
                        retSize = 324;
                        if (siderBar.Width != retSize)
                            siderBar.Width = retSize;
                    }
                }
                return retSize;
            }
        }

        public int MIN_WINDOW_SIDEBAR_WIDTH
        {
            get
            {
                // Returns 324 at any DPI.
                int ret = 324;

                if (ViewUtils.CurrentDPI < 110d)
                {
                    ret = 324;
                }
                else
                {
                    ret = 324;
                }

                return ret;
            }
        }
        public int MAX_WINDOW_SIDEBAR_WIDTH
        {
            get
            {
                // Returns 324 at any DPI, the same as the minimum, so the sidebar width has a
                // single allowed value.
                int ret = 324;

                if (ViewUtils.CurrentDPI < 110d)
                {
                    ret = 324;
                }
                else
                {
                    ret = 324;
                }

                return ret;
            }
        }

        public int MIN_WINDOW_CLIENT_AREA_WIDTH_WITH_CENTRALPANEL
        {
            get
            {
                // Below 110 DPI the result is the _96DPI constant; at 110 DPI or above it is 960.
                int retValue = _MIN_WINDOW_CLIENT_AREA_WIDTH_WITH_CENTRALPANEL_96DPI;
                if (ViewUtils.CurrentDPI < 110d)
                {
                    retValue = _MIN_WINDOW_CLIENT_AREA_WIDTH_WITH_CENTRALPANEL_96DPI;
                }
                else
                {
                    retValue = 960;
                }
                return retValue;
            }
        }

        public int MAX_WINDOW_CLIENT_AREA_WIDTH_WITH_CENTRALPANEL
        {
            get
            {
                // The starting value is always replaced: both branches return 1856.
                int retValue = _MIN_WINDOW_CLIENT_AREA_WIDTH_WITH_CENTRALPANEL_96DPI;
                if (ViewUtils.CurrentDPI < 110d)
                {
                    retValue = 1856;
                }
                else
                {
                    retValue = 1856;
                }
                return retValue;
            }
        }

        public int MIN_WINDOW_CLIENT_AREA_WIDTH_WITH_SIDEBAR
        {
            get
            {
                // 960 below 110 DPI; otherwise the _125DPI constant is used.
                int retValue = 960;
                if (ViewUtils.CurrentDPI < 110d)
                {
                    retValue = 960;
                }
                else
                {
                    retValue = _MIN_WINDOW_CLIENT_AREA_WIDTH_WITH_SIDEBAR_125DPI;
                }
                return retValue;
            }
        }

        public int MAX_WINDOW_CLIENT_AREA_WIDTH_WITH_SIDEBAR
        {
            get
            {
                // As with the central-panel maximum, both branches give 1856.
                int retValue = _MIN_WINDOW_CLIENT_AREA_WIDTH_WITH_CENTRALPANEL_96DPI;
                if (ViewUtils.CurrentDPI < 110d)
                {
                    retValue = 1856;
                }
                else
                {
                    retValue = 1856;
                }
                return retValue;
            }
        }
        #endregion

        #region private event

        private void Btm_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // A compact window that isn't in a connected call grows or shrinks in height only,
            // with no aspect rule. The height must stay above MinHeight + 20; for example, with
            // MinHeight 300, a drag that would leave 315 is ignored.
            if (IsCompact && CallStatus != CallStatus.connected)
            {
                if (this.Height + e.VerticalChange > this.MinHeight + 20)
                    this.Height += e.VerticalChange;

                return;
            }

            // Taken before the rect is built so the new bottom edge can't go above Top +
            // minHeight.
            double minHeight = CaclulateMinHeight();

            RECT vs = new RECT();

            vs.Left = (Int32)this.Left;
            vs.Right = (Int32)(this.Left + this.ActualWidth);
            vs.Bottom = (Int32)Math.Max(this.Top + this.ActualHeight + e.VerticalChange, this.Top + minHeight);
            vs.Top = (Int32)this.Top;

            // Keep proportion 16:9
            const int WMSZ_BOTTOM = 6;
            // The bottom-edge code lets keepProportionSize adjust the rect for a 16:9 ratio before
            // the new size is applied.
            keepProportionSize(ref vs, WMSZ_BOTTOM);

            // Outside the main panel, the width simply follows the vertical drag distance, which
            // replaces the proportional width computed above.
            if(NotInMainPanel())
            {
                vs.Right = (Int32)(this.Left + this.ActualWidth + e.VerticalChange);
            }

            // Shrinking stops once the height reaches the minimum, but a downward drag is always
            // applied. The width can't fall below the 16:9 width of minHeight. Example: minHeight
            // 600, borders of 8 and a visible nav bar give (600-8-8-65)*16/9 = 922.67, plus 16 for
            // the side borders, which truncates to 938.
            if (this.Height > minHeight || e.VerticalChange > 0)
            {
                this.Height = Math.Max(vs.Bottom - vs.Top, minHeight);
                this.Width = Math.Max(vs.Right - vs.Left, (int)(((minHeight - ViewUtils.WindowBorderThickness().Top  // Top border's thickness
                                                      - ViewUtils.WindowBorderThickness().Bottom - (Visibility.Visible == this.navBar.Visibility ? 65 : 0))  // Bottom border's thickness
                                                     * 16d / 9d) // As 16:9
                                                    + ViewUtils.WindowBorderThickness().Left  // Left border's thickness
                                                    + ViewUtils.WindowBorderThickness().Right)); // Right border's thickness
            }
        }

        private void Lft_DragDelta(object sender, DragDeltaEventArgs e)
        {

            // A compact window outside a connected call can't be resized from the left edge at
            // all.
            if (IsCompact && CallStatus != CallStatus.connected)
            {
                return;
            }

            // The raw drag distance is passed through validCheckMaxHorizontalChange before it
            // moves the left edge.
            double checkedHChange = validCheckMaxHorizontalChange(e.HorizontalChange);

            RECT vs = new RECT();

            vs.Left = (Int32)(this.Left + checkedHChange);
            vs.Right = (Int32)(this.Left + this.ActualWidth);
            vs.Bottom = (Int32)(this.Top + this.ActualHeight);
            vs.Top = (Int32)this.Top;

            const int WMSZ_LEFT = 1;
            // The left-edge code tells keepProportionSize which edge moved, so the other sides can
            // be fixed to keep 16:9.
            keepProportionSize(ref vs, WMSZ_LEFT);

            double minHeight = CaclulateMinHeight();

            // The window only moves and resizes while it is above its minimum height, or when the
            // drag is leftward (negative), which makes it wider.
            if (this.Height > minHeight || e.HorizontalChange < 0)
            {
                this.Left = vs.Left;
                this.Height = vs.Bottom - vs.Top;
                this.Width = vs.Right - vs.Left;
            }
        }

        private void Rgt_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (IsCompact && CallStatus != CallStatus.connected)
            {
                return;
            }

            // The change is negated so the helper sees the same sign as for the left edge, where
            // negative means growing. A rightward drag of +20 becomes -20 and moves Right out by
            // 20.
            double checkedHChange = validCheckMaxHorizontalChange(-e.HorizontalChange);

            RECT vs = new RECT();

            vs.Left = (Int32)this.Left;
            vs.Right = (Int32)(this.Left + this.ActualWidth - checkedHChange);
            vs.Bottom = (Int32)(this.Top + this.ActualHeight);
            vs.Top = (Int32)(this.Top);

            const int WMSZ_RIGHT = 2;
            keepProportionSize(ref vs, WMSZ_RIGHT);

            double minHeight = CaclulateMinHeight();

            // Unlike the left edge, Left is not reassigned here because only the right edge moves.
            // Growth is a positive change.
            if (this.Height > minHeight || e.HorizontalChange > 0)
            {
                this.Height = vs.Bottom - vs.Top;
                this.Width = vs.Right - vs.Left;
            }
        }

        private double CaclulateMinHeight()
        {
            // When the call toolbar is on screen, its height is added so the window can't shrink
            // over it.
            if (this.talkingtoolbar != null && talkingtoolbar.Visibility == Visibility.Visible)
            {
                return this.MinHeight + TALKINGTOOLBAR_HEIGHT;
            }
            double minHeight = this.MinHeight;
            return minHeight;
        }

        public void RestartAutoDismissTimer(double interval = 3000d)
        {
            // The call toolbar is shown again until the timer hides it (AutoDismissTimer_Tick).
            if (this.talkingtoolbar != null)
            {
                this.talkingtoolbar.ViewModel.UIVisibility = Visibility.Visible;
            }
            // The interval is passed to the view model as given, with 3000 as the default.
            this.ViewModel.RestartAutoDismissTimer(interval);
        }
        #endregion

        #region private method
        #region Windows Events
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The base call must come first: only after it does the window handle and HwndSource
            // used below exist.
            base.OnSourceInitialized(e);
            // The items are added to the window's system menu. Each command id here matches a case
            // in the menu-command branch of WinProc. Help is added before Exit, so Exit stays the
            // last item.
            IntPtr MenuHand = GetSystemMenu(new WindowInteropHelper(this).Handle, false);
            AppendMenuW(MenuHand, MF_BYPOSITION, 1000u, StringUtils.GetString("RPD_MENU_IMPORT"));
            AppendMenuW(MenuHand, MF_BYPOSITION, 1100u, StringUtils.GetString("RPD_MENU_EXPORT"));
            AppendMenuW(MenuHand, MF_BYPOSITION, 1200u, StringUtils.GetString("RPD_MENU_ABOUT"));
            AppendMenuW(MenuHand, MF_BYPOSITION, 1500u, StringUtils.GetString("RPD_MENU_LOGCOLLECTOR"));

            AppendMenuW(MenuHand, MF_BYPOSITION, SOFTWARE_UPDATE_MENU_ID, StringUtils.GetString("RPD_MENU_CHECK_UPGRADE"));
            // The update item starts greyed out; another part of the program has to enable it.
            EnableMenuItem(MenuHand, SOFTWARE_UPDATE_MENU_ID, MF_BYCOMMAND | MF_GRAYED);
            AppendMenuW(MenuHand, MF_BYPOSITION, 1400u, StringUtils.GetString("RPD_MENU_HELP"));
            AppendMenuW(MenuHand, MF_BYPOSITION, 1300u, StringUtils.GetString("RPD_MENU_EXIT"));

            // Without this hook, none of the message handling in WinProc would run.
            HwndSource source = (System.Windows.PresentationSource.FromVisual(this)) as HwndSource;
            if (source != null)
            {
                source.AddHook(new HwndSourceHook(WinProc));
            }

        }

        // Add for handle X-seriers language switching
        public delegate void SysSettingChangedDelegate();

        /// <summary>
        /// Raised from WinProc on every setting-change message, whatever string the message
        /// carries.
        /// </summary>
        public event SysSettingChangedDelegate SettingChanged;

        private void ResumeFromSleepHandler()
        {
            // The camera starts unless at least one of the checks below turns it off. The checks
            // run in order and each one logs its reason.
            bool startCamera = true;
            // Some scenario should no start camera
            if (this.CentralPanel != null)
            {
                if (this.CentralPanel is View.SelectScenarioView)
                {
                    LogManager.Debug("In SelectScenarioView,do not start camera");
                    startCamera = false;
                }
                else if (this.CentralPanel is View.EntranceView)
                {
                    LogManager.Debug("In EntranceView,do not start camera");
                    startCamera = false;
                }
                else if (this.CentralPanel is View.Licence.LicencePanel)
                {
                    LogManager.Debug("In LicencePanel,do not start camera");
                    startCamera = false;
                }
            }
            // Pairing mode, a minimized or hidden window, and a visible cloud-pairing background
            // each block the camera, even when the central panel would allow it.
            if (IsPairingMode())
            {
                LogManager.Debug("In PairingMode,do not start camera");
                startCamera = false;
            }
            if (WindowState == WindowState.Minimized)
            {
                LogManager.Debug("In Minimized,do not start camera");
                startCamera = false;
            }
            if (!this.IsVisible)
            {
                LogManager.Debug("In Unvisible,do not start camera");
                startCamera = false;
            }
            if (this.cceBackground != null && this.cceBackground.Visibility == Visibility.Visible)
            {
                LogManager.Debug("In CCE,do not start camera");
                startCamera = false;
            }

            if (startCamera)
            {
                LogManager.Debug("In camera active scenario, start camera");
                StartCamera();
            }
        }

        private IntPtr WinProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Stays IntPtr.Zero on every path. The messages differ only in the side effects and in
            // whether handled is set.
            IntPtr result = IntPtr.Zero;
            switch (msg)
            {
                case 26:
                    {
                        // lParam is read as a UTF-16 string. Only the "UserInteractionMode"
                        // setting starts the tablet-mode timer, but subscribers to SettingChanged
                        // are notified for every setting.
                        if ("UserInteractionMode" == System.Runtime.InteropServices.Marshal.PtrToStringUni(lParam))
                        {
                            switchTabletModeTimer.Start();
                        }

                        if (SettingChanged != null)
                        {
                            SettingChanged();
                        }
                    }
                    break;
                // lParam points to the proposed window rect, which is changed here and written
                // back at the end, so the system uses the adjusted size while the user drags.
                case 532:
                    {
                        //add constraints on window resize
                        RECT rc = (RECT)Marshal.PtrToStructure(lParam, typeof(RECT));
                        //Adjust window width and height to logic pixcel
                        var borderThickness = ViewUtils.WindowBorderThickness();
                        // The sidebar width is converted with ViewUtils.ConvertSizeBack so that it
                        // is in the same units as rc before it takes part in the arithmetic below.
                        int sidebarWidth = SIDEBAR_WIDTH;
                        ViewUtils.ConvertSizeBack(SIDEBAR_WIDTH, ref sidebarWidth);
                        System.Console.WriteLine("ConvertBack Sidebar width:" + sidebarWidth);
                        //Window Resize Direction
                        int resizeDirection = wParam.ToInt32();
                        switch (resizeDirection)
                        {
                            case 3:
                            case 5:
                            case 6:
                            case 8:
                                {
                                    // Top, bottom and bottom-corner drags: width follows height at
                                    // 16:9. Client height is the rect height less the rounded top
                                    // and bottom borders, less 65 when the nav bar shows; then the
                                    // side and sidebar widths are added.
                                    rc.Right = (int)((rc.Bottom - (rc.Top + (int)(borderThickness.Top + 0.5) + (int)(borderThickness.Bottom + 0.5))
                                                                   - (Visibility.Visible == this.navBar.Visibility ? 65 : 0))
                                            * 16d / 9d
                                            + (int)(borderThickness.Left + 0.5) + (int)(borderThickness.Right + 0.5) + sidebarWidth  // window's border thickness
                                            + rc.Left);//Take into account that the bottom of the window is higher than the top left corner 
                                    break;
                                }
                            case 1:
                            case 2:
                                {
                                    // Left or right edge drags: the height follows the width.
                                    // Example: width 1324, borders of 8 and a 324 sidebar give
                                    // 984*9/16 = 553.5, then +0.5 = 554, +65 for the nav bar =
                                    // 619, and +16 for the borders = 635. So Bottom becomes Top +
                                    // 635.
                                    rc.Bottom = rc.Top + (int)((rc.Right - rc.Left
                                                              - (int)borderThickness.Left - (int)borderThickness.Right - sidebarWidth
                                                ) * 9d / 16d + 0.5 + (Visibility.Visible == this.navBar.Visibility ? 65 : 0))
                                    + (int)(borderThickness.Top + 0.5) + (int)(borderThickness.Bottom + 0.5);
                                    break;
                                }
                            case 4:
                            case 7:
                                {
                                    // The remaining corners keep the right edge fixed and move
                                    // Left to the 16:9 width. The sidebar width is added here only
                                    // when the sidebar is visible.
                                    rc.Left = rc.Right - (int)((rc.Bottom - rc.Top - (int)borderThickness.Top - (int)borderThickness.Bottom
                                                              - (Visibility.Visible == this.navBar.Visibility ? 65 : 0))
                                                * 16d / 9d + 0.5)
                                    - (Visibility.Visible == this.siderBar.Visibility ? sidebarWidth : 0) - (int)(borderThickness.Left + 0.5) - (int)(borderThickness.Right + 0.5);
                                    break;
                                }
                            default: break;
                        }
                        //Define the maximum and minimum wide high
                        double minFullWidth = 0;
                        double minFullHeight = 0;
                        double maxFullWidth = 0;
                        double maxFullHeight = 0;
                        // The limits are filled in by reference and then converted the same way as
                        // the sidebar width, so they can be compared with rc.
                        this.CaculateWidthHeightRestriction(ref minFullWidth, ref minFullHeight, ref maxFullWidth, ref maxFullHeight);
                        System.Windows.Size minFullSize = new System.Windows.Size(minFullWidth, minFullHeight);
                        System.Windows.Size maxFullSize = new System.Windows.Size(maxFullWidth, maxFullHeight);
                        //change rc to restrict 
                        ViewUtils.ConvertCoordinatesBack(minFullSize, ref minFullSize);
                        ViewUtils.ConvertCoordinatesBack(maxFullSize, ref maxFullSize);
                        bool isTooSmall = (rc.Right - rc.Left < minFullSize.Width) || (rc.Bottom - rc.Top < minFullSize.Height);
                        bool isTooBig = (rc.Right - rc.Left > maxFullSize.Width) || (rc.Bottom - rc.Top > maxFullSize.Height);
                        // An out-of-range rect snaps to exactly the minimum size (or the maximum
                        // size), on both axes, even if only one axis was outside. The minimum wins
                        // if both tests are true. The edge opposite the drag stays put: 3 and 5
                        // keep bottom-left, 2, 6 and 8 keep top-left, 1 and 7 keep top-right, and
                        // 4 keeps bottom-right.
                        if (isTooSmall || isTooBig)
                        {
                            switch (resizeDirection)
                            {
                                case 3:
                                case 5:
                                    rc.Top = rc.Bottom - (isTooSmall ? (int)(minFullSize.Height + 0.5) : (int)(maxFullSize.Height + 0.5));
                                    rc.Right = rc.Left + (isTooSmall ? (int)(minFullSize.Width + 0.5) : (int)(maxFullSize.Width + 0.5));
                                    break;
                                case 2:
                                case 6:
                                case 8:
                                    rc.Bottom = rc.Top + (isTooSmall ? (int)(minFullSize.Height + 0.5) : (int)(maxFullSize.Height + 0.5));
                                    rc.Right = rc.Left + (isTooSmall ? (int)(minFullSize.Width + 0.5) : (int)(maxFullSize.Width + 0.5));
                                    break;
                                case 1:
                                case 7:
                                    rc.Bottom = rc.Top + (isTooSmall ? (int)(minFullSize.Height + 0.5) : (int)(maxFullSize.Height + 0.5));
                                    rc.Left = rc.Right - (isTooSmall ? (int)(minFullSize.Width + 0.5) : (int)(maxFullSize.Width + 0.5));
                                    break;
                                case 4:
                                    rc.Top = rc.Bottom - (isTooSmall ? (int)(minFullSize.Height + 0.5) : (int)(maxFullSize.Height + 0.5));
                                    rc.Left = rc.Right - (isTooSmall ? (int)(minFullSize.Width + 0.5) : (int)(maxFullSize.Width + 0.5));
                                    break;
                                default: break;
                            }
                        }
                        // Writing the rect back into the caller's buffer is what makes the changed
                        // size take effect.
                        Marshal.StructureToPtr(rc, lParam, true);
                    }
                    break;
                case 36:
                    // Maximize limits are changed only when the window sits on the primary screen.
                    // On other screens the message is left for default handling.
                    if (DeviceUtils.GetScreen(ViewUtils.MainWindowHandlePtr).Primary)
                    {
                        WmGetMinMaxInfo(hwnd, lParam);
                        handled = true;                        
                    }
                    break;
                case 536:
                    int wParameter = wParam.ToInt32();
                    // Back from suspend state to normal state, restart camera
                    if (wParameter == 7)
                    {
                        LogManager.Debug("WinProc -- WM_POWERBROADCAST wParam value: {0}, start camera", 7);

                        DispatcherTimer dt = new DispatcherTimer();
                        dt.Tick += (s, e) => 
                        {
                            ((DispatcherTimer)s).Stop();
                            ResumeFromSleepHandler();
                        };
                        dt.Interval = TimeSpan.FromSeconds(2);//delay 2s,wait for UI updating
                        dt.Start();

                        // Video inputs are listed again at once. The current selection is applied
                        // again only when at least one input is found.
                        ModuleContext.Instance.AVInputOutputManager.GetAvailableAvInputs();
                        if (ModuleContext.Instance.AVInputOutputManager.VideoInputs != null && ModuleContext.Instance.AVInputOutputManager.VideoInputs.Length > 0)
                        {
                            LogManager.Debug("Get video inputs succeed.");
                            ModuleContext.Instance.AVInputOutputManager.SetVideoInputByDevice(ModuleContext.Instance.AVInputOutputManager.CurSelVideoInput);
                        }
                    }
                    //Preparing to suspend state，stop camera
                    else if (wParameter == 4)
                    {
                        LogManager.Debug("WinProc -- PBT_APMSUSPEND wParam value: {0}, stop camera.", 4);
                        StopCamera();
                    }
                    break;
            }

            //Click the top of the system menu (system menu directly)
            if (msg == 274)
            {
                switch (wParam.ToInt32())
                {
                    case 61440:
                    case 61456:
                    case 61728:
                        // These three commands are blocked only while the registry tablet flag is
                        // 1 and the window isn't minimized. Otherwise they pass through with
                        // handled false.
                        if (1 == RegEditUtils.GetTabletModeFlagInRegistry() && WindowState != WindowState.Minimized)
                        {
                            //Suppress minimized,maximized and restore when in tablet mode
                            handled = true;
                            return result;
                        }
                        else
                            handled = false;
                        break;
                    case 61488:
                        // Leaving compact mode: the camera is restarted and the layout restored
                        // before IsCompact is cleared, and the sidebar's view model is then told
                        // of the new state.
                        if (IsCompact)
                        {
                            StartCamera();
                            UnCompactWPFWindow();
                            this.IsCompact = false;
                            siderBar.MainPanel.ViewModel.IsWindowCompact = this.IsCompact;
                        }
                        break;
                    case 1000:
                        {
                            showImportWindow();
                            handled = true;
                            return result;
                        }
                    case 1100:
                        {
                            showExportWindow();
                            handled = true;
                            return result;
                        }
                    case 1200:
                        {
                            this.showVersionInfo();
                            handled = true;
                            return result;
                        }
                    case 1400:
                        {
                            try
                            {
                                // Opens the help page with the shell's default handler; a failure
                                // is logged and never stops the message loop.
                                System.Diagnostics.Process.Start("http://support.example/video/desktop/help.html");
                            }
                            catch (Exception ex)
                            {
                                LogManager.Error("Error while open help website:{0}", "http://support.example/video/desktop/help.html");
                                LogManager.Error(ex.Message);
                            }
                            handled = true;
                            return result;
                        }
                    case 1300:
                        {
                            // handled is set before ExitWPFWindow, since that call shuts the
                            // application down.
                            handled = true;
                            ExitWPFWindow();
                            return result;
                        }

                    case 1500:
                        {
                            // Runs the log collector from the application's base directory. No
                            // exception is caught here.
                            System.Diagnostics.Process.Start(System.AppDomain.CurrentDomain.BaseDirectory + "RPDLogCollector.exe");
                            handled = true;
                            return result;
                        }

                    case 1600:
                        {
                            // New upgrade flow
                            this.ViewModel.IsShowNoneUpdateNotify = true;
                            ModuleContext.Instance.SoftUpdateManager.CheckUpdate();
                            handled = true;

                            return result;
                        }

                }

            }
            else if (msg == NativeMethods.WM_SHOWME)
            {
                // The request to show the window is ignored while content is being sent in the
                // first call session, or while smart pairing plays content, so sharing isn't
                // covered by the window.
                bool isSharing = (ModuleContext.Instance.CallManager.callSessions.Count > 0 && ModuleContext.Instance.CallManager.callSessions[0].mediaSession.IsSendingContent) || SmartPairingManager.SharedInstance().PlayContentStatus != PlayContentStatus.Stopped;
                if (isSharing)
                {
                    return IntPtr.Zero;
                }
                restoreWindow();
            }
            else if (msg == NativeMethods.WM_COPYDATA)
            {
                
                // A null lParam carries no data and is skipped.
                if (lParam != System.IntPtr.Zero)
                {
                    NativeMethods.COPYDATASTRUCT copyData = (NativeMethods.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(NativeMethods.COPYDATASTRUCT));
                    // The sender's block ends in a NUL (counted in cbData), so the text ends there.
                    string str = Marshal.PtrToStringAnsi(copyData.lpData);
                    LogManager.Debug("WinProc -- WM_COPYDATA Input parameter: {0}", str);
                    // The window is brought back only outside tablet mode, and only when it is
                    // hidden or inactive. The restore is queued on the dispatcher instead of
                    // running inside the message handler.
                    if (RegEditUtils.GetTabletModeFlagInRegistry() == 0 && (!this.IsVisible || !this.IsActive))
                        this.Dispatcher.BeginInvoke(new Action(() => { restoreWindow(); }), null);
                    // On the entrance view, only strings with this one prefix start a call; on any
                    // other panel every string does.
                    if (!(CentralPanel is EntranceView) || (str != null && str.StartsWith("drataviawsc")))
                    {
                        autoMakeCallwithString(str);
                    }
                }
            }
            else if (msg == 126)
            {
                // The low 16 bits of lParam are compared with the high 16 bits. For example,
                // 0x02D00500 has a low half of 0x0500 (1280) and a high half of 0x02D0 (720), so
                // the window is resized.
                if (((int)lParam % 0x10000 > (int)lParam / 0x10000))
                {
                    if (!IsCompact)
                    {
                        // With the call toolbar showing, only the width is recalculated; otherwise
                        // setWindowBounds sets the whole bounds.
                        if (talkingtoolbar != null && talkingtoolbar.Visibility == Visibility.Visible)
                        {
                            Width = CalculateWindowWith(siderBar.Visibility == Visibility.Visible);
                        }
                        else
                        {
                            setWindowBounds();
                        }
                    }

                }
            }
            return result;
        }

        public void ExitWPFWindow()
        {
            // The tray icon is disposed first and the field cleared, so later code sees null
            // instead of a disposed icon.
            m_notifyIcon.Dispose();
            m_notifyIcon = null;
            terminateeTelStarClient();
            
            // Cloud pairing is undone only when its state is known and paired, before the
            // application shuts down.
            if (ModuleContext.Instance.CCEManager.CurrentPairStatus != CCE_PAIR_STATUS.UNKNOWN && ModuleContext.Instance.CCEManager.CurrentPairStatus != CCE_PAIR_STATUS.UNPAIRED)
            {
                ModuleContext.Instance.CCEManager.Unpair();
            }
            System.Windows.Application.Current.Shutdown();
        }
        #region maximized
        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            // The structure is read from lParam, changed, and always written back at the end, even
            // when no monitor is found.
            NativeMethods.MINMAXINFO MinMaxInfo = (NativeMethods.MINMAXINFO)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(NativeMethods.MINMAXINFO));
            const int MONITOR_DEFAULTTONEAREST = 2;
            IntPtr Monitor = NativeMethods.MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            if (Monitor != IntPtr.Zero)
            {
                NativeMethods.MONITORINFO MonitorInfo = new NativeMethods.MONITORINFO();
                NativeMethods.GetMonitorInfo(Monitor, MonitorInfo);
                NativeMethods.RECT MonitorRect = MonitorInfo.rcWork;
                NativeMethods.RECT MonitorRectOriginal = MonitorInfo.rcMonitor;
                if (IsCompact)
                {
                    Thickness thick = ViewUtils.WindowBorderThickness();

                    // In compact mode the maximized window stays narrow and sits against the right
                    // of the work area, offset by the sidebar width and the right border. Its
                    // height fills the work area.
                    MinMaxInfo.ptMaxPosition.x = Math.Abs(MonitorRect.Right - SIDEBAR_WIDTH - (int)thick.Right); // x coordinate changed according to the position of the desktop icon
                    MinMaxInfo.ptMaxPosition.y = Math.Abs(MonitorRect.Top - MonitorRectOriginal.Top);
                    MinMaxInfo.ptMaxSize.x = (int)this.ActualWidth;
                    MinMaxInfo.ptMaxSize.y = Math.Abs(MonitorRect.Bottom - MonitorRect.Top);
                }
                else
                {
                    //x coordinate changed according to the position of the desktop icon
                    MinMaxInfo.ptMaxPosition.x = Math.Abs(MonitorRect.Left - MonitorRectOriginal.Left);
                    MinMaxInfo.ptMaxPosition.y = Math.Abs(MonitorRect.Top - MonitorRectOriginal.Top);
                    MinMaxInfo.ptMaxSize.x = Math.Abs(MonitorRect.Right - MonitorRect.Left);
                    MinMaxInfo.ptMaxSize.y = Math.Abs(MonitorRect.Bottom - MonitorRect.Top);
                }
                
            }
            System.Runtime.InteropServices.Marshal.StructureToPtr(MinMaxInfo, lParam, true);
        }
        #endregion
        #endregion

        private bool parsetoProtocolandAddress(string input, out CallType type, out string address)
        {
            // The outputs start with defaults, so a false return still leaves type as H323 and
            // address as empty or filled.
            type = CallType.H323;
            address = string.Empty;
            var index = input.IndexOf(':');
            // Input without a colon fails and leaves address empty.
            if (index < 0) return false;
            var protocol = input.Substring(0, index);
            var status = true;
            if (protocol.Equals("callto", StringComparison.InvariantCultureIgnoreCase))
            {
                //parse
                var callToproperty = input.Substring(index + 1, input.Length - index - 1);
                var propertyDelimiter = callToproperty.IndexOf(':');
                if (propertyDelimiter < 0)
                {
                    //no specific protocol: 
                    PreferenceItem item = ModuleContext.Instance.PreferenceInfluxRetriever.GetPreferenceItem(PreferenceKey.DIALING_PREFERENCE);
                    if (item.Value != null)
                    {
                        string dialing = item.Value.ToUpper().Trim();
                        CallType ckt = "H323".Equals(dialing) ? CallType.H323 : CallType.SIP;
                        type = ckt;
                    }
                    else
                    {
                        // An unset preference value defaults to SIP.
                        type = CallType.SIP;
                    }
                    
                    
                }
                else
                {
                    // Only sip, h323 and h.323 are matched. Any other inner prefix leaves type at
                    // its H323 default while still returning true.
                    var realProtocol = callToproperty.Substring(0, callToproperty.IndexOf(':'));
                    if (realProtocol.Equals("sip", StringComparison.InvariantCultureIgnoreCase))
                        type = CallType.SIP;
                    else if (realProtocol.Equals("h323", StringComparison.InvariantCultureIgnoreCase) || realProtocol.Equals("h.323", StringComparison.InvariantCultureIgnoreCase))
                        type = CallType.H323;
                }
            }
            else if (protocol.Equals("sip", StringComparison.InvariantCultureIgnoreCase))
                type = CallType.SIP;
            else if (protocol.Equals("h323", StringComparison.InvariantCultureIgnoreCase) || protocol.Equals("h.323", StringComparison.InvariantCultureIgnoreCase))
                type = CallType.H323;
            else
            {
                LogManager.Debug("parsetoProtocolandAddress -- The protocol is not supported: {0}", protocol);
                // An unknown outer protocol still fills address below, but the false return tells
                // the caller not to use it.
                status = false;
            }
            // The address is everything after the first colon. For example, "callto:sip:user@host"
            // gives SIP with address "sip:user@host", and "h323:1234" gives H323 with "1234".
            address = input.Substring(index + 1, input.Length - index - 1);
            return status;
        }
        #endregion
    }
}
