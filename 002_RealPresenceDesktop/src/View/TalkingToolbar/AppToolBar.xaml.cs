/*
 * Runs a topmost toolbar window for the time content is being shared in a call, and reacts to
 * share, call and cover state changes. The constructor creates an AppToolBarViewModel, sets it as
 * DataContext and then subscribes to the view model, the first call's media session and the
 * room-device pairing events, so the view model must exist before those subscriptions. Cover
 * events from the media session or the paired device swap the button panel's background and
 * message. Stopping a share, a dropped call or the view model reporting that sending ended all
 * lead to stopContent or closeAppToolbar. closeAppToolbar closes the preview window, restoring the
 * local video view, then closes and clears App.ToolBar and brings the main window back. Showing
 * and closing the preview window also hide and later restore the local video view through one
 * nullable saved flag.
 */
namespace RealPresenceDesktop.View.TalkingToolbar
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Interop;
    using System.ComponentModel;

    using RealPresenceDesktop.Model.Preference;
    using RealPresenceDesktop.Model.Call;
    using RealPresenceDesktop.Model.SmartPairing;
    using RealPresenceDesktop.Utilities;
    using RealPresenceDesktop.ViewModel.PPCIP;
    using RealPresenceDesktop.ViewModel.TalkingToolbar;
    using System.Windows.Controls;
    using RealPresenceDesktop.ServiceEngine;


    public partial class AppToolBar : Window
    {
        /// <summary>
        /// Colours are parsed once from hex strings and shared by every toolbar instance.
        /// </summary>
        private static Color rightColor = (Color)ColorConverter.ConvertFromString("#299029");
        private static Color errorColor = (Color)ColorConverter.ConvertFromString("#fa7a14");


        /// <summary>
        /// Pairing manager obtained from a shared instance; its PPCIP object decides whether
        /// stopContent goes through the room device or through the call's media session.
        /// </summary>
        private ISmartPairingUIManager smartPairingUIMgr = SmartPairingUIManager.SharedInstance();
        /// <summary>
        /// Set while an Alt key is held, so the key-down handler can recognise Alt+F4.
        /// </summary>
        private bool _altKeyDown = false;
        private Point positionBeforeHide = new Point { X = 0, Y = 0 };
        /// <summary>
        /// Top edge computed by setToolbarLayout, kept with the window's Top.
        /// </summary>
        private double _toolBarTopPos;
        private Dictionary<string, object> contentParam = new Dictionary<string, object>();
        private ISettingRetriever _preferenceManger;
        private bool isPreviewWindowShow;
        private ToolTip tooltipVideo = null;
        private ToolTip tooltipMic = null;
        private ToolTip tooltipStopContent = null;
        private ToolTip tooltipWhiteBoard = null;
        /// <summary>
        /// Image brushes filled in the constructor: the green one is the normal panel background,
        /// the red one the background while content is covered.
        /// </summary>
        private ImageBrush myGreenBrush = new ImageBrush { Stretch = Stretch.Fill };
        private ImageBrush myRedBrush = new ImageBrush { Stretch = Stretch.Fill };
        private SolidColorBrush greenBrush = new SolidColorBrush(rightColor);
        private SolidColorBrush yellowBrush = new SolidColorBrush(errorColor);

        private delegate void WorkerDelegate();

        // 共享之前的本地视频隐藏状态，在共享结束时要还原
        private bool? m_LocalViewHideStatus_before_share = null;

        // view model instance.
        private AppToolBarViewModel _viewmodel = null;
        /// <summary>
        /// Backing field for PreviewWindow; null until ShowPreviewWindow takes the shared preview
        /// window and again after ClosePreviewWindow.
        /// </summary>
        private SendContentPreviewWindow previewWindow = null;
        private KeyBoardBlockHelper hotKeyBlocker = new KeyBoardBlockHelper();

        public AppToolBar()
        {
            // InitializeComponent must run first so the named elements used by the later steps
            // exist.
            this.InitializeComponent();

            // Removing before adding keeps the handler attached only once; the same
            // remove-then-add pattern is used for every subscription in this class.
            this.Loaded -= AppToolBar_Loaded;
            this.Loaded += AppToolBar_Loaded;

            // doBinding must come before registerEvents, because registerEvents subscribes to
            // ViewModel.PropertyChanged and ViewModel stays null until doBinding sets it.
            this.doBinding();
            this.registerEvents();

            // create brushes
            Image img = new Image();
            // One temporary Image only carries each loaded bitmap; each brush keeps its own
            // ImageSource, so reusing the Image for the second bitmap leaves the first brush
            // unchanged.
            img.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Icons/AppTopbar/normal-info-bar_724x30.png"));
            this.myGreenBrush.ImageSource = img.Source;

            img.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Icons/AppTopbar/covered-info-bar_724x30.png"));
            this.myRedBrush.ImageSource = img.Source;
        }

        #region event handler


        /// <summary>
        /// Work that needs a native window handle or measured layout happens here rather than in
        /// the constructor, because WindowInteropHelper.Handle is only set once the window has been
        /// created.
        /// </summary>
        private void AppToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            // Hide Alt-tab process from window frame
            ViewUtils.HideWindowFromAltTabSelection(new WindowInteropHelper(this).Handle);
            // Positions the toolbar on the monitor of the main window before it is forced topmost.
            this.setToolbarLayout();

            Topmost = true;
            this.Focusable = true;
            // fix a begger when click notify area icon may toolbar show behind the RPD window
            Utilities.Taskbar.Refresh();

            // The four tooltips are created here, so their fields stay null until Loaded has run;
            // SetToolTip below relies on them existing.
            tooltipStopContent = new ToolTip();
            tooltipStopContent.Opened += tooltipStopContent_Opened;
            tooltipWhiteBoard = new ToolTip();
            tooltipWhiteBoard.Opened += tooltipWhiteBoard_Opened;
            tooltipVideo = new ToolTip();
            tooltipVideo.Opened += tooltipVideo_Opened;
            tooltipMic = new ToolTip();
            tooltipMic.Opened += tooltipMic_Opened;
            this.SetToolTip();

            // Starts in the uncovered state; ContentCoverChangeStyle later swaps between the green
            // and red brushes.
            this.buttonPanel.Background = this.myGreenBrush;

            // With no H323 display name the generic sharing message is shown; otherwise the name
            // follows the localised text, for example a name of Room A gives the text followed by
            // " :  Room A".
            if (string.IsNullOrEmpty(this.ViewModel.H323DisplayName))
            {
                this.txtMsg.Content=StringUtils.GetString("RPD_SHOWCONTENTSHARINGMSG");
            }
            else
            {
                this.txtMsg.Content = StringUtils.GetString("RPD_SHOWCONTENTSHARINGMSGBY") 
                    + " :  " + this.ViewModel.H323DisplayName;
            }
        }



        /// <summary>
        /// Gives each tooltip its style and target button, and fills its content: the stop tooltip
        /// gets fixed text, the others are bound by property name only, with no explicit source.
        /// </summary>
        private void SetToolTip()
        {
            this.SetToolTipStyle(tooltipVideo);
            tooltipVideo.PlacementTarget = videoMuteButton;
            this.SetToolTipStyle(tooltipMic);
            tooltipMic.PlacementTarget = micMuteButton;
            this.SetToolTipStyle(tooltipWhiteBoard);
            tooltipWhiteBoard.PlacementTarget = whiteBoard;

            // The whiteboard tooltip text follows IsWhiteBoardVisiable through a converter, so it
            // changes when the whiteboard is shown or hidden.
            Binding whiteBoardToolTipBinding = new Binding("IsWhiteBoardVisiable");
            whiteBoardToolTipBinding.Mode = BindingMode.TwoWay;
            whiteBoardToolTipBinding.Converter = new RealPresenceDesktop.ViewModel.Converter.TalkingViewToolbar.WhiteBoardButtonToolTipConverter();
            whiteBoardToolTipBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            this.tooltipWhiteBoard.SetBinding(ContentControl.ContentProperty, whiteBoardToolTipBinding);

            this.SetToolTipStyle(tooltipStopContent);
            tooltipStopContent.Content = StringUtils.GetString("RPD_STOPSHARING_BUTTON");
            tooltipStopContent.PlacementTarget = this.sendContent;
            
            Binding videoToolTipBinding = new Binding("VideoTooltip");
            videoToolTipBinding.Mode = BindingMode.TwoWay;
            videoToolTipBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            this.tooltipVideo.SetBinding(ContentControl.ContentProperty, videoToolTipBinding);

            Binding micToolTipBinding = new Binding("MicTooltip");
            micToolTipBinding.Mode = BindingMode.TwoWay;
            micToolTipBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            this.tooltipMic.SetBinding(ContentControl.ContentProperty, micToolTipBinding);

            Binding ConfToolTipBinding = new Binding("HideConfTooltip");
            ConfToolTipBinding.Mode = BindingMode.TwoWay;
            ConfToolTipBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
        }

        /// <summary>
        /// StaysOpen is true, so a tooltip stays visible until a MouseLeave handler sets IsOpen
        /// back to false; Placement Right puts it beside its button.
        /// </summary>
        private void SetToolTipStyle(ToolTip tip)
        {
            tip.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            // FindResource throws if no ToolTipStyle resource can be found; the as cast yields
            // null only if the resource exists but is not a Style.
            tip.Style = this.FindResource("ToolTipStyle") as Style;
            tip.HasDropShadow = true;
            tip.IsOpen = false;
            tip.StaysOpen = true;
        }

        /// <summary>
        /// Subscriptions to the window, the view model, the first call session and the paired
        /// device; the call and device ones are checked only once, at construction.
        /// </summary>
        private void registerEvents()
        {
            this.MouseEnter -= AppToolBar_MouseEnter;
            this.MouseEnter += AppToolBar_MouseEnter;

            this.MouseLeave -= AppToolBar_MouseLeave;
            this.MouseLeave += AppToolBar_MouseLeave;

            Deactivated -= new EventHandler(AppToolBar_Deactivated);
            Deactivated += new EventHandler(AppToolBar_Deactivated);

            this.LostFocus -= AppToolBar_LostFocus;
            this.LostFocus += AppToolBar_LostFocus;

            this.PreviewKeyDown -= this.SendContentPreviewWindow_PreviewKeyDown;
            this.PreviewKeyDown += this.SendContentPreviewWindow_PreviewKeyDown;

            this.PreviewKeyUp -= this.SendContentPreviewWindow_PreviewKeyUp;
            this.PreviewKeyUp += this.SendContentPreviewWindow_PreviewKeyUp;

            // watch the view model propery change.
            this.ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            this.ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Only the first call session is watched, and only if one exists when the toolbar is
            // built.
            if (ModuleContext.Instance.CallManager.callSessions.Count > 0)
            {
                ModuleContext.Instance.CallManager.callSessions[0].mediaSession.ContentCoverChanged -= this.meidaSession_ContentCoverChanged;
                ModuleContext.Instance.CallManager.callSessions[0].mediaSession.ContentCoverChanged += this.meidaSession_ContentCoverChanged;
            }

            // add content cover event listener.
            if (this.smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentConnectionStatus == RoomDeviceConnectionStatus.Connected)
            {
                this.smartPairingUIMgr.SmartPairingManager.PPCIP.PlayContentStatusChanged -= this.PPCIP_PlayContentStatusChanged;
                this.smartPairingUIMgr.SmartPairingManager.PPCIP.PlayContentStatusChanged += this.PPCIP_PlayContentStatusChanged;
            }
        }


        /// <summary>
        /// When PPCIP_PlayContentStatusChanged happend, determine whether set content to cover or not.
        /// </summary>
        /// <param name="sender">the EventArgs class.</param>
        /// <param name="e">the PlayContentStatusChangedEventArgs value.</param>
        private void PPCIP_PlayContentStatusChanged(object sender, RealPresenceDesktop.Model.SmartPairing.PlayContentStatusChangedEventArgs e)
        {
            // Only ContentCovered counts as covered; every other status, including playing or
            // stopped, restores the normal style.
            if (e.PlayContentStatus == PlayContentStatus.ContentCovered)
            {
                this.ContentCoverChangeStyle(true);
            }
            else
            {
                this.ContentCoverChangeStyle(false);
            }
        }

        /// <summary>
        /// The media session's flag is passed straight through: true shows the covered style, false
        /// the normal one.
        /// </summary>
        public void meidaSession_ContentCoverChanged(object send, ContentChangedEventArgs e)
        {
            this.ContentCoverChangeStyle(e.ChangeFlag);
        }

        /// <summary>
        /// Set Content cover style, when cover happend change the buttonpanel background color to red.
        /// </summary>
        /// <param name="covered">whether this is a cover or not.</param>
        private void ContentCoverChangeStyle(bool covered)
        {
            // Uncovering always puts back the generic message, even if Loaded had shown the
            // presenter's display name.
            if (covered)
            {
                this.buttonPanel.Background = this.myRedBrush;
                this.txtMsg.Content = RealPresenceDesktop.Utilities.StringUtils.GetString("RPD_BLOCKCONTENTSHARINGMSG");
            }
            else
            {
                this.buttonPanel.Background = this.myGreenBrush;
                this.txtMsg.Content = RealPresenceDesktop.Utilities.StringUtils.GetString("RPD_SHOWCONTENTSHARINGMSG");
            }
        }

        /// <summary>
        /// While Alt is held WPF reports keys in SystemKey, so both the Alt press and the F4 that
        /// follows are read there; Alt+F4 stops the share before the window acts on the keystroke.
        /// </summary>
        internal void SendContentPreviewWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
            {
                this._altKeyDown = true;
            }
            else if (e.SystemKey == Key.F4 && this._altKeyDown)
            {
                this.stopContent();
            }
        }

        /// <summary>
        /// Clearing the flag on Alt release means a later F4 on its own does not stop the share.
        /// </summary>
        internal void SendContentPreviewWindow_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
            {
                this._altKeyDown = false;
            }
        }

        /// <summary>
        /// watch view model property's change and do some action.
        /// </summary>
        /// <param name="sender"><see cref="ViewModel"/></param>
        /// <param name="e">args.</param>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            LogManager.Debug("AppToolBar::ViewModel_PropertyChanged Enter -- e.PropertyName:{0}", e.PropertyName);
            // Only the three cases below take any action; the mute cases and the default case do
            // nothing.
            switch (e.PropertyName)
            {
                // Any change notification for this property stops the share; the value itself is
                // not read.
                case "IsApplicationContentClosed":
                    //当App抢占共享导致的ContentClose不需要重置统一的Content Mute Flag
                    this.stopContent();
                    break;
                // On disconnect, an active share is stopped first; without a share, the toolbar
                // closes at once and the main window comes back.
                case "CallStatus":
                    if (this.CallStatus == CallStatus.disconnected)
                    {
                        if (this.IsSendContent)
                        {
                            this.stopContent();
                        }
                        else
                        {
                            ViewUtils.ShowPanelInSideBar(RealPresenceDesktop.Utilities.SiderBarInCallViewType.ShareAppsView.ToString(), false);
                            this.closeAppToolbar();
                            this.showMainPanel();
                        }
                    }

                    break;
                // When sending ends, the share-apps panel is shown again in the sidebar, then the
                // toolbar is closed and the main window restored.
                case "IsSendContent":
                    if (!this.IsSendContent)
                    {
                        ViewUtils.ShowPanelInSideBar(RealPresenceDesktop.Utilities.SiderBarInCallViewType.ShareAppsView.ToString(), true);

                        this.closeAppToolbar();
                        this.showMainPanel();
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

        #endregion

        #region VM

        /// <summary>
        /// bind command and view model to view.
        /// </summary>
        private void doBinding()
        {
            // The preference retriever is kept in a field and also passed to the view model.
            this._preferenceManger = ModuleContext.Instance.UserPreferenceRetriever;
            AppToolBarViewModel vm = new AppToolBarViewModel(this._preferenceManger);

            // bind command to
            this.DataContext = vm;

            this._viewmodel = vm;
        }

        #endregion

        /// <summary>
        /// Pausing the border refresh while the pointer is over the toolbar keeps the highlighted
        /// share border from being redrawn meanwhile.
        /// </summary>
        private void AppToolBar_MouseEnter(object sender, MouseEventArgs e)
        {
            stopScreenShareBorderTimer();
        }

        private void AppToolBar_MouseLeave(object sender, MouseEventArgs e)
        {
            startScreenShareBorderTimer();
        }

        /// <summary>
        /// Does nothing unless the drawing object has borders and a refresh timer.
        /// </summary>
        private void stopScreenShareBorderTimer()
        {
            System.Windows.Threading.DispatcherTimer refresh = ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.refreshTimer;
            if (ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.HasBorders && refresh != null)
            {
                refresh.Stop();
                LogManager.Info("Mouse entered AppToolBar, stopped ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.refreshTimer");
            }
        }

        /// <summary>
        /// The refresh restarts only while the whiteboard is hidden, so callers must update
        /// IsWhiteBoardVisiable before calling this.
        /// </summary>
        private void startScreenShareBorderTimer()
        {
            if (!this.ViewModel.IsWhiteBoardVisiable)
            {
                System.Windows.Threading.DispatcherTimer refresh = ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.refreshTimer;
                if (ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.HasBorders && refresh != null)
                {
                    refresh.Start();
                    LogManager.Info("Mouse leaved AppToolBar, started ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.refreshTimer");
                }
            }
        }

        /// <summary>
        /// Focus loss and deactivation both reassert Topmost, so the toolbar stays above other
        /// windows.
        /// </summary>
        private void AppToolBar_LostFocus(object sender, RoutedEventArgs e)
        {
            Topmost = true;
        }

        private void AppToolBar_Deactivated(object sender, EventArgs e)
        {
            Topmost = true;
        }

        /// <summary>
        /// Uses the work area on the primary screen and the converted monitor bounds on any other
        /// screen, then centres a 740-unit-wide toolbar at the top; for a work area 1920 wide
        /// starting at 0, Left is (1920 - 740) / 2 = 590.
        /// </summary>
        private void setToolbarLayout()
        {
            Rect workingArea;
            if (DeviceUtils.GetScreen(ViewUtils.MainWindowHandlePtr).Primary)
            {
                workingArea = SystemParameters.WorkArea;
            }
            else
            {
                //region of the monitor this RPD window belongs to
                System.Drawing.Rectangle monitorRect = DeviceUtils.GetScreenBounds(ViewUtils.MainWindowHandlePtr);
                workingArea = new Rect(monitorRect.X, monitorRect.Y, monitorRect.Width, monitorRect.Height);
                // Monitor bounds come in device pixels and are converted in place before they are
                // used for placement.
                ViewUtils.ConvertCoordinates(workingArea, ref workingArea);
            }
            this.Left = workingArea.Left + (workingArea.Width - 740) / 2;
            this.Top = this._toolBarTopPos = workingArea.Top;
        }

        /// <summary>
        /// close app toolbar.
        /// </summary>
        private void closeAppToolbar()
        {
            // Works on App.ToolBar rather than on this instance, and leaves App.ToolBar null once
            // done.
            LogManager.Debug("AppToolBar::closeAppToolbar Enter");
            // Closing the preview window first also restores the local video view saved when
            // sharing began.
            this.ClosePreviewWindow();
            //Hide()事件无法触发Close(),所以隐藏在此处
            App.ToolBar.ViewModel.UnRegisterEvents();
            //must put close before set app toolbar to null.
            //or some thing hook closeevent and work not correct.
            App.ToolBar.Close();
            App.ToolBar = null;
            try
            {
                // Clearing the share border drawing may throw, and any such exception is swallowed
                // so the toolbar still finishes closing.
                ViewUtils.GetSidebar().sideBarInCallView.ShareAppsView.DrawingObject.ClearDrawing();
            }
            catch { }
            LogManager.Debug("AppToolBar::closeAppToolbar Exit");
        }

        // note:
        // Stop all sharing content.
        // since our supported protocol is BFCP only, so contentShareType both little content and app are same
        // we don't need any conditianal.
        private void stopContent()
        {
            LogManager.Debug("AppToolBar::stopContent Enter");
            // A device that is playing or covered is stopped through PPCIP; otherwise the call's
            // media session is told to stop sending, and with no call session nothing is sent.
            if (smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentPlayContentStatus == PlayContentStatus.Playing
                || smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentPlayContentStatus == PlayContentStatus.ContentCovered)
            {
                this.smartPairingUIMgr.SmartPairingManager.PPCIP.StopPlayingContent();
            }
            // it may close with call, should check call session exist or not.
            else if (ModuleContext.Instance.CallManager.callSessions.Count > 0)
            {
                IMediaSession mediaSession = ModuleContext.Instance.CallManager.callSessions[0].mediaSession;
                mediaSession.SendContent(false, null, "");
            }
            //make sure the whiteboard is closed when close app toolbar and stop share content
            this.ViewModel.IsWhiteBoardVisiable = false;
            ViewUtils.CloseWhiteBoard();
            // Both share targets are set to -1, which clears the selected application window and
            // monitor.
            ViewUtils.ShareAppHwnd = -1;
            ViewUtils.ShareMonitorIndex = -1;
            //Close side bar white board view if exsit
            ViewUtils.ShowPanelInSideBar(RealPresenceDesktop.Utilities.SiderBarInCallViewType.ShareAppsView.ToString(), false);
            LogManager.Debug("AppToolBar::stopContent Exit");
        }

        /// <summary>
        /// stop content click.
        /// </summary>
        /// <param name="sender">the sender object instance.</param>
        /// <param name="e">args.</param>
        public void stopContent_Click(object sender, RoutedEventArgs e)
        {
            this.stopContent();
        }

        /// <summary>
        /// Toggles the whiteboard: a visible one is hidden, a hidden one is created if needed,
        /// shown, activated and attached.
        /// </summary>
        public void whiteBoard_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel.IsWhiteBoardVisiable)
            {
                ViewUtils.GetWhiteBoard(false).Hide();

            }
            else
            {   
                ViewUtils.GetWhiteBoard(true).Show();
                ViewUtils.GetWhiteBoard(false).Activate();
                ViewUtils.AttachWhiteBoard();
            }

            // The flag is flipped only after the window has changed, and before the border steps,
            // because startScreenShareBorderTimer reads it and would not restart the timer while
            // it still says visible.
            this.ViewModel.IsWhiteBoardVisiable = !this.ViewModel.IsWhiteBoardVisiable;
            if (this.ViewModel.IsWhiteBoardVisiable)
            {
                //hide the highlighted border first then hide white board view
                if (ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.HasBorders)
                    ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.HideBorders();
                this.stopScreenShareBorderTimer();
            }
            else
            {
                if (ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.HasBorders)
                    ViewUtils.WPFWindow().siderBar.shareAppsView.DrawingObject.ShowBorders();
                this.startScreenShareBorderTimer();
            }
        }
        /// <summary>
        /// show the main panel.
        /// </summary>
        private void showMainPanel()
        {
            LogManager.Debug("AppToolBar::showMainPanel Enter");
            WPFWindow mw = ViewUtils.WPFWindow();
            if (mw == null)
            {
                LogManager.Error("The main window is not exist while calling showMainPanel()");
                return;
            }
            if (mw.WindowState == WindowState.Minimized)
            {
                mw.WindowState = WindowState.Normal;
            }
            mw.Visibility = Visibility.Visible;
            mw.Activate();
            mw.ShowInTaskbar = true;
            if (mw.Focusable == false)
            {
                mw.Focusable = true;
            }
            
            // An immersed main window is maximised again as it is brought back.
            if (mw.Immersed)
            {
                ViewUtils.MaximizeWindows(mw.Immersed);                
            }
            
            mw.Focus();
            LogManager.Debug("AppToolBar::showMainPanel Exit");
        }
        #region Tooltip behavior Event

        /// <summary>
        /// These handlers open and close each tooltip by hand, which its StaysOpen setting needs.
        /// </summary>
        private void micMuteButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.tooltipMic.IsOpen = true;
        }
        private void micMuteButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            this.tooltipMic.IsOpen = false;
        }
        private void videoMuteButton_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.tooltipVideo.IsOpen = true;
        }
        private void videoMuteButton_MouseLeave(object sender, RoutedEventArgs e)
        {
            this.tooltipVideo.IsOpen = false;
        }
        private void sendContent_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.tooltipStopContent.IsOpen = true;
        }
        private void sendContent_MouseLeave(object sender, RoutedEventArgs e)
        {
            this.tooltipStopContent.IsOpen = false;
        }
        private void whiteBoard_MouseEnter(object sender, RoutedEventArgs e)
        {
            this.tooltipWhiteBoard.IsOpen = true;
        }
        private void whiteBoard_MouseLeave(object sender, RoutedEventArgs e)
        {
            this.tooltipWhiteBoard.IsOpen = false;
        }

        
        /// <summary>
        /// Each Opened handler blocks the calling thread for 250 milliseconds every time its
        /// tooltip opens.
        /// </summary>
        public void tooltipStopContent_Opened(object sender, RoutedEventArgs e)
        {
            System.Threading.Thread.Sleep(250);
        }

        public void tooltipWhiteBoard_Opened(object sender, RoutedEventArgs e)
        {
            System.Threading.Thread.Sleep(250);
        }

        public void tooltipVideo_Opened(object sender, RoutedEventArgs e)
        {
            System.Threading.Thread.Sleep(250);
        }
        public void tooltipMic_Opened(object sender, RoutedEventArgs e)
        {
            System.Threading.Thread.Sleep(250);
        }
        #endregion
        
        /// <summary>
        /// True hides the local video and saves its prior state; false restores that state and
        /// clears the saved value.
        /// </summary>
        private void HideLocaViewOnShareContent(bool IsGotoShareStart)
        {
            // Nothing changes while the room device is playing or covered, or when there is no
            // call session.
            if (this.smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentPlayContentStatus == PlayContentStatus.ContentCovered
                || this.smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentPlayContentStatus == PlayContentStatus.Playing)
                return;

            // 获得当前有效的媒体会话实例
            if (!(ModuleContext.Instance.CallManager.callSessions.Count > 0)) 
                return;
            // The session is cast to the concrete MediaSession, so any other implementation throws
            // here.
            MediaSession MediaSession = (MediaSession)ModuleContext.Instance.CallManager.callSessions[0].mediaSession;

            if (IsGotoShareStart)
            {
                // 进入共享前
                // 在设置隐藏本地视频之前，保存进入共享时，本地视频的状态
                // 作为结束共享时的还原状态
                // 在共享时，设置本地视频为隐藏
                if (!m_LocalViewHideStatus_before_share.HasValue)
                {
                    m_LocalViewHideStatus_before_share = MediaSession.IsLocalViewHide;
                    MediaSession.SetLocalViewHide(true);
                }
                else
                {
                    LogManager.Debug("[localviewhide] When get into content share, m_LocalViewHideStatus_before_share status have error!\n");
                }
            }
            else
            {
                // 退出共享时
                // 事先保存的本地视频状态不为空时
                // 把本地视频状态 还原 为进入共享之前的数值
                if (m_LocalViewHideStatus_before_share.HasValue)
                {
                    MediaSession.SetLocalViewHide(m_LocalViewHideStatus_before_share.Value);

                    // 还原为 空
                    m_LocalViewHideStatus_before_share = null;
                }
                else
                {
                    LogManager.Debug("[localviewhide] When get out content share, m_LocalViewHideStatus_before_share status have error!\n");
                }
            }
        }

        #region content preview window

        /// <summary>
        /// close preview window.
        /// </summary>
        public void ClosePreviewWindow()
        {
            // The window is hidden, not closed, and only the reference is dropped, so
            // ShowPreviewWindow can take it again from ViewUtils later.
            LogManager.Debug("AppToolBar::ClosePreviewWindow Enter");
            if (this.PreviewWindow != null)
            {
                this.PreviewWindow.Hide();
                this.PreviewWindow = null;
            }
            this.IsPreviewWindowShow = false;
            LogManager.Debug("AppToolBar::ClosePreviewWindow Exit");

            // Runs even when no preview window was open; with nothing saved it only logs.
            HideLocaViewOnShareContent(false);
        }

        /// <summary>
        /// show preview window.
        /// </summary>
        public void ShowPreviewWindow()
        {
            // A first show takes the shared preview window, sizes and places it; later shows reuse
            // the stored position.
            LogManager.Debug("AppToolBar::ShowPreviewWindow enter");
            if (this.PreviewWindow == null)
            {
                LogManager.Debug("currently there's no preview window, create new preview window.");
                this.PreviewWindow = ViewUtils.PreviewWindow;
                // Frame sizes come in device pixels and are scaled to 96-DPI units; borders of 8 +
                // 8 at 144 DPI give 16 * 96 / 144 ≈ 10.7, so Width ≈ 330.7.
                double windowFrameWidth = (ViewUtils.WindowFrameSize(WindowFrameSizeIndex.LeftBorder) + ViewUtils.WindowFrameSize(WindowFrameSizeIndex.RightBorder)) * 96 / ViewUtils.CurrentDPI;
                this.PreviewWindow.Width = 320 + windowFrameWidth;
                double windowFrameHeight = (ViewUtils.WindowFrameSize(WindowFrameSizeIndex.TopBorder) + ViewUtils.WindowFrameSize(WindowFrameSizeIndex.BottomBorder) + ViewUtils.WindowFrameSize(WindowFrameSizeIndex.CaptionBar)) * 96 / ViewUtils.CurrentDPI;
                // The height works the same way from 180 plus both borders and the caption bar.
                this.PreviewWindow.Height = 180 + windowFrameHeight;
                Rect workingArea;
                if (DeviceUtils.GetScreen(ViewUtils.MainWindowHandlePtr).Primary)
                {
                    workingArea = SystemParameters.WorkArea;
                }
                else
                {
                    //region of the monitor this RPD window belongs to
                    System.Drawing.Rectangle monitorRect = DeviceUtils.GetScreenBounds(ViewUtils.MainWindowHandlePtr);
                    workingArea = new Rect(monitorRect.X, monitorRect.Y, monitorRect.Width, monitorRect.Height);
                    ViewUtils.ConvertCoordinates(workingArea, ref workingArea);
                }
                this.PreviewWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                // The preview sits flush with the right edge of the work area and is centred
                // vertically.
                this.PreviewWindow.Left = workingArea.Left + workingArea.Width - this.PreviewWindow.Width;
                this.PreviewWindow.Top = workingArea.Top + (workingArea.Height - this.PreviewWindow.Height) / 2;
                this.PreviewWindow.WindowState = WindowState.Normal;
                LogManager.Debug("new preview window size x:{0}, y:{1}, width:{2},height:{3}",
                    this.PreviewWindow.Left,
                    this.PreviewWindow.Top,
                    this.PreviewWindow.Width,
                    this.PreviewWindow.Height);
            }
            else
            {
                this.PreviewWindow.Left = positionBeforeHide.X;
                this.PreviewWindow.Top = positionBeforeHide.Y;
            }
            this.PreviewWindow.Show();
            this.IsPreviewWindowShow = true;
            LogManager.Debug("AppToolBar::ShowPreviewWindow exit");

            // Hiding the local view comes after Show, and only the first start saves the earlier
            // state.
            HideLocaViewOnShareContent(true);
        }
        #endregion

        #region getters setters

        /// <summary>
        /// Null until doBinding runs in the constructor.
        /// </summary>
        public AppToolBarViewModel ViewModel
        {
            get
            {
                return this._viewmodel;
            }
        }

        /// <summary>
        /// call status.
        /// </summary>
        public CallStatus CallStatus
        {
            get
            {
                return this.ViewModel.CallStatus;
            }
        }

        /// <summary>
        /// the flag represents whether current app toolbar is sharing content or not.
        /// </summary>
        public bool IsSendContent
        {
            get
            {
                return this.ViewModel.IsSendContent;
            }
        }

        /// <summary>
        /// the flag represents whether current app toolbar preview window is show.
        /// </summary>
        public bool IsPreviewWindowShow
        {
            get
            {
                return this.isPreviewWindowShow;
            }

            set
            {
                this.isPreviewWindowShow = value;
            }
        }

        /// <summary>
        /// ShowPreviewWindow checks for null to tell a first show from a later one, and
        /// ClosePreviewWindow sets it back to null.
        /// </summary>
        public SendContentPreviewWindow PreviewWindow
        {
            get 
            {
                return this.previewWindow;
            }
            set
            {
                this.previewWindow = value;
            }
        }


        /// <summary>
        /// Exposes the helper built with the window; this class itself makes no calls on it.
        /// </summary>
        public KeyBoardBlockHelper HotKeyBlocker
        {
            get { return this.hotKeyBlocker; }
        }
        #endregion
    }
}
