/*
 * A topmost strip window shown during content sharing in a call. It reports whether the shared
 * content is covered, through a background image and a message, and lets the user stop sharing,
 * toggle the whiteboard and open a preview window. The constructor creates the view model and
 * subscribes to its changes and to cover events from the first call session and the smart-pairing
 * connection. Loaded positions the window, builds the tooltips and starts a 5-second timer that
 * slides the bar away; hovering the handle slides it back. Stopping sharing or a disconnect closes
 * the app toolbar and the preview window, restoring the local view state saved when the preview
 * opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Interop;
using RealPresenceDesktop.ViewModel.PPCIP;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.TalkingToolbar;
using RealPresenceDesktop.ViewModel.Converter.TalkingViewToolbar;
using System.Windows.Media.Imaging;
using RealPresenceDesktop.ServiceEngine;
using System.Threading;
using System.Diagnostics;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.SmartPairing;
using System.Windows.Markup;

namespace RealPresenceDesktop.View.TalkingToolbar
{
    /// <summary>
    /// ShareContentToolBar.xaml 的交互逻辑
    /// </summary>
    public partial class ShareContentToolBar : Window
    {
        #region Smart Pairing
        /// <summary>
        /// Top edge in device-independent units, written by setToolbarLayout together with Top.
        /// </summary>
        private double _toolBarTopPos;
        //
        private bool _altKeyDown = false;
        /// <summary>
        /// Position given to an existing PreviewWindow when ShowPreviewWindow runs again; new
        /// preview windows are placed from the work area instead.
        /// </summary>
        System.Windows.Point positionBeforeHide = new System.Windows.Point() { X = 0.0, Y = 0.0 };
        Dictionary<string, object> contentParam = new Dictionary<string, object>();

        #endregion

        /// <summary>
        /// Shared smart-pairing manager; its PPCIP play status decides whether sharing is stopped
        /// through the room device or through the call's media session.
        /// </summary>
        private ISmartPairingUIManager smartPairingUIMgr = SmartPairingUIManager.SharedInstance();
        #region content bar hide/show
        ISettingRetriever _preferenceManger;
        /// <summary>
        /// Tooltips are created in the Loaded handler, so they are null until the window has
        /// loaded.
        /// </summary>
        private ToolTip tooltipVideo = null;
        private ToolTip tooltipMic = null;
        private ToolTip tooltipStopContent = null;
        private ToolTip tooltipWhiteBoard = null;

        /// <summary>
        /// Image brushes for the uncovered (green) and covered (red) bar backgrounds; the
        /// constructor assigns their image sources.
        /// </summary>
        private ImageBrush myGreenBrush = new ImageBrush() { Stretch = Stretch.Fill };
        private ImageBrush myRedBrush = new ImageBrush() { Stretch = Stretch.Fill };

        /// <summary>
        /// Static fields are initialized before instance fields, so rightColor and errorColor
        /// already hold their parsed values when these brushes are built.
        /// </summary>
        private SolidColorBrush greenBrush = new SolidColorBrush(rightColor);
        private SolidColorBrush yellowBrush = new SolidColorBrush(errorColor);

        private static System.Windows.Media.Color rightColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#299029");
        private static System.Windows.Media.Color errorColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#fa7a14");
        private delegate void WorkerDelegate();
        /// <summary>
        /// Five-second timer that hides the bar; it is restarted whenever the bar is slid back into
        /// view.
        /// </summary>
        private DispatcherTimer m_ContentBarDisplayTimer;
        /// <summary>
        /// True after the hiding storyboard starts, so Handdle_MouseEnter only replays the showing
        /// storyboard when the bar is actually hidden.
        /// </summary>
        private bool m_isContentBarHide = false;

        /// <summary>
        /// Local-view hidden state saved when sharing preview starts; null means nothing is saved,
        /// which lets the code pair each hide with exactly one restore.
        /// </summary>
        private bool? m_LocalViewHideStatus_before_share = null;
        #endregion

        private AppToolBarViewModel _viewmodel = null;

        public ShareContentToolBar()
        {
            // InitializeComponent must run first, because registerEvents and the handlers touch
            // named XAML elements.
            InitializeComponent();
            // Removing before adding keeps the handler from being attached twice; the same pattern
            // is used throughout registerEvents.
            this.Loaded -= new RoutedEventHandler(AppToolBar_Loaded);
            this.Loaded += new RoutedEventHandler(AppToolBar_Loaded);
            // doBinding must precede registerEvents, which subscribes to ViewModel.PropertyChanged
            // and would throw on a null view model otherwise.
            doBinding();
            registerEvents();

            // One Image is reused only as a holder for each BitmapImage, which is then copied into
            // the matching brush.
            Image image = new Image();
            image.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Icons/AppTopbar/normal-info-bar_724x30.png"));
            myGreenBrush.ImageSource = image.Source;
            image.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Icons/AppTopbar/covered-info-bar_724x30.png"));
            myRedBrush.ImageSource = image.Source;
        }

        private void AppToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            // The window handle exists once Loaded fires, so the window can be removed from
            // Alt+Tab here rather than in the constructor.
            ViewUtils.HideWindowFromAltTabSelection(new WindowInteropHelper(this).Handle);
            setToolbarLayout();

            if (ViewUtils.WPFWindow() != null)
            {
                // Re-runs the layout when the main window reports a system setting change, for
                // example a resolution change, so the bar stays centered at the top.
                ViewUtils.WPFWindow().SettingChanged += new WPFWindow.SysSettingChangedDelegate(ShareContentToolBar_SettingChanged);
            }
            // Topmost is set again in the Deactivated and LostFocus handlers so that other windows
            // do not cover the bar.
            this.Topmost = true;
            this.Focusable = true;
            Taskbar.Refresh();

            // The tooltips are built before SetToolTip runs, because it styles them and binds
            // their content.
            tooltipStopContent = new ToolTip();
            tooltipStopContent.Opened += new RoutedEventHandler(tooltipStopContent_Opened);
            tooltipWhiteBoard = new ToolTip();
            tooltipWhiteBoard.Opened += new RoutedEventHandler(tooltipWhiteBoard_Opened);
            tooltipVideo = new ToolTip();
            tooltipVideo.Opened += new RoutedEventHandler(tooltipVideo_Opened);
            tooltipMic = new ToolTip();
            tooltipMic.Opened += new RoutedEventHandler(tooltipMic_Opened);

            SetToolTip();
            // The message shows the sharer's display name when the view model has one, otherwise
            // the plain sharing message.
            if (string.IsNullOrEmpty(ViewModel.H323DisplayName))
            {
                txtMsg.Content = StringUtils.GetString("RPD_SHOWCONTENTSHARINGMSG");
            }
            else
            {
                txtMsg.Content = StringUtils.GetString("RPD_SHOWCONTENTSHARINGMSGBY") + " :  " + ViewModel.H323DisplayName;
            }

            // After 5 seconds the tick handler slides the bar away unless the mouse is over it.
            m_ContentBarDisplayTimer = new DispatcherTimer();
            m_ContentBarDisplayTimer.Interval = new TimeSpan(0, 0, 5);
            m_ContentBarDisplayTimer.Tick += new EventHandler(m_ContentBarDisplayTimer_Tick);
            m_ContentBarDisplayTimer.Start();
        }

        void ShareContentToolBar_SettingChanged()
        {
            setToolbarLayout();
        }

        private void m_ContentBarDisplayTimer_Tick(object sender, EventArgs e)
        {
            // While the mouse is over the layout root the timer keeps running, so the check
            // repeats every 5 seconds until the mouse leaves.
            if (LayoutRoot.IsMouseOver) return;

            m_ContentBarDisplayTimer.Stop();
            HideContentBar();
        }

        private void HideContentBar()
        {
            // Plays the hiding storyboard from the window's resources and records the hidden state
            // for Handdle_MouseEnter.
            Storyboard sb = this.FindResource("SB_Content_Sharing_Bar_Hiding") as Storyboard;
            sb.Begin(this);
            m_isContentBarHide = true;
        }
        /**
         * set the ToolTips.
         */
        private void SetToolTip()
        {
            // Each tooltip is anchored to its button, and the mouse-enter and mouse-leave handlers
            // open and close it by hand.
            SetToolTipStyle(tooltipVideo);
            tooltipVideo.PlacementTarget = videoMuteButton;

            SetToolTipStyle(tooltipMic);
            tooltipMic.PlacementTarget = micMuteButton;

            SetToolTipStyle(tooltipWhiteBoard);
            tooltipWhiteBoard.PlacementTarget = whiteBoard;
            // The whiteboard tooltip text follows IsWhiteBoardVisiable through a converter, so it
            // changes when the whiteboard is toggled.
            Binding bindTooltipWhiteBoard = new Binding("IsWhiteBoardVisiable");
            bindTooltipWhiteBoard.Mode = BindingMode.TwoWay;
            bindTooltipWhiteBoard.Converter = new WhiteBoardButtonToolTipConverter();
            bindTooltipWhiteBoard.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            tooltipWhiteBoard.SetBinding(System.Windows.Controls.ToolTip.ContentProperty, bindTooltipWhiteBoard);



            SetToolTipStyle(tooltipStopContent);
            // The stop-sharing tooltip has fixed localized text; the video and mic tooltips below
            // bind to view model strings.
            tooltipStopContent.Content = StringUtils.GetString("RPD_STOPSHARING_BUTTON");
            tooltipStopContent.PlacementTarget = sendContent;

            Binding bindingVideo = new Binding("VideoTooltip");
            bindingVideo.Mode = System.Windows.Data.BindingMode.TwoWay;
            bindingVideo.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            tooltipVideo.SetBinding(System.Windows.Controls.ToolTip.ContentProperty, bindingVideo);

            Binding bindingMic = new Binding("MicTooltip");
            bindingMic.Mode = System.Windows.Data.BindingMode.TwoWay;
            bindingMic.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            tooltipMic.SetBinding(System.Windows.Controls.ToolTip.ContentProperty, bindingMic);
            //For hide conference button
            Binding bindingHideLocalViw = new Binding("HideConfTooltip");
            bindingHideLocalViw.Mode = System.Windows.Data.BindingMode.TwoWay;
            bindingHideLocalViw.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
        }

        private void SetToolTipStyle(ToolTip tip)
        {
            // StaysOpen true and IsOpen false mean WPF does not open or close these tooltips
            // itself; only the button mouse handlers change IsOpen.
            tip.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            tip.Style = this.FindResource("ToolTipStyle") as Style;
            tip.HasDropShadow = true;
            tip.IsOpen = false;
            tip.StaysOpen = true;
        }

        private void registerEvents()
        {
            this.MouseEnter -= AppToolBar_MouseEnter;
            this.MouseEnter += AppToolBar_MouseEnter;
            this.MouseLeave -= AppToolBar_MouseLeave;
            this.MouseLeave += AppToolBar_MouseLeave;

            this.Deactivated -= AppToolBar_Deactivated;
            this.Deactivated += AppToolBar_Deactivated;
            this.LostFocus -= AppToolBar_LostFocus;
            this.LostFocus += AppToolBar_LostFocus;

            this.PreviewKeyDown -= SendContentPreviewWindow_PreviewKeyDown;
            this.PreviewKeyDown += SendContentPreviewWindow_PreviewKeyDown;
            this.PreviewKeyUp -= SendContentPreviewWindow_PreviewKeyUp;
            this.PreviewKeyUp += SendContentPreviewWindow_PreviewKeyUp;

            // Subscriptions are made once at construction, so they reflect the state at that
            // moment.
            this.ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            this.ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Cover changes are followed only on the first call session, and only if a session
            // exists when the toolbar is built.
            if (ModuleContext.Instance.CallManager.callSessions.Count > 0)
            {
                ModuleContext.Instance.CallManager.callSessions[0].mediaSession.ContentCoverChanged -= new EventHandler<ContentChangedEventArgs>(meidaSession_ContentCoverChanged);
                ModuleContext.Instance.CallManager.callSessions[0].mediaSession.ContentCoverChanged += new EventHandler<ContentChangedEventArgs>(meidaSession_ContentCoverChanged);
            }

            // Room-device play status events are subscribed only if the smart-pairing connection
            // is already connected at construction.
            if (smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentConnectionStatus == RoomDeviceConnectionStatus.Connected)
            {
                smartPairingUIMgr.SmartPairingManager.PPCIP.PlayContentStatusChanged -= PPCIP_PlayContentStatusChanged;
                smartPairingUIMgr.SmartPairingManager.PPCIP.PlayContentStatusChanged += PPCIP_PlayContentStatusChanged;
            }
        }

        /// <summary>
        /// Any status other than ContentCovered, including Playing or stopped, shows the uncovered
        /// style.
        /// </summary>
        private void PPCIP_PlayContentStatusChanged(object sender, PlayContentStatusChangedEventArgs e)
        {
            if (e.PlayContentStatus == PlayContentStatus.ContentCovered)
            {
                ContentCoverChangeStyle(true);
            }
            else
            {
                ContentCoverChangeStyle(false);
            }
        }

        public void meidaSession_ContentCoverChanged(object send, ContentChangedEventArgs e)
        {
            ContentCoverChangeStyle(e.ChangeFlag);
        }

        /// <summary>
        /// Switches the background image of both ground and bgRect and the message text between the
        /// covered and uncovered states.
        /// </summary>
        private void ContentCoverChangeStyle(bool covered)
        {
            if (covered)
            {
                ground.Fill = myRedBrush;
                bgRect.Background = myRedBrush;
                txtMsg.Content = StringUtils.GetString("RPD_BLOCKCONTENTSHARINGMSG");
            }
            else
            {
                ground.Fill = myGreenBrush;
                bgRect.Background = myGreenBrush;
                txtMsg.Content = StringUtils.GetString("RPD_SHOWCONTENTSHARINGMSG");
            }
        }

        internal void SendContentPreviewWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While Alt is held WPF reports the keys through SystemKey, so Alt+F4 appears as F4 in
            // SystemKey with the Alt flag still set.
            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
            {
                _altKeyDown = true;
            }
            else if (e.SystemKey == System.Windows.Input.Key.F4)
            {
                // Alt+F4 on the bar stops sharing instead of acting only as a window close.
                if (_altKeyDown)
                    this.stopContent();
            }
        }

        internal void SendContentPreviewWindow_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Clearing the flag on Alt release keeps a later plain F4 from stopping sharing.
            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
            {
                _altKeyDown = false;
            }
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            LogManager.Debug("AppToolBar::ViewModel_PropertyChanged Enter -- e.PropertyName:{0}", e.PropertyName);

            switch (e.PropertyName)
            {
                // The shared application was closed, so sharing is stopped.
                case "IsApplicationContentClosed"://app closed by user.
                    stopContent();
                    break;

                case "CallStatus":
                    // On disconnect, an active share is stopped through stopContent; otherwise the
                    // share panel is hidden and the toolbar closed while the main window is
                    // restored.
                    if (CallStatus == CallStatus.disconnected)
                    {
                        if (IsSendContent)
                        {
                            stopContent();
                        }
                        else
                        {
                            ViewUtils.ShowPanelInSideBar(SiderBarInCallViewType.ShareAppsView.ToString(), false);
                            closeAppToolbar();
                            showMainPanel();
                        }
                    }
                    break;

                // When IsSendContent turns false the share panel is shown again, the toolbar and
                // preview are closed, the main window is restored and the nav bar hidden.
                case "IsSendContent":
                    // stop sending content
                    if (!IsSendContent)
                    {
                        ViewUtils.ShowPanelInSideBar(SiderBarInCallViewType.ShareAppsView.ToString(), true);
                        closeAppToolbar();
                        showMainPanel();
                        ViewUtils.ShowNavBar(false);
                    }
                    break;

                case "IsVideoMute":
                    break;
                case "IsMicMute":
                    break;

                default:
                    break;
            }
            LogManager.Debug("AppToolBar::ViewModel_PropertyChanged Exit");
        }
        /// <summary>
        /// Do binding with viewModel
        /// </summary>
        private void doBinding()
        {
            // The view model becomes both the DataContext for XAML and code bindings and the
            // object behind the ViewModel property.
            _preferenceManger = ModuleContext.Instance.UserPreferenceRetriever;
            AppToolBarViewModel viewModel = new AppToolBarViewModel(_preferenceManger);
            this.DataContext = viewModel;
            _viewmodel = viewModel;

        }

        private void AppToolBar_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // While mouse on the AppToolBar, we need hide the highlighted shared app/desktop's border.
            // There are 2 scnerio, first, when share an app/desktop, the green/red border shows around the app/desktop. 
            // second, after press the WhiteBoard button, the app/desktop will have a yellow border, too. 

            // below is for the first scenario, i.e. when share an app/desktop, hide the highlighted border when mouse is on toolbar.
            System.Windows.Threading.DispatcherTimer refreshTimer = ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.refreshTimer;
            if (ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.HasBorders && refreshTimer != null)
            {
                refreshTimer.Stop();
                LogManager.Info("mouse entered apptoolbar, stopped viewutils.wpfwindow().siderbar.shareappsview.drawingobject.refreshtimer");
            }
        }
        private void AppToolBar_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // while mouse leave the AppToolBar, we need show the highlighted shared app/desktop's border.
            // There are 2 scnerio, first, when share an app/desktop, the green/red border shows around the app/desktop. 
            // second, after press the WhiteBoard button, the app/desktop will have a yellow border, too. 
            // below is for the first scenario, i.e. when share an app/desktop, show the highlighted border when mouse leave toolbar.
            if (ViewModel.IsWhiteBoardVisiable) return;   // second scenario, do not re-enable the refresh timer.

            // Restarted only when borders exist and the timer has been created, mirroring the
            // mouse-enter check.
            System.Windows.Threading.DispatcherTimer refreshTimer = ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.refreshTimer;

            if (ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.HasBorders && refreshTimer != null)
            {
                refreshTimer.Start();
                LogManager.Info("Mouse leaved AppToolBar, started ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.refreshTimer");
            }
        }

        #region Window processing

        private void AppToolBar_LostFocus(object sender, RoutedEventArgs e)
        {
            this.Topmost = true;
        }

        private void AppToolBar_Deactivated(object sender, EventArgs e)
        {
            this.Topmost = true;
        }

        /// <summary>
        /// set the main toolbar layout
        /// </summary>
        private void setToolbarLayout()
        {
            // On the primary screen the work area excludes the taskbar; on another screen the full
            // screen bounds are used after conversion to WPF coordinates.
            Rect workArea;
            if (DeviceUtils.GetScreen(ViewUtils.MainWindowHandlePtr).Primary)
            {
                workArea = System.Windows.SystemParameters.WorkArea;
            }
            else
            {
                System.Drawing.Rectangle bounds = DeviceUtils.GetScreenBounds(ViewUtils.MainWindowHandlePtr);
                workArea = new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height);
                ViewUtils.ConvertCoordinates(workArea, ref workArea);
            }

            // Apply the layout. (Tell WPF about the dual-phy screens)
            this.Left = workArea.Left + (workArea.Width - 740) / 2;
            this.Top = _toolBarTopPos = workArea.Top;
        }

        private void closeAppToolbar()
        {
            // Closing the preview window first also restores the local view state through
            // HideLocaViewOnShareContent(false).
            LogManager.Debug("AppToolBar::closeAppToolbar Enter");
            ClosePreviewWindow();
            // The app toolbar's view model unregisters its events before the window closes, and
            // App.ToolBar is cleared so later calls skip it.
            if (App.ToolBar != null)
            {
                App.ToolBar.ViewModel.UnRegisterEvents();
                App.ToolBar.Close();
                App.ToolBar = null;
            }
            LogManager.Debug("AppToolBar::closeAppToolbar Exit");
        }
        private void stopContent()
        {
            // If the room device is playing or showing covered content, sharing is stopped there;
            // otherwise content sending is turned off on the first call session, if there is one.
            LogManager.Debug("AppToolBar::stopContent Enter");
            
            if (smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentPlayContentStatus == PlayContentStatus.Playing || smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentPlayContentStatus == PlayContentStatus.ContentCovered)
            {
                smartPairingUIMgr.SmartPairingManager.PPCIP.StopPlayingContent();
            }
            else if(ModuleContext.Instance.CallManager.callSessions.Count>0)
            {
                IMediaSession mediaSession = ModuleContext.Instance.CallManager.callSessions[0].mediaSession;
                mediaSession.SendContent(false, null, "");
            }
            // Whiteboard state and the shared window and monitor indices are reset to -1 whichever
            // path stopped the share.
            ViewModel.IsWhiteBoardVisiable = false;
            ViewUtils.CloseWhiteBoard();
            
            ViewUtils.ShareAppHwnd = -1;
            ViewUtils.ShareMonitorIndex = -1;
            ViewUtils.ShowPanelInSideBar(SiderBarInCallViewType.ShareAppsView.ToString(), false);
            LogManager.Debug("AppToolBar::stopContent Exit");
        }

        public void stopContent_Click(object sender, RoutedEventArgs e)
        {
            stopContent();
        }

        public void whiteBoard_Click(object sender, RoutedEventArgs e)
        {
            // Shows or hides the whiteboard, then flips IsWhiteBoardVisiable, so the branches
            // below test the new state.
            if (ViewModel.IsWhiteBoardVisiable)
            {
                ViewUtils.GetWhiteBoard(false).Hide();
            }
            else
            {
                ViewUtils.GetWhiteBoard(true).Show();
                ViewUtils.GetWhiteBoard(false).Activate();
                ViewUtils.AttachWhiteBoard();
            }
            ViewModel.IsWhiteBoardVisiable = !ViewModel.IsWhiteBoardVisiable;
            // With the whiteboard visible the share borders are hidden and their refresh timer
            // stopped; when it is hidden again the borders return and the timer restarts.
            if (ViewModel.IsWhiteBoardVisiable)
            {
                if (ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.HasBorders)
                    ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.HideBorders();
                this.stopScreenShareBorderTimer();  // stop refreshTimer second method. ensures stop.
            }
            else
            {
                if (ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.HasBorders)
                    ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.ShowBorders();
                this.startScreenShareBorderTimer();
            }
        }

        private void stopScreenShareBorderTimer()
        {
            // Same stop logic as the mouse-enter handler, called when the whiteboard opens.
            System.Windows.Threading.DispatcherTimer refreshTimer = ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.refreshTimer;
            if (ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.HasBorders && refreshTimer != null)
            {
                refreshTimer.Stop();
                LogManager.Info("mouse entered apptoolbar, stopped viewutils.wpfwindow().siderbar.shareappsview.drawingobject.refreshtimer");
            }
        }

        private void startScreenShareBorderTimer()
        {
            // Skipped while the whiteboard is visible; whiteBoard_Click calls this only after
            // clearing that flag.
            if (!ViewModel.IsWhiteBoardVisiable)
            {
                System.Windows.Threading.DispatcherTimer refreshTimer = ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.refreshTimer;
                if (ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.HasBorders && refreshTimer != null)
                {
                    refreshTimer.Start();
                    LogManager.Info("Mouse leaved AppToolBar, started ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.refreshTimer");
                }
            }
        }
        /// <summary>
        /// showMainWindow
        /// </summary>
        private void showMainPanel()
        {
            LogManager.Debug("AppToolBar::showMainPanel Enter");
            WPFWindow window = ViewUtils.WPFWindow();
            // Logs and returns if the main window is missing; otherwise restores it from
            // minimized, shows it, activates it and puts it back in the taskbar.
            if (null == window)
            {
                LogManager.Error("The main window is not exist while calling showMainPanel()");
                return;

            }
            else
            {
                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }
                window.Visibility = Visibility.Visible;
                window.Activate();
                window.ShowInTaskbar = true;
                if (!window.Focusable)
                {
                    window.Focusable = true;
                }
                // An immersed main window is maximized again through ViewUtils.
                if (window.Immersed)
                {
                    ViewUtils.MaximizeWindows(window.Immersed);
                }
                window.Focus();
            }
            LogManager.Debug("AppToolBar::showMainPanel Exit");
        }

        #region mouse enter/leave event handler
        /// <summary>
        /// show tooltip when mouse enter mic mute button
        /// </summary>
        private void micMuteButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            // Opening the tooltip here is required because StaysOpen is true and the tooltip is
            // not opened automatically.
            tooltipMic.IsOpen = true;
        }

        /// <summary>
        /// hide tooltip when mouse leave mic mute button
        /// </summary>
        private void micMuteButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipMic.IsOpen = false;
        }

        /// <summary>
        /// show tooltip when mouse enter video mute button
        /// </summary>
        private void videoMuteButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipVideo.IsOpen = true;
        }

        /// <summary>
        /// hide tooltip when mouse leave the video mute button
        /// </summary>
        private void videoMuteButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipVideo.IsOpen = false;
        }

        /// <summary>
        /// show tooltip when mouse enter the StopContent button
        /// </summary>
        private void sendContent_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipStopContent.IsOpen = true;
        }

        /// <summary>
        /// hide tooltip when mouse leave the StopContent button
        /// </summary>
        private void sendContent_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipStopContent.IsOpen = false;
        }

        private void whiteBoard_MouseEnter(object sender, RoutedEventArgs e)
        {
            tooltipWhiteBoard.IsOpen = true;
        }

        private void whiteBoard_MouseLeave(object sender, RoutedEventArgs e)
        {
            tooltipWhiteBoard.IsOpen = false;
        }
        /// <summary>
        /// Delay for 250ms after tooltip opened for stopContent button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void tooltipStopContent_Opened(object sender, RoutedEventArgs e)
        {
            // Sleep runs on the UI thread, so the whole window is blocked for 250 ms after each
            // tooltip opens.
            System.Threading.Thread.Sleep(250);
        }
        /// <summary>
        /// Delay for 250ms after tooltip opened for WhiteBoard button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void tooltipWhiteBoard_Opened(object sender, RoutedEventArgs e)
        {
            System.Threading.Thread.Sleep(250);
        }
        /// <summary>
        /// Delay for 250ms after tooltip opened for video button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void tooltipVideo_Opened(object sender, RoutedEventArgs e)
        {
            System.Threading.Thread.Sleep(250);
        }
        /// <summary>
        /// Delay for 250ms after tooltip opened for mic button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void tooltipMic_Opened(object sender, RoutedEventArgs e)
        {
            System.Threading.Thread.Sleep(250);
        }

        #endregion
        #endregion

        /// <summary>
        /// Set once by doBinding; CallStatus and IsSendContent below read straight through it.
        /// </summary>
        public AppToolBarViewModel ViewModel
        {
            get { return _viewmodel; }
        }

        public CallStatus CallStatus
        {
            get { return ViewModel.CallStatus; }
        }

        public bool IsSendContent
        {
            get { return ViewModel.IsSendContent; }
        }

        #region Preview Window

        public bool IsPreviewWindowShow { get; set; }

        /// <summary>
        /// Hovering the handle slides a hidden bar back into view and restarts the 5-second hide
        /// timer.
        /// </summary>
        private void Handdle_MouseEnter(object sender, MouseEventArgs e)
        {
            if (m_isContentBarHide)
            {
                Storyboard sb = this.FindResource("SB_Content_Sharing_Bar_Showing") as Storyboard;
                sb.Begin(this);
                m_isContentBarHide = false;
                m_ContentBarDisplayTimer.Start();
            }
        }

        SendContentPreviewWindow previewWindow = null;
        /// <summary>
        /// Get or set SendContentPreviewWindow
        /// </summary>
        public SendContentPreviewWindow PreviewWindow
        {
            get
            {
                return previewWindow;
            }
            set
            {
                previewWindow = value;
            }

        }
        /// <summary>
        /// Created with the window and exposed read-only.
        /// </summary>
        KeyBoardBlockHelper hotKeyBlocker = new KeyBoardBlockHelper();
        public KeyBoardBlockHelper HotKeyBlocker
        {
            get { return hotKeyBlocker; }
        }
        #endregion
        #region HideLocal preview window
        /// <summary>
        /// Hides the call's local view while the preview window is open and restores it afterwards,
        /// but does nothing when the room device is playing or covered or there is no call session.
        /// </summary>
        private void HideLocaViewOnShareContent(Boolean IsGotoShareStart)
        {
            if (smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentPlayContentStatus == PlayContentStatus.ContentCovered
                || smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentPlayContentStatus == PlayContentStatus.Playing)
                return;
            if (ModuleContext.Instance.CallManager.callSessions.Count <= 0)
                return;
            MediaSession mSession = (MediaSession)(ModuleContext.Instance.CallManager.callSessions[0].mediaSession);
            if (IsGotoShareStart)
            {
                // The first start saves the current state and hides the local view; a start with a
                // saved value still present only logs, keeping the first saved state.
                if (!m_LocalViewHideStatus_before_share.HasValue)
                {
                    m_LocalViewHideStatus_before_share = mSession.IsLocalViewHide;
                    mSession.SetLocalViewHide(true);
                }
                else
                {
                    LogManager.Debug("[localviewhide] When get into content share, m_LocalViewHideStatus_before_share status have error!\n");
                }
            }
            else
            {
                // Restores the saved state and clears it, so a second stop only logs. For example,
                // a visible local view (false) is saved, hidden on start, then set back to false
                // on stop.
                if (m_LocalViewHideStatus_before_share.HasValue)
                {
                    mSession.SetLocalViewHide(m_LocalViewHideStatus_before_share.Value);
                    m_LocalViewHideStatus_before_share = null;
                }
                else
                {
                    LogManager.Debug("[localviewhide] When get out content share, m_LocalViewHideStatus_before_share status have error!\n");
                }
            }
        }
        #endregion
        #region PreviewWindow
        /// <summary>
        /// Hides rather than closes the preview window, drops the reference so the next
        /// ShowPreviewWindow rebuilds its size and position, then restores the local view.
        /// </summary>
        public void ClosePreviewWindow()
        {
            if (this.PreviewWindow != null)
            {
                this.PreviewWindow.Hide();
                this.PreviewWindow = null;
            }
            IsPreviewWindowShow = false;
            LogManager.Debug("AppToolBar::ClosePreviewWindow Exit");
            HideLocaViewOnShareContent(false);
        }
        public void ShowPreviewWindow()
        {
            // A new preview window gets a 320 x 180 client area plus the window frame, whose sizes
            // are converted from device pixels to WPF units by multiplying by 96 and dividing by
            // the DPI.
            if (this.PreviewWindow == null)
            {
                LogManager.Debug("currently there's no preview window, create new preview window.");
                this.PreviewWindow = ViewUtils.PreviewWindow;
                // For example at 144 DPI with 6-pixel left and right borders, (6 + 6) * 96 / 144 =
                // 8, so the width becomes 328.
                double extraSpacecX = (ViewUtils.WindowFrameSize(WindowFrameSizeIndex.LeftBorder)
                    + ViewUtils.WindowFrameSize(WindowFrameSizeIndex.RightBorder)) * 96 / ViewUtils.CurrentDPI;
                this.PreviewWindow.Width = 320 + extraSpacecX;
                double extraSpaceY = (ViewUtils.WindowFrameSize(WindowFrameSizeIndex.TopBorder)
                    + ViewUtils.WindowFrameSize(WindowFrameSizeIndex.BottomBorder)
                    + ViewUtils.WindowFrameSize(WindowFrameSizeIndex.CaptionBar)) * 96 / ViewUtils.CurrentDPI;
                this.PreviewWindow.Height = 180 + extraSpaceY;

                // Work area is chosen as in setToolbarLayout, so the preview opens on the same
                // screen as the main window.
                Rect workArea;
                if (DeviceUtils.GetScreen(ViewUtils.MainWindowHandlePtr).Primary)
                {
                    workArea = System.Windows.SystemParameters.WorkArea;
                }
                else
                {
                    System.Drawing.Rectangle bounds = DeviceUtils.GetScreenBounds(ViewUtils.MainWindowHandlePtr);
                    workArea = new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height);
                    ViewUtils.ConvertCoordinates(workArea, ref workArea);
                }
                this.PreviewWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                // Places the preview flush with the right edge and vertically centered; for a 1920
                // x 1040 work area at 0,0 and a 328-wide window, Left = 1920 - 328 = 1592.
                this.PreviewWindow.Left = workArea.Left + workArea.Width - this.PreviewWindow.Width;
                this.PreviewWindow.Top = workArea.Top + (workArea.Height - this.PreviewWindow.Height) / 2;

                this.PreviewWindow.WindowState = System.Windows.WindowState.Normal;
                LogManager.Debug("new preview window size x:{0}, y:{1}, width:{2},height:{3}",
                    this.PreviewWindow.Left, this.PreviewWindow.Top, this.PreviewWindow.Width, this.PreviewWindow.Height);
            }
            else
            {
                // An existing preview window is moved to positionBeforeHide instead of being
                // re-placed.
                this.PreviewWindow.Left = positionBeforeHide.X;
                this.PreviewWindow.Top = positionBeforeHide.Y;
            }
            this.PreviewWindow.Show();
            IsPreviewWindowShow = true;
            LogManager.Debug("AppToolBar::ShowPreviewWindow exit");
            // Hiding the local view runs on every show, but the saved-state check in
            // HideLocaViewOnShareContent keeps only the first saved value.
            HideLocaViewOnShareContent(true);
        }
        #endregion
    }
}
