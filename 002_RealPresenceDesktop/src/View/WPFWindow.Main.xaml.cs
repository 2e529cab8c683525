using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model.ImportExport;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.Model.Startup;
using RealPresenceDesktop.Model.XMPP;
using RealPresenceDesktop.Telstar;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.View.CCE;
using RealPresenceDesktop.View.Licence;
using RealPresenceDesktop.ViewModel.CallStability;
using RealPresenceDesktop.ViewModel.PPCIP;
using RealPresenceDesktop.XMLAPI.schema;
using Application = System.Windows.Application;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Screen = System.Windows.Forms.Screen;
using WindowState = System.Windows.WindowState;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// The main window: constructor, fields, window event handlers and the helpers the other
    /// parts of the window use.
    /// </summary>
    public partial class WPFWindow : Window
    {
        #region Constants

        // Smallest client width with a central panel shown, at 96 DPI.
        private const int _MIN_WINDOW_CLIENT_AREA_WIDTH_WITH_CENTRALPANEL_96DPI = 1024;

        // Smallest client width with the sidebar shown, at 125 % (120 DPI).
        private const int _MIN_WINDOW_CLIENT_AREA_WIDTH_WITH_SIDEBAR_125DPI = 1024;

        // Height of the top bar shown while paired with a room through the cloud, at 96 DPI.
        private const int _CCE_PAIR_TOP_BAR_HEIGHT_96DPI = 40;

        // System menu.
        private const uint MF_BYPOSITION = 0x00000400;
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_ENABLED = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;
        private const uint SOFTWARE_UPDATE_MENU_ID = 1600u;

        // Window shortcuts registered while the window is active, so they work even when the
        // video (a native window) has the keyboard focus.
        private const int WM_HOTKEY = 0x0312;
        private const int HOTKEY_ID_LEAVE_FULLSCREEN = 0x5250;
        private const uint VK_ESCAPE = 0x1B;

        #endregion

        #region Fields

        private ISmartPairingUIManager smartPairingUIMgr = SmartPairingUIManager.SharedInstance();

        // Tray icon; null once the application exits.
        private NotifyIcon m_notifyIcon;
        private bool _trayPromptShown = false;

        public TalkingViewToolbar talkingtoolbar = null;
        public SideBarInCall.SideViewToolbar sideViewToolbar = null;
        private CCEPairTopToolbar ccePairTopToolbar = null;
        public CCEMeetingToolbar cceMeetingToolbar = null;

        // Window that receives the content video of a call; the caption and notification
        // windows attach to it.
        private Window contentWindow;
        private CloseCaption.CloseCaptionWindow closeCaptionWindow;
        private NotificationWindow notificationWindow;
        private ConfirmWindow confirmWindow;

        // Views created on demand by the sidebar and the licence flow.
        public ServerConnectionInformationPanel serverConnectionInfoPanel = null;
        public PPCIP.PPCIPBackground ppcipBackground = null;
        public PPCIP.PPCIPTitleBar ppcipTitleBar = null;
        public CCEBackground cceBackground = null;
        public LicencePanel licencePanel = null;

        private DispatcherTimer autoMakeCallTimer;
        private DispatcherTimer autoDiscoveryTimer;
        private DispatcherTimer switchTabletModeTimer;

        private WindowState prevWindowState = WindowState.Normal;

        // Call string given on the command line or by a second instance; placed once the call
        // server is ready.
        private string _callString = string.Empty;
        private bool isAlreadyMakeAutoCall = false;

        // Set when a web meeting launch must be joined again once the current call has ended.
        public bool joinRPWSCallAfterHangUp = false;

        // Missed incoming calls shown on the taskbar button.
        public int _incomingCallMissedCount = 0;
        private bool _isIncomingCall = false;
        private CallStatus _lastCallStatus = CallStatus.idle;

        // Shown for an incoming call while the main window is hidden, minimized or inactive.
        private IncomingCallPopupWindow _incomingCallPopup = null;

        // Switches a tunnelled web meeting call to audio only when the far end limits video.
        private readonly BandwidthLimitationViewModel _bandwidthLimitation = new BandwidthLimitationViewModel();

        // Licence pairing mode: only room pairing is offered.
        private bool _isPairingMode = false;

        private bool _hotKeyRegistered = false;

        /// <summary>
        /// True while the sidebar is meant to be shown (ViewUtils.ShowSidebar).
        /// </summary>
        public bool isShowSideBar = true;

        #endregion

        #region Constructor

        public WPFWindow()
        {
            LogManager.Debug("WPFWindow::WPFWindow enter");
            InitializeComponent();
            // A second start finds this window by its title (App.HandOnToRunningInstance).
            this.Title = NativeMethods.processWindowName;
            ViewUtils.SetWPFWindow(this);
            // Only the audio-only notice binds to the window's view model; the hosted views keep
            // their own view models.
            this.audioOnly.DataContext = this.ViewModel;

            switchTabletModeTimer = new DispatcherTimer();
            switchTabletModeTimer.Interval = TimeSpan.FromMilliseconds(1000);
            switchTabletModeTimer.Tick += new EventHandler(switchTabletModeTimer_Tick);
            this.AutoDismissTimer.Tick += new EventHandler(AutoDismissTimer_Tick);

            this.SourceInitialized += new EventHandler(WPFWindow_SourceInitialized);

            registerEvents();
            SmartPairingManager.SharedInstance().PPCIPDisconnectedInRoomControl += new EventHandler(SmartPairingManager_PPCIPDisconnectedInRoomControl);
            SmartPairingManager.SharedInstance().RoomDeviceDisconnected += new EventHandler(SmartPairingManager_RoomDeviceDisconnected);

            // The caption and notification windows are owned by this window, which needs its
            // handle for that: made here, it raises SourceInitialized now.
            new WindowInteropHelper(this).EnsureHandle();
            createHiddenWidgets();
            this.contentWindow.SizeChanged += new SizeChangedEventHandler(contentWindow_SizeChanged);
            ShowTrayIcon(true);

            createEntranceView();
            createTalkingToolbar();
            // The call toolbar is shown while a call is connected.
            this.talkingtoolbar.Visibility = Visibility.Collapsed;
            LogManager.Debug("WPFWindow::WPFWindow exit");
        }

        #endregion

        #region Properties

        /// <summary>
        /// Compact mode: only the sidebar is shown, docked at the right of the screen.
        /// </summary>
        public bool IsCompact { get; set; }

        /// <summary>
        /// Call string to place once the client is started (callto:, sip:, h323:).
        /// </summary>
        public string CallString
        {
            get { return _callString; }
            set
            {
                _callString = value;
                // The call is placed as soon as the call server of its protocol registers.
                RegisterEventsForAutoMakeCall();
            }
        }

        /// <summary>
        /// Automatic answer is on and mutes the video of an incoming call.
        /// </summary>
        public bool IsAutoAnswerVideoMute
        {
            get { return IsAutoAnswerPreferenceSet(PreferenceKey.AUTO_ANSWER_VIDEO_MUTE); }
        }

        /// <summary>
        /// Automatic answer is on and mutes the microphone in an incoming call.
        /// </summary>
        public bool IsAutoAnswerAudioMute
        {
            get { return IsAutoAnswerPreferenceSet(PreferenceKey.AUTO_ANSWER_AUDIO_MUTE); }
        }

        /// <summary>
        /// The call was placed here and the General page mutes the camera of placed calls.
        /// </summary>
        public bool IsDialInVideoMute
        {
            get { return !_callCameIn && ModuleContext.Instance.PlaceCallAssistant.DialInVideoMute; }
        }

        /// <summary>
        /// The call was placed here and the General page mutes the microphone in placed calls.
        /// </summary>
        public bool IsDialInAudioMute
        {
            get { return !_callCameIn && ModuleContext.Instance.PlaceCallAssistant.DialInAudioMute; }
        }

        private bool IsAutoAnswerPreferenceSet(PreferenceKey muteKey)
        {
            return _callCameIn && ViewUtils.IsPreferenceTrue(PreferenceKey.AUTOANSWER) && ViewUtils.IsPreferenceTrue(muteKey);
        }

        // True when the current (or last) call came in rather than being placed.
        private bool _callCameIn = false;

        #endregion

        #region Window event handlers

        private void WPFWindow_SourceInitialized(object sender, EventArgs e)
        {
            setWindowBounds();
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                source.AddHook(new HwndSourceHook(HotKeyProc));
            }
        }

        private IntPtr HotKeyProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_HOTKEY && wParam.ToInt32() == HOTKEY_ID_LEAVE_FULLSCREEN)
            {
                if (Immersed)
                {
                    ViewUtils.ToggleImmersed();
                }
                handled = true;
            }
            return IntPtr.Zero;
        }

        private void WPFWindow_ContentRendered(object sender, EventArgs e)
        {
            // The splash window stays until the main window has drawn itself.
            if (SplashWindow != null)
            {
                SplashWindow.Close();
                SplashWindow = null;
            }
            AdjustVideoPosition();
        }

        /// <summary>
        /// Closing the window hides it to the tray; the tray menu's Exit ends the client.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (m_notifyIcon == null)
            {
                // ExitWPFWindow is ending the client.
                return;
            }

            e.Cancel = true;
            LogManager.Debug("WPFWindow::Window_Closing hide to the tray");
            this.Hide();
            ShowTrayIcon(true);
            if (!_trayPromptShown)
            {
                _trayPromptShown = true;
                new MinimizeToSystrayPopupWin().Show();
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ModuleContext.Instance.CallManager.callSessions.Count > 0)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                if (WindowState != WindowState.Minimized && IsCameraScenario())
                {
                    StartCamera();
                }
            }
            else
            {
                StopCamera();
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            RegisterHotKey();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            UnRegisterHotKey();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && Immersed)
            {
                ViewUtils.ToggleImmersed();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Any key in a call shows the call toolbars again for a while.
        /// </summary>
        private void WPFWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (CallStatus == CallStatus.connected)
            {
                RestartAutoDismissTimer();
            }
        }

        /// <summary>
        /// F11 in a connected call switches full screen.
        /// </summary>
        private void WPFWindow_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F11 && CallStatus == CallStatus.connected)
            {
                ViewUtils.ToggleImmersed();
                e.Handled = true;
            }
        }

        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            if (CallStatus == CallStatus.connected)
            {
                RestartAutoDismissTimer();
            }
        }

        /// <summary>
        /// The call toolbar goes once the pointer has left the window, or a while after the last
        /// key; RestartAutoDismissTimer shows it again.
        /// </summary>
        private void AutoDismissTimer_Tick(object sender, EventArgs e)
        {
            if (CallStatus == CallStatus.connected && !this.IsMouseOver && this.talkingtoolbar != null)
            {
                this.talkingtoolbar.ViewModel.UIVisibility = Visibility.Hidden;
            }
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            if (CallStatus == CallStatus.connected)
            {
                // Leaving the window lets the call toolbars go soon.
                RestartAutoDismissTimer(500d);
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CallStatus":
                    OnCallStatusChanged(CallStatus);
                    break;
                case "IsContentVideoArrived":
                    responseToContentVideoArrival(IsContentVideoArrived);
                    break;
                case "IsRemoteVideoArrived":
                case "IsPipVideoArrived":
                    responseToCallVideoArrival(e.PropertyName == "IsPipVideoArrived" ? "pip_video" : "remote_people");
                    break;
                case "ContentOnlyCallStatus":
                    // A content only web meeting has no call session; its toolbar follows the
                    // meeting.
                    if (App.IsContentOnlyRpwsCall())
                    {
                        this.talkingtoolbar.Visibility = (ViewModel.ContentOnlyCallStatus == CallStatus.connected) ? Visibility.Visible : Visibility.Collapsed;
                    }
                    break;
                default:
                    break;
            }
        }

        private void OnCallStatusChanged(CallStatus status)
        {
            if (this.talkingtoolbar != null && !App.IsContentOnlyRpwsCall())
            {
                if (status == CallStatus.connected)
                {
                    this.talkingtoolbar.Visibility = Visibility.Visible;
                    RestartAutoDismissTimer();
                }
                else if (status == CallStatus.disconnected || status == CallStatus.closed || status == CallStatus.idle)
                {
                    this.talkingtoolbar.Visibility = Visibility.Collapsed;
                }
            }

            switch (status)
            {
                case CallStatus.incomingCall:
                    _isIncomingCall = true;
                    _callCameIn = true;
                    if (ModuleContext.Instance.CallManager.callSessions.Count == 1
                        && ViewUtils.IsPreferenceTrue(PreferenceKey.AUTOANSWER))
                    {
                        // Answered once every view has seen the call come in; the setting's video
                        // and microphone mute follow when it connects (IsAutoAnswer*Mute).
                        this.Dispatcher.BeginInvoke(new Action(() => RealPresenceDesktop.ViewCommands.RPDCommandManager.Instance.AcceptIncomingCall.Execute(null)));
                        break;
                    }
                    // The connecting view answers the call in the window; a window that cannot be
                    // seen gets the popup in the corner of the screen.
                    if (_incomingCallPopup == null && (!this.IsVisible || !this.IsActive || this.WindowState == WindowState.Minimized))
                    {
                        _incomingCallPopup = new IncomingCallPopupWindow();
                        _incomingCallPopup.Closed += (s, args) => { _incomingCallPopup = null; };
                        _incomingCallPopup.Show();
                    }
                    break;
                case CallStatus.dialPending:
                case CallStatus.ringing:
                    _isIncomingCall = false;
                    _callCameIn = false;
                    break;
                case CallStatus.disconnected:
                case CallStatus.closed:
                case CallStatus.idle:
                    // An incoming call that ended without being connected was missed.
                    if (_lastCallStatus == CallStatus.incomingCall)
                    {
                        _incomingCallMissedCount++;
                        siderBar.MainPanel.ViewModel.IncomingCallMissedCount++;
                        UpdateMissedCountTaskbarInfo();
                    }
                    _isIncomingCall = false;
                    break;
                default:
                    break;
            }

            if (status != CallStatus.incomingCall && _incomingCallPopup != null)
            {
                _incomingCallPopup.Close();
            }

            _lastCallStatus = status;
        }

        private void WPFWindow_OnStartupStatusChanged(object sender, EventArgs e)
        {
            // Raised by the start-up pipeline when the post start-up succeeded.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (App.CallCommand != null)
                {
                    // Launched to join a web meeting: join it now.
                    CheckUpgradeAndParseConfiguration(false);
                }
                else if (!string.IsNullOrEmpty(CallString))
                {
                    // The call is placed when its call server registers, at the latest on time-out.
                    StartAutoMakeCallTimeOut();
                }
            }));
        }

        private void switchTabletModeTimer_Tick(object sender, EventArgs e)
        {
            switchTabletModeTimer.Stop();
            if (1 == RegEditUtils.GetTabletModeFlagInRegistry())
            {
                LogManager.Debug("WPFWindow::switchTabletModeTimer_Tick switched to tablet mode");
                if (IsCompact)
                {
                    UnCompactWPFWindow();
                    IsCompact = false;
                    siderBar.MainPanel.ViewModel.IsWindowCompact = IsCompact;
                }
                if (WindowState != WindowState.Maximized)
                {
                    ToggleMaximize();
                }
            }
            else
            {
                LogManager.Debug("WPFWindow::switchTabletModeTimer_Tick switched to desktop mode");
                if (WindowState == WindowState.Maximized && !Immersed)
                {
                    ToggleMaximize();
                }
                ViewUtils.NormalizeWindows();
                if (WindowState == WindowState.Normal && !IsCompact)
                {
                    setWindowBounds();
                }
            }
        }

        private void contentWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (IsContentVideoArrived && this.contentWindow.IsVisible)
            {
                MoveContentVideo();
            }
        }

        #endregion

        #region Tray icon

        public void ShowTrayIcon(bool show)
        {
            if (m_notifyIcon != null)
            {
                m_notifyIcon.Visible = show;
            }
        }

        private void m_notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                restoreWindow();
            }
        }

        private void onOpenBtnClick(object sender, EventArgs e)
        {
            restoreWindow();
        }

        private void onExitBtnClick(object sender, EventArgs e)
        {
            ExitWPFWindow();
        }

        /// <summary>
        /// Brings the window back from the tray, the taskbar or behind other windows.
        /// </summary>
        public void restoreWindow()
        {
            LogManager.Debug("WPFWindow::restoreWindow");
            if (!this.IsVisible)
            {
                this.Show();
            }
            this.ShowInTaskbar = true;
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = (prevWindowState == WindowState.Maximized) ? WindowState.Maximized : WindowState.Normal;
            }
            this.Activate();
            // Toggling Topmost brings the window in front of the active application.
            this.Topmost = true;
            this.Topmost = false;
            this.Focus();
        }

        #endregion

        #region Camera

        public void StartCamera()
        {
            LogManager.Debug("WPFWindow::StartCamera");
            DeviceUtils.StartCamera();
            DeviceUtils.StartLocalVideo(ViewUtils.MainWindowHandle, 0, 0, 0, 0);
            AdjustVideoPosition();
            DeviceUtils.ShowLocalVideo();
        }

        public void StopCamera()
        {
            LogManager.Debug("WPFWindow::StopCamera");
            DeviceUtils.StopLocalVideo();
            DeviceUtils.StopCamera();
        }

        public void RestartCamera()
        {
            StopCamera();
            StartCamera();
        }

        // The local video is shown in the main window only in the call scenario with nothing
        // covering it.
        private bool IsCameraScenario()
        {
            return !IsCompact
                && this.CentralPanel == null
                && !IsPairingMode()
                && siderBar.MainPanel.ViewModel.IsCallMode
                && smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Connected
                && (cceBackground == null || cceBackground.Visibility != Visibility.Visible);
        }

        /// <summary>
        /// Shows (or stops) the content video of the call in the content window.
        /// </summary>
        public void responseToContentVideoArrival(bool arrived)
        {
            string terminalId = ModuleContext.Instance.CallManager.callSessions.Count > 0 ?
                ModuleContext.Instance.CallManager.callSessions[0].terminalId : "";
            if (arrived)
            {
                PlaceContentWindow();
                this.contentWindow.Show();
                int handle = new WindowInteropHelper(this.contentWindow).Handle.ToInt32();
                Size size = new Size();
                ViewUtils.ConvertCoordinatesBack(new Size(this.contentWindow.ActualWidth, this.contentWindow.ActualHeight), ref size);
                DeviceUtils.StartMPVideo(terminalId, "remote_content", handle, 0, 0, (int)size.Width, (int)size.Height);
            }
            else
            {
                DeviceUtils.StopMPVideo(terminalId, "remote_content");
                this.contentWindow.Hide();
            }
        }

        /// <summary>
        /// The far end's video and the self view of a call are shown in the video area once they
        /// arrive.
        /// </summary>
        private void responseToCallVideoArrival(string streamName)
        {
            bool arrived = (streamName == "pip_video") ? IsPipVideoArrived : IsRemoteVideoArrived;
            ICallSession session = ViewModel.CurrentCallSession;
            if (!arrived || session == null)
            {
                return;
            }
            DeviceUtils.StartMPVideo(session.terminalId, streamName, ViewUtils.MainWindowHandle, 0, 0, 1, 1);
            AdjustVideoPosition();
        }

        // The content goes to the second monitor when the user asks for it and one exists,
        // otherwise into a 16:9 window in the middle of the main window's monitor.
        private void PlaceContentWindow()
        {
            Screen[] screens = DeviceUtils.GetScreens();
            Screen mainScreen = DeviceUtils.GetScreen(ViewUtils.MainWindowHandlePtr);
            bool useSecondMonitor;
            bool.TryParse(ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.CONTENT_IN_SECOND_MONITOR), out useSecondMonitor);

            Screen target = mainScreen;
            bool fill = false;
            if (useSecondMonitor && screens.Length > 1)
            {
                target = screens.First(s => !s.Equals(mainScreen));
                fill = true;
            }

            Rect area = new Rect(target.WorkingArea.X, target.WorkingArea.Y, target.WorkingArea.Width, target.WorkingArea.Height);
            ViewUtils.ConvertCoordinates(area, ref area);
            this.contentWindow.WindowState = WindowState.Normal;
            if (fill)
            {
                this.contentWindow.Left = area.Left;
                this.contentWindow.Top = area.Top;
                this.contentWindow.Width = area.Width;
                this.contentWindow.Height = area.Height;
            }
            else
            {
                this.contentWindow.Width = area.Width / 2;
                this.contentWindow.Height = this.contentWindow.Width * 9d / 16d;
                this.contentWindow.Left = area.Left + (area.Width - this.contentWindow.Width) / 2;
                this.contentWindow.Top = area.Top + (area.Height - this.contentWindow.Height) / 2;
            }
        }

        private void MoveContentVideo()
        {
            string terminalId = ModuleContext.Instance.CallManager.callSessions.Count > 0 ?
                ModuleContext.Instance.CallManager.callSessions[0].terminalId : "";
            int handle = new WindowInteropHelper(this.contentWindow).Handle.ToInt32();
            Size size = new Size();
            ViewUtils.ConvertCoordinatesBack(new Size(this.contentWindow.ActualWidth, this.contentWindow.ActualHeight), ref size);
            DeviceUtils.MoveMPVideo(terminalId, WindowId.LOCALCONTENT_ID, handle, 0, 0, size.Width, size.Height);
        }

        /// <summary>
        /// The video area is black during a call, dark grey otherwise.
        /// </summary>
        public void ChangBackgroundToIncall(bool inCall)
        {
            this.videoGridCell.Background = inCall ? Brushes.Black : new SolidColorBrush(Color.FromRgb(0x2B, 0x2B, 0x2B));
        }

        #endregion

        #region Navigation bar, pairing mode and panels

        /// <summary>
        /// Shows or hides the navigation bar and its Back button.
        /// </summary>
        public void ShowNavBar(bool show, bool showBack = false)
        {
            this.navBar.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            this.navBar.ShowBack(showBack);
        }

        public bool IsPairingMode()
        {
            return _isPairingMode;
        }

        /// <summary>
        /// Pairing mode is set while the licence allows room pairing only.
        /// </summary>
        public void SetPairingMode(bool isPairingMode)
        {
            LogManager.Debug("WPFWindow::SetPairingMode {0}", isPairingMode);
            _isPairingMode = isPairingMode;
        }

        /// <summary>
        /// True when the sidebar with the main panel is not shown (the scenario, sign-in and
        /// licence screens).
        /// </summary>
        public bool NotInMainPanel()
        {
            return this.siderBar.Visibility != Visibility.Visible;
        }

        /// <summary>
        /// Missed calls plus unread chat messages, on the taskbar button.
        /// </summary>
        public void UpdateMissedCountTaskbarInfo()
        {
            int count = _incomingCallMissedCount;
            if (ModuleContext.Instance.XMPPManager.IsConnected)
            {
                foreach (var group in ModuleContext.Instance.ChatManager.QueryAllChatHistoryGroups())
                {
                    count += group.UnReadMsgCount;
                }
            }
            count = count > 99 ? 99 : count;

            if (count > 0)
            {
                int iconWidth = 20;
                int iconHeight = 20;
                RenderTargetBitmap bmp = new RenderTargetBitmap(iconWidth, iconHeight, 96, 96, PixelFormats.Default);
                ContentControl cc = new ContentControl();
                cc.ContentTemplate = (DataTemplate)this.Resources["DynamicIcon"];
                cc.Content = count.ToString();
                cc.Arrange(new Rect(0, 0, iconWidth, iconHeight));
                bmp.Render(cc);
                TaskbarItemInfo.Overlay = bmp;
            }
            else
            {
                TaskbarItemInfo.Overlay = null;
            }
        }

        #endregion

        #region Compact mode and window size

        /// <summary>
        /// The compact button: switches compact mode on or off.
        /// </summary>
        public void CompactButtonClick()
        {
            bool noCall = ModuleContext.Instance.CallManager.callSessions.Count == 0;
            if (IsCompact)
            {
                IsCompact = false;
                UnCompactWPFWindow();
                if (noCall && IsCameraScenario())
                {
                    StartCamera();
                }
            }
            else
            {
                if (this.CentralPanel != null)
                {
                    ViewUtils.CloseCentralPanel();
                }
                IsCompact = true;
                if (noCall)
                {
                    StopCamera();
                }
                CompactWPFWindow();
            }
        }

        /// <summary>
        /// Compact layout: the video column goes, the window keeps only the sidebar.
        /// </summary>
        public void CompactWPFWindow()
        {
            LogManager.Debug("WPFWindow::CompactWPFWindow");
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            Thickness border = ViewUtils.WindowBorderThickness();
            this.videoGridCell.Visibility = Visibility.Collapsed;
            this.rootLayoutGrid.ColumnDefinitions[0].Width = new GridLength(0);
            this.siderBar.Visibility = Visibility.Visible;
            this.rootLayoutGrid.ColumnDefinitions[1].Width = new GridLength(SIDEBAR_WIDTH);
            this.Width = SIDEBAR_WIDTH + border.Left + border.Right;
        }

        /// <summary>
        /// Back from the compact layout to the normal window.
        /// </summary>
        public void UnCompactWPFWindow()
        {
            LogManager.Debug("WPFWindow::UnCompactWPFWindow");
            this.videoGridCell.Visibility = Visibility.Visible;
            this.rootLayoutGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
            if (WindowState == WindowState.Normal)
            {
                setWindowBounds();
            }
        }

        private void ToggleMaximize()
        {
            this.WindowState = (this.WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
        }

        /// <summary>
        /// Smallest and largest window size (borders included, WPF units) for the current layout.
        /// </summary>
        private void CaculateWidthHeightRestriction(ref double minFullWidth, ref double minFullHeight, ref double maxFullWidth, ref double maxFullHeight)
        {
            Thickness border = ViewUtils.WindowBorderThickness();
            double barsHeight = (navBar.Visibility == Visibility.Visible ? 65 : 0)
                + (talkingtoolbar != null && talkingtoolbar.Visibility == Visibility.Visible ? TALKINGTOOLBAR_HEIGHT : 0);

            if (IsCompact && CallStatus != CallStatus.connected)
            {
                minFullWidth = maxFullWidth = SIDEBAR_WIDTH + border.Left + border.Right;
                minFullHeight = this.MinHeight;
                maxFullHeight = SystemParameters.VirtualScreenHeight;
                return;
            }

            int minClientWidth = (this.CentralPanel != null) ? MIN_WINDOW_CLIENT_AREA_WIDTH_WITH_CENTRALPANEL : MIN_WINDOW_CLIENT_AREA_WIDTH_WITH_SIDEBAR;
            int maxClientWidth = (this.CentralPanel != null) ? MAX_WINDOW_CLIENT_AREA_WIDTH_WITH_CENTRALPANEL : MAX_WINDOW_CLIENT_AREA_WIDTH_WITH_SIDEBAR;
            double sidebarWidth = (siderBar.Visibility == Visibility.Visible) ? SIDEBAR_WIDTH : 0;
            double minVideoWidth = minClientWidth - SIDEBAR_WIDTH;
            double maxVideoWidth = maxClientWidth - SIDEBAR_WIDTH;

            minFullWidth = minVideoWidth + sidebarWidth + border.Left + border.Right;
            maxFullWidth = maxVideoWidth + sidebarWidth + border.Left + border.Right;
            minFullHeight = minVideoWidth * 9d / 16d + barsHeight + border.Top + border.Bottom;
            maxFullHeight = maxVideoWidth * 9d / 16d + barsHeight + border.Top + border.Bottom;
        }

        /// <summary>
        /// Keeps the video area 16:9 while an edge (WMSZ_* value) is dragged: a side edge sets the
        /// height, any other edge sets the width.
        /// </summary>
        private void keepProportionSize(ref RECT rect, int edge)
        {
            const int WMSZ_LEFT = 1;
            const int WMSZ_RIGHT = 2;
            const int WMSZ_TOPLEFT = 4;
            const int WMSZ_BOTTOMLEFT = 7;

            Thickness border = ViewUtils.WindowBorderThickness();
            double barsHeight = (navBar.Visibility == Visibility.Visible ? 65 : 0)
                + (talkingtoolbar != null && talkingtoolbar.Visibility == Visibility.Visible ? TALKINGTOOLBAR_HEIGHT : 0);
            double sidebarWidth = (siderBar.Visibility == Visibility.Visible) ? SIDEBAR_WIDTH : 0;

            if (edge == WMSZ_LEFT || edge == WMSZ_RIGHT)
            {
                double videoWidth = rect.Right - rect.Left - border.Left - border.Right - sidebarWidth;
                rect.Bottom = rect.Top + (int)(videoWidth * 9d / 16d + barsHeight + border.Top + border.Bottom + 0.5);
            }
            else
            {
                double videoHeight = rect.Bottom - rect.Top - border.Top - border.Bottom - barsHeight;
                int width = (int)(videoHeight * 16d / 9d + sidebarWidth + border.Left + border.Right + 0.5);
                if (edge == WMSZ_TOPLEFT || edge == WMSZ_BOTTOMLEFT)
                {
                    rect.Left = rect.Right - width;
                }
                else
                {
                    rect.Right = rect.Left + width;
                }
            }
        }

        /// <summary>
        /// Limits a horizontal drag (positive shrinks the window) so the width stays between the
        /// smallest and the largest window width.
        /// </summary>
        private double validCheckMaxHorizontalChange(double horizontalChange)
        {
            double minFullWidth = 0;
            double minFullHeight = 0;
            double maxFullWidth = 0;
            double maxFullHeight = 0;
            CaculateWidthHeightRestriction(ref minFullWidth, ref minFullHeight, ref maxFullWidth, ref maxFullHeight);

            double newWidth = this.ActualWidth - horizontalChange;
            if (newWidth < minFullWidth)
            {
                return this.ActualWidth - minFullWidth;
            }
            if (newWidth > maxFullWidth)
            {
                return this.ActualWidth - maxFullWidth;
            }
            return horizontalChange;
        }

        #endregion

        #region Hot keys

        public void RegisterHotKey()
        {
            IntPtr handle = ViewUtils.MainWindowHandlePtr;
            if (!_hotKeyRegistered && handle != IntPtr.Zero)
            {
                _hotKeyRegistered = RegisterHotKey(handle, HOTKEY_ID_LEAVE_FULLSCREEN, 0, VK_ESCAPE);
            }
        }

        public void UnRegisterHotKey()
        {
            IntPtr handle = ViewUtils.MainWindowHandlePtr;
            if (_hotKeyRegistered && handle != IntPtr.Zero)
            {
                UnregisterHotKey(handle, HOTKEY_ID_LEAVE_FULLSCREEN);
                _hotKeyRegistered = false;
            }
        }

        #endregion

        #region System menu: import, export, about, software update

        /// <summary>
        /// Import: reads back a user profile file written by Export (call history, local
        /// contacts, configuration).
        /// </summary>
        private void showImportWindow()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.DefaultExt = ".xml";
            dialog.Filter = "XML Files (*.xml)|*.xml";
            bool? result = dialog.ShowDialog(this);
            if (result != true)
            {
                return;
            }

            string[] imported = ImportExportManager.Instance.ImportUserProfile(dialog.FileName);
            if (imported == null)
            {
                CustomMessageBoxHelper.Show(StringUtils.GetString("RPD_IMPORT_FAILED_MSG"), StringUtils.GetString("RPD_MENU_IMPORT"), MessageBoxButton.OK);
                return;
            }

            string content = StringUtils.GetString("RPD_IMPORT_SUCCESS_MSG");
            foreach (string part in imported)
            {
                content += "\n" + StringUtils.GetString(part);
            }
            CustomMessageBoxHelper.Show(content, StringUtils.GetString("RPD_MENU_IMPORT"), MessageBoxButton.OK);
        }

        private void showExportWindow()
        {
            ExportMessageBox exportBox = new ExportMessageBox();
            exportBox.Owner = this;
            exportBox.ShowDialog();
        }

        private void showVersionInfo()
        {
            string versionInfo = string.Format("RealPresence Desktop\n{0} {1}", StringUtils.GetString("RPD_ABOUT_VERSION"), App.AppVersion);
            CustomMessageBoxHelper.Show(versionInfo, StringUtils.GetString("RPD_MENU_ABOUT"), MessageBoxButton.OK);
        }

        /// <summary>
        /// Greys out (or enables) the software update item of the system menu.
        /// </summary>
        private void EnableSoftwareUpdateMenu(bool enable)
        {
            IntPtr handle = ViewUtils.MainWindowHandlePtr;
            if (handle == IntPtr.Zero)
            {
                return;
            }
            IntPtr menuHandle = GetSystemMenu(handle, false);
            EnableMenuItem(menuHandle, SOFTWARE_UPDATE_MENU_ID, MF_BYCOMMAND | (enable ? MF_ENABLED : MF_GRAYED));
        }

        /// <summary>
        /// The update check goes through the management server, so the software update item is
        /// offered while signed in to it (not in a web meeting launch, which brings its own).
        /// </summary>
        private void CMAServerConnectionStatus_ConnectionStatusChanged(object sender, EventArgs e)
        {
            EnableSoftwareUpdateMenu(App.CallCommand == null
                && ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == Model.ServerConnectionManage.ServerConnectionStatus.Connected);
        }

        /// <summary>
        /// A web meeting launch while content is shared: the update prompts are put away, so they
        /// do not cover the shared content, and the user is told to stop sharing first.
        /// </summary>
        private void HideForUpdate()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window is ConfirmWindow || window is UpdateWindow)
                {
                    window.Hide();
                }
            }
            CustomMessageBoxHelper.Show(StringUtils.GetString("RPD_RPWS_BUSY_SHARING_MSG"), StringUtils.GetString("RPD_RPWS_JOIN_MEETING"), MessageBoxButton.OK);
        }

        /// <summary>
        /// The USB headset handler is stopped when the client exits.
        /// </summary>
        private void terminateeTelStarClient()
        {
            HIDHandler.GetInstance().Terminate();
        }

        #endregion

        #region Native methods

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool AppendMenuW(IntPtr hMenu, uint uFlags, uint uIDNewItem, string lpNewItem);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        #endregion
    }
}
