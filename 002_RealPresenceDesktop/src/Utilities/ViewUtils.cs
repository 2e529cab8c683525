using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.View;
using RealPresenceDesktop.View.CCE;
using RealPresenceDesktop.View.Licence;
using RealPresenceDesktop.View.PreviewWindow;
using RealPresenceDesktop.View.RPWS;
using RealPresenceDesktop.ViewCommands;
using RealPresenceDesktop.XMLAPI.schema;
using WindowState = System.Windows.WindowState;

namespace RealPresenceDesktop.Utilities
{
    /// <summary>
    /// Shared helpers of the views: the main window and its sidebar, navigation bar and central
    /// panel, DPI conversions between device pixels and WPF units, the web views of web meetings
    /// and pairing, the content preview windows and the licence view.
    /// </summary>
    public static class ViewUtils
    {
        /// <summary>
        /// Which page of the web meeting sidebar is shown; UnKnown means none.
        /// </summary>
        public enum RpwsWebViewType
        {
            UnKnown = 0,
            ShareContent,
            GroupChats,
            Participants
        }

        // Routes of the web meeting page for each RpwsWebViewType, in the enum's order.
        private static readonly string[] _rpwsSidebarRoutes = { "stage", "sharecontent", "groupchats", "participants" };

        private const int WS_EX_APPWINDOW = 0x00040000;

        private const int SM_CYCAPTION = 4;
        private const int SM_CXSIZEFRAME = 32;
        private const int SM_CYSIZEFRAME = 33;
        private const int SM_CXPADDEDBORDER = 92;

        private static WPFWindow _wpfWindow;
        private static IntPtr _mainWindowHandle = IntPtr.Zero;
        private static double _currentDPI = 0;
        private static ByodWebViewPanel _webViewPanel;
        private static SendContentPreviewWindow _previewWindow;
        private static ShareWhiteBoard _whiteBoard;

        #region Web meeting state

        /// <summary>
        /// Web view of the current web meeting (created when the meeting call is made).
        /// </summary>
        public static RpwsWebView _RpwsWebViewPanel;

        public static RpwsWebViewType _RpwsWebViewType = RpwsWebViewType.UnKnown;

        /// <summary>
        /// Self view shown beside the received content of a web meeting.
        /// </summary>
        public static ECSPreviewWindow _ecsPreviewWindow;

        /// <summary>
        /// True while the web meeting shows received content in the video area.
        /// </summary>
        public static bool _isReceivingContent = false;

        /// <summary>
        /// The web meeting page needs Internet Explorer 11 in the browser control.
        /// </summary>
        public static bool _isIEVersionOK = IEHelper.GetIEMajorVersion() >= 11;

        #endregion

        /// <summary>
        /// Set while the client is being signed out because the account signed in elsewhere.
        /// </summary>
        public static bool isFromKickedOff = false;

        /// <summary>
        /// Index of the shared monitor, -1 when no monitor is shared.
        /// </summary>
        public static int ShareMonitorIndex = -1;

        /// <summary>
        /// Window handle of the shared application, -1 when no application is shared.
        /// </summary>
        public static int ShareAppHwnd = -1;

        /// <summary>
        /// Last answer of the licence module, null until it has answered.
        /// </summary>
        public static LicenseStatus LicenseStatus;

        /// <summary>
        /// Licence number of the last successful activation.
        /// </summary>
        public static string LicenseNumber = string.Empty;

        // Set when the licence view was asked for before the licence module answered.
        private static bool _licenceViewPending = false;

        /// <summary>
        /// True while a licence view waits for the licence module's answer.
        /// </summary>
        public static bool LicenceViewPending
        {
            get { return _licenceViewPending; }
        }

        #region Main window

        /// <summary>
        /// The main window (registered by its constructor).
        /// </summary>
        public static WPFWindow WPFWindow()
        {
            return _wpfWindow;
        }

        internal static void SetWPFWindow(WPFWindow window)
        {
            _wpfWindow = window;
            _mainWindowHandle = IntPtr.Zero;
        }

        public static IntPtr MainWindowHandlePtr
        {
            get
            {
                if (_mainWindowHandle == IntPtr.Zero && _wpfWindow != null)
                {
                    if (_wpfWindow.Dispatcher.CheckAccess())
                    {
                        _mainWindowHandle = new WindowInteropHelper(_wpfWindow).Handle;
                    }
                    else
                    {
                        _mainWindowHandle = (IntPtr)_wpfWindow.Dispatcher.Invoke(new Func<IntPtr>(() => new WindowInteropHelper(_wpfWindow).Handle));
                    }
                }
                return _mainWindowHandle;
            }
        }

        public static int MainWindowHandle
        {
            get { return MainWindowHandlePtr.ToInt32(); }
        }

        public static bool IsWPFWindowForeground()
        {
            IntPtr handle = MainWindowHandlePtr;
            return handle != IntPtr.Zero && GetForegroundWindow() == handle;
        }

        /// <summary>
        /// Puts the main window back to its plain framed form (it may have been left frameless by
        /// full screen or tablet mode).
        /// </summary>
        public static void NormalizeWindows()
        {
            WPFWindow window = WPFWindow();
            if (window == null || window.Immersed)
            {
                return;
            }
            window.WindowStyle = WindowStyle.SingleBorderWindow;
            window.ResizeMode = ResizeMode.CanResize;
            window.Topmost = false;
        }

        /// <summary>
        /// Enters or leaves full screen (immersed) mode of the main window.
        /// </summary>
        public static void ToggleImmersed()
        {
            WPFWindow window = WPFWindow();
            if (window == null)
            {
                return;
            }

            if (!window.Immersed)
            {
                window.PreviousWinStateNormal = window.WindowState == WindowState.Normal;
                window.WinLeft = window.Left;
                window.WinTop = window.Top;
                window.WinWidth = window.ActualWidth;
                window.WinHeight = window.ActualHeight;
                window.Immersed = true;
                MaximizeWindows(true);
            }
            else
            {
                window.Immersed = false;
                window.WindowStyle = WindowStyle.SingleBorderWindow;
                if (window.PreviousWinStateNormal)
                {
                    window.WindowState = WindowState.Normal;
                    window.Left = window.WinLeft;
                    window.Top = window.WinTop;
                    window.Width = window.WinWidth;
                    window.Height = window.WinHeight;
                }
                else
                {
                    window.WindowState = WindowState.Maximized;
                }
            }
            window.ViewModel.IsFullScreen = window.Immersed;
            // The call toolbar's full-screen button follows every toggle, not only its own click.
            if (window.talkingtoolbar != null)
            {
                window.talkingtoolbar.ViewModel.notifyPropertyChanged("IsFullScreen");
            }
            window.AdjustVideoPosition();
        }

        /// <summary>
        /// Maximizes the main window; in immersed mode without its frame.
        /// </summary>
        public static void MaximizeWindows(bool immersed)
        {
            WPFWindow window = WPFWindow();
            if (window == null)
            {
                return;
            }
            if (immersed)
            {
                // The frame is dropped while not maximized, so the change takes effect at once.
                window.WindowState = WindowState.Normal;
                window.WindowStyle = WindowStyle.None;
            }
            window.WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Puts the main window into the given full screen state.
        /// </summary>
        public static void SetVideoLayout(bool isFullScreen)
        {
            WPFWindow window = WPFWindow();
            if (window != null && window.Immersed != isFullScreen)
            {
                ToggleImmersed();
            }
        }

        /// <summary>
        /// Shows or hides the self view (picture in picture) of the call.
        /// </summary>
        public static void togglePIP(bool show)
        {
            WPFWindow window = WPFWindow();
            if (window != null)
            {
                window.ViewModel.IsShowPIP = show;
            }
            RPDCommandManager.Instance.ShowPIP.Execute(show);
        }

        #endregion

        #region Sidebar, navigation bar and central panel

        public static SiderBar GetSidebar()
        {
            return WPFWindow().siderBar;
        }

        public static bool IsSiderbarVisible()
        {
            WPFWindow window = WPFWindow();
            return window != null && window.siderBar.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Shows or hides the sidebar column; a shown normal (not compact, not maximized) window
        /// keeps its 16:9 video area by changing its width.
        /// </summary>
        public static void ShowSidebar(bool show)
        {
            WPFWindow window = WPFWindow();
            if (window == null)
            {
                return;
            }
            window.isShowSideBar = show;
            if (show)
            {
                window.siderBar.Visibility = Visibility.Visible;
                window.rootLayoutGrid.ColumnDefinitions[1].Width = new GridLength(window.SIDEBAR_WIDTH);
            }
            else
            {
                window.siderBar.Visibility = Visibility.Collapsed;
                window.rootLayoutGrid.ColumnDefinitions[1].Width = new GridLength(0);
            }
            // Before the window is shown it has no height to compute from; it is sized when shown.
            if (window.IsLoaded && window.WindowState == WindowState.Normal && !window.IsCompact && !window.Immersed)
            {
                window.Width = window.CalculateWindowWith(show);
            }
        }

        /// <summary>
        /// Shows (or hides) the named panel in the sidebar; showing it shows the sidebar.
        /// </summary>
        public static void ShowPanelInSideBar(string panelName, bool show)
        {
            if (show && !IsSiderbarVisible())
            {
                ShowSidebar(true);
            }
            GetSidebar().ShowPanel(panelName, show);
        }

        /// <summary>
        /// True when the sidebar is shown with the named panel visible.
        /// </summary>
        public static bool GetPanelVisiblityInSideBar(string panelName)
        {
            return IsSiderbarVisible() && GetSidebar().GetPanelVisiblity(panelName);
        }

        /// <summary>
        /// Shows (or hides) the in-call side view, with the sidebar that holds it.
        /// </summary>
        public static void ShowInCallSideView(bool show, bool isMusicMode = false)
        {
            if (show)
            {
                ShowSidebar(true);
                GetSidebar().ShowInCallSideView(true, isMusicMode);
            }
            else
            {
                GetSidebar().ShowInCallSideView(false, isMusicMode);
                ShowSidebar(false);
            }
        }

        /// <summary>
        /// Shows the sidebar in pairing mode: the main panel on its room pairing tab (or the cloud
        /// pairing tab when room pairing is turned off).
        /// </summary>
        public static void ShowPairModeSideBar()
        {
            WPFWindow window = WPFWindow();
            DialPadView mainPanel = window.siderBar.MainPanel;
            mainPanel.ViewModel.IsCallMode = false;
            ShowSidebar(true);
            ShowPanelInSideBar("MainPanel", true);

            bool ppcipEnabled;
            if (!bool.TryParse(ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENABLE_PPCIP), out ppcipEnabled))
            {
                ppcipEnabled = true;
            }
            if (ppcipEnabled)
            {
                mainPanel._ppcipBtn.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
            else
            {
                mainPanel._cceBtn.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }

        /// <summary>
        /// Shows or hides the navigation bar and, on it, the Back button.
        /// </summary>
        public static void ShowNavBar(bool show, bool showBack = false)
        {
            WPFWindow window = WPFWindow();
            if (window != null)
            {
                window.ShowNavBar(show, showBack);
            }
        }

        /// <summary>
        /// Closes the panel shown in the central area of the main window.
        /// </summary>
        public static void CloseCentralPanel()
        {
            WPFWindow window = WPFWindow();
            if (window == null || window.CentralPanel == null)
            {
                return;
            }

            UIElement panel = window.CentralPanel;
            MethodInfo closePanel = panel.GetType().GetMethod("ClosePanel", Type.EmptyTypes);
            if (closePanel != null)
            {
                closePanel.Invoke(panel, null);
            }
            else
            {
                // The licence panel closes with a flag telling whether the licence was activated.
                closePanel = panel.GetType().GetMethod("ClosePanel", new Type[] { typeof(bool) });
                if (closePanel != null)
                {
                    closePanel.Invoke(panel, new object[] { false });
                }
            }

            // A panel without its own ClosePanel (or one that left itself set) is closed here.
            if (window.CentralPanel == panel)
            {
                panel.Visibility = Visibility.Hidden;
                window.CentralPanel = null;
            }
        }

        /// <summary>
        /// Shows again the central panel that was put aside (for a call) and forgets it.
        /// </summary>
        public static void ShowNeedsToRestoredCentralPanel()
        {
            WPFWindow window = WPFWindow();
            if (window == null || window.NeedsToRestoredCentralPanel == null)
            {
                return;
            }

            UIElement panel = window.NeedsToRestoredCentralPanel;
            window.NeedsToRestoredCentralPanel = null;
            // A closed licence panel has left the window; it goes back where LaunchLicenceView put it.
            if (panel is LicencePanel && ((LicencePanel)panel).Parent == null)
            {
                window.rootCanvas.Children.Add(panel);
            }
            MethodInfo showPanel = panel.GetType().GetMethod("ShowPanel", Type.EmptyTypes);
            if (showPanel != null)
            {
                showPanel.Invoke(panel, null);
            }
            else
            {
                panel.Visibility = Visibility.Visible;
                window.CentralPanel = panel;
            }
        }

        #endregion

        #region Licence

        /// <summary>
        /// Start-up stage: asks the licence module for the licence status. A licence view asked for
        /// before the answer is shown now.
        /// </summary>
        public static bool StartLicenseModule()
        {
            LicenseStatus status = ModuleContext.Instance.LicenseManager.StartLicenseModule();
            if (status == null)
            {
                LogManager.Error("ViewUtils::StartLicenseModule no answer from the licence module.");
                return false;
            }

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                LicenseStatus = status;
                if (_licenceViewPending)
                {
                    _licenceViewPending = false;
                    LaunchLicenceView();
                }
            }));
            return true;
        }

        /// <summary>
        /// Shows the licence panel for the licence module's answer; before the answer the sidebar
        /// and navigation bar are hidden and the panel is shown as soon as the answer comes.
        /// </summary>
        public static void LaunchLicenceView()
        {
            if (LicenseStatus == null)
            {
                LogManager.Debug("ViewUtils::LaunchLicenceView licence status not known yet, the view follows the licence module's answer.");
                _licenceViewPending = true;
                // Nothing behind the licence view is usable while the answer is awaited.
                ShowSidebar(false);
                ShowNavBar(false, false);
                return;
            }

            WPFWindow window = WPFWindow();
            if (window.licencePanel != null)
            {
                window.rootCanvas.Children.Remove(window.licencePanel);
            }
            if (window.CentralPanel != null)
            {
                CloseCentralPanel();
            }

            window.licencePanel = new LicencePanel(LicenseStatus);
            window.licencePanel.HorizontalAlignment = HorizontalAlignment.Stretch;
            window.licencePanel.VerticalAlignment = VerticalAlignment.Stretch;
            window.rootCanvas.Children.Add(window.licencePanel);
            ShowSidebar(false);
            ShowNavBar(false, false);
            window.StopCamera();
            window.licencePanel.ShowPanel();
        }

        #endregion

        #region Calls

        /// <summary>
        /// Protocol of a call placed without one: the dialing preference, or the other protocol
        /// when only that one is enabled.
        /// </summary>
        public static CallType GetCallType()
        {
            ISettingRetriever settings = ModuleContext.Instance.UserPreferenceRetriever;
            string dialing = settings.GetPreferenceValue(PreferenceKey.DIALING_PREFERENCE);
            CallType callType = (dialing != null && "H323".Equals(dialing.Trim().ToUpper())) ? CallType.H323 : CallType.SIP;

            bool h323Enabled = IsPreferenceTrue(PreferenceKey.ENABLE_H323);
            bool sipEnabled = IsPreferenceTrue(PreferenceKey.ENABLE_SIP);
            if (callType == CallType.H323 && !h323Enabled && sipEnabled)
            {
                callType = CallType.SIP;
            }
            else if (callType == CallType.SIP && !sipEnabled && h323Enabled)
            {
                callType = CallType.H323;
            }
            return callType;
        }

        /// <summary>
        /// A call that does not reach its destination is placed again over the other protocol
        /// when both protocols are enabled.
        /// </summary>
        public static bool GetIfNeedRecall()
        {
            return IsPreferenceTrue(PreferenceKey.ENABLE_H323) && IsPreferenceTrue(PreferenceKey.ENABLE_SIP);
        }

        internal static bool IsPreferenceTrue(PreferenceKey key)
        {
            bool value;
            return bool.TryParse(ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(key), out value) && value;
        }

        /// <summary>
        /// Name of the far end: its display name, else its first known address.
        /// </summary>
        public static string RemoteNameFromCallSession(ICallSession session)
        {
            if (session == null || session.remoteAddressInfo == null)
            {
                return string.Empty;
            }
            if (!string.IsNullOrEmpty(session.remoteAddressInfo.displayName))
            {
                return session.remoteAddressInfo.displayName;
            }
            foreach (string address in session.remoteAddressInfo.addressMap.Values)
            {
                if (!string.IsNullOrEmpty(address))
                {
                    return address;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// True when the caller of the session is the one the chat input view is chatting with
        /// (the user part of the chat address matches the caller's name or an address).
        /// </summary>
        public static bool IsChatorAndCallerTheSame(ICallSession session)
        {
            string chatorJid = ModuleContext.Instance.ChatManager.ChatorJID;
            if (session == null || session.remoteAddressInfo == null || string.IsNullOrEmpty(chatorJid))
            {
                return false;
            }

            string chator = UserPart(chatorJid);
            if (chator.Length == 0)
            {
                return false;
            }
            if (chator.Equals(UserPart(session.remoteAddressInfo.displayName), StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            foreach (string address in session.remoteAddressInfo.addressMap.Values)
            {
                if (chator.Equals(UserPart(address), StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        // "sip:alice@host/resource" gives "alice".
        private static string UserPart(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return string.Empty;
            }
            string user = address.Trim();
            int colon = user.IndexOf(':');
            if (colon >= 0 && colon < user.IndexOf('@'))
            {
                user = user.Substring(colon + 1);
            }
            int at = user.IndexOf('@');
            if (at >= 0)
            {
                user = user.Substring(0, at);
            }
            int slash = user.IndexOf('/');
            if (slash >= 0)
            {
                user = user.Substring(0, slash);
            }
            return user;
        }

        #endregion

        #region Web views

        /// <summary>
        /// Web view of cloud pairing, shown in the pairing background.
        /// </summary>
        public static ByodWebViewPanel WebViewPanel
        {
            get
            {
                if (_webViewPanel == null)
                {
                    _webViewPanel = new ByodWebViewPanel();
                }
                return _webViewPanel;
            }
        }

        public static void ShowCCEWebView(bool show)
        {
            WebViewPanel.Visibility = show ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// While content is received, the web meeting page shows its own sidebar beside the
        /// content, and the client's sidebar is closed.
        /// </summary>
        public static void ShowSidebarInWebview()
        {
            if (_RpwsWebViewPanel == null || !_isReceivingContent)
            {
                return;
            }
            _RpwsWebViewPanel.callback.DoSetView("stagewithsidebar");
            if (IsSiderbarVisible())
            {
                ShowSidebar(false);
            }
            if (_RpwsWebViewType != RpwsWebViewType.UnKnown)
            {
                ShowRpwsSidebar((int)_RpwsWebViewType);
            }
        }

        /// <summary>
        /// The web meeting page drops its own sidebar: only the content while content is received.
        /// </summary>
        public static void HideSidebarInWebview()
        {
            if (_RpwsWebViewPanel == null || !_isReceivingContent)
            {
                return;
            }
            _RpwsWebViewPanel.callback.DoSetView("stageonly");
        }

        /// <summary>
        /// Opens the given page (an RpwsWebViewType value) of the web meeting sidebar.
        /// </summary>
        public static void ShowRpwsSidebar(int type)
        {
            if (_RpwsWebViewPanel == null || type < 0 || type >= _rpwsSidebarRoutes.Length)
            {
                return;
            }
            _RpwsWebViewPanel.callback.DoGO(_rpwsSidebarRoutes[type]);
        }

        #endregion

        #region Content preview and whiteboard

        public static bool IsECSPreviewWindowVisible()
        {
            return _ecsPreviewWindow != null && _ecsPreviewWindow.IsVisible;
        }

        /// <summary>
        /// Window that shows the call while the client shares content.
        /// </summary>
        public static SendContentPreviewWindow PreviewWindow
        {
            get
            {
                if (_previewWindow == null)
                {
                    _previewWindow = new SendContentPreviewWindow();
                }
                return _previewWindow;
            }
        }

        /// <summary>
        /// The whiteboard over the shared content; a new one when asked for (or when none exists).
        /// </summary>
        public static ShareWhiteBoard GetWhiteBoard(bool createNew)
        {
            if (createNew || _whiteBoard == null)
            {
                if (_whiteBoard != null)
                {
                    _whiteBoard.Close();
                }
                _whiteBoard = new ShareWhiteBoard();
            }
            return _whiteBoard;
        }

        public static void CloseWhiteBoard()
        {
            if (_whiteBoard != null)
            {
                _whiteBoard.Close();
                _whiteBoard = null;
            }
        }

        /// <summary>
        /// Lays the whiteboard over what is shared: the shared application or the shared monitor.
        /// </summary>
        public static void AttachWhiteBoard()
        {
            if (_whiteBoard == null)
            {
                return;
            }
            if (ShareAppHwnd != -1)
            {
                _whiteBoard.CaptureWindow(new IntPtr(ShareAppHwnd));
            }
            else if (ShareMonitorIndex != -1)
            {
                _whiteBoard.CaptureScreen(ShareMonitorIndex);
            }
        }

        #endregion

        #region Windows and DPI

        /// <summary>
        /// Dots per inch of the screen (96 at 100 %).
        /// </summary>
        public static double CurrentDPI
        {
            get
            {
                if (_currentDPI <= 0)
                {
                    try
                    {
                        using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                        {
                            _currentDPI = graphics.DpiX;
                        }
                    }
                    catch (Exception e)
                    {
                        LogManager.Exception(e);
                        _currentDPI = 96d;
                    }
                }
                return _currentDPI;
            }
        }

        /// <summary>
        /// Size of a part of a window frame, in device pixels.
        /// </summary>
        public static int WindowFrameSize(WindowFrameSizeIndex index)
        {
            switch (index)
            {
                case WindowFrameSizeIndex.LeftBorder:
                case WindowFrameSizeIndex.RightBorder:
                    return GetSystemMetrics(SM_CXSIZEFRAME) + GetSystemMetrics(SM_CXPADDEDBORDER);
                case WindowFrameSizeIndex.TopBorder:
                case WindowFrameSizeIndex.BottomBorder:
                    return GetSystemMetrics(SM_CYSIZEFRAME) + GetSystemMetrics(SM_CXPADDEDBORDER);
                case WindowFrameSizeIndex.CaptionBar:
                    return GetSystemMetrics(SM_CYCAPTION);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Frame of the main window in WPF units: the borders, the caption counted in the top.
        /// </summary>
        public static Thickness WindowBorderThickness()
        {
            WPFWindow window = WPFWindow();
            if (window != null && window.WindowStyle == WindowStyle.None)
            {
                return new Thickness(0);
            }
            double scale = 96d / CurrentDPI;
            return new Thickness(
                WindowFrameSize(WindowFrameSizeIndex.LeftBorder) * scale,
                (WindowFrameSize(WindowFrameSizeIndex.TopBorder) + WindowFrameSize(WindowFrameSizeIndex.CaptionBar)) * scale,
                WindowFrameSize(WindowFrameSizeIndex.RightBorder) * scale,
                WindowFrameSize(WindowFrameSizeIndex.BottomBorder) * scale);
        }

        /// <summary>
        /// Device pixels to WPF units.
        /// </summary>
        public static void ConvertCoordinates(Rect source, ref Rect dest)
        {
            double scale = 96d / CurrentDPI;
            dest = new Rect(source.X * scale, source.Y * scale, source.Width * scale, source.Height * scale);
        }

        /// <summary>
        /// Device pixels to WPF units.
        /// </summary>
        public static void ConvertCoordinates(System.Drawing.Rectangle source, ref System.Drawing.Rectangle dest)
        {
            double scale = 96d / CurrentDPI;
            dest = new System.Drawing.Rectangle(
                (int)Math.Round(source.X * scale),
                (int)Math.Round(source.Y * scale),
                (int)Math.Round(source.Width * scale),
                (int)Math.Round(source.Height * scale));
        }

        /// <summary>
        /// A size in device pixels to WPF units, so a view keeps its pixel size on any DPI.
        /// </summary>
        public static void ConvertCoordinatesEx(Size source, ref Size dest)
        {
            double scale = 96d / CurrentDPI;
            dest = new Size(source.Width * scale, source.Height * scale);
        }

        /// <summary>
        /// WPF units to device pixels.
        /// </summary>
        public static void ConvertCoordinatesBack(Size source, ref Size dest)
        {
            double scale = CurrentDPI / 96d;
            dest = new Size(source.Width * scale, source.Height * scale);
        }

        /// <summary>
        /// WPF units to device pixels.
        /// </summary>
        public static void ConvertCoordinatesBack(Rect source, ref Rect dest)
        {
            double scale = CurrentDPI / 96d;
            dest = new Rect(source.X * scale, source.Y * scale, source.Width * scale, source.Height * scale);
        }

        /// <summary>
        /// A length in WPF units to device pixels.
        /// </summary>
        public static void ConvertSizeBack(int source, ref int dest)
        {
            dest = (int)(source * CurrentDPI / 96d + 0.5);
        }

        /// <summary>
        /// Keeps a window out of the Alt+Tab list and the taskbar.
        /// </summary>
        public static void HideWindowFromAltTabSelection(IntPtr hwnd)
        {
            int exStyle = GetWindowLong(hwnd, (int)GetWindowLongConst.GWL_EXSTYLE);
            exStyle = (exStyle | (int)WindowStyles.WS_EX_TOOLWINDOW) & ~WS_EX_APPWINDOW;
            SetWindowLong(hwnd, (int)GetWindowLongConst.GWL_EXSTYLE, exStyle);
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);

        #endregion
    }
}
