/*
 * Lets a user in a call pick an application window or a monitor to share, and routes that choice
 * either to the PPCIP play-content calls when a room device is connected or to the first call
 * session's media session otherwise. When the panel becomes visible it refreshes the list,
 * subscribes to smart-pairing or media-session events and sets the enabled state of the lists and
 * buttons. The click handlers store the chosen app or monitor index and the screens involved. The
 * resulting status events then call responseToContentSending, which marks the shared content,
 * hides the main window and locks the lists until sharing stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Windows.Automation;
using WPFShapesToWinFormsRegionTest;
using System.Management;
using System.Windows.Media.Animation;
using System.Threading;
using System.Resources;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.ViewModel.SideBarInCall;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.ViewModel.PPCIP;

namespace RealPresenceDesktop.View.SideBarInCall
{
    /// <summary>
    /// Implements the didplay of all shared applications
    /// </summary>
	public partial class ShareApplicationList : UserControl
    {
		/// <summary>
		/// Screen holding the chosen window or monitor; set by both list click handlers and
		/// compared with appScreen to set IsShareInSecondScreen.
		/// </summary>
		private System.Windows.Forms.Screen screen;
		/// <summary>
		/// Screen holding the main window at the moment of a list click; stays null until such a
		/// click, and while null responseToContentSending leaves the panel and main window shown.
		/// </summary>
		private System.Windows.Forms.Screen appScreen;

        /// <summary>
        /// Decimal string of the shared window handle; the same string is passed to SendContent
        /// when sharing starts and again when the stop button ends it.
        /// </summary>
        public string WindowIds
        {
            get { return windowIds; }
            set { windowIds = value; }
        }
        public DrawingOnScreen DrawingObject { get { return this.drawingObject; } }
		/// <summary>
		/// Returns null once DataContext holds anything other than a SharedApplicationViewModel;
		/// the constructor sets it to _viewModel.
		/// </summary>
		public SharedApplicationViewModel ViewModel
        {
            get
            {
				return DataContext as SharedApplicationViewModel;
			}
        }

        /// <summary>
        /// Forwards straight to the view model, so it needs a non-null ViewModel on both get and
        /// set.
        /// </summary>
        public Boolean IsShareInSecondScreen 
        {
            set { ViewModel.IsShareInSecondScreen = value; }

            get { return ViewModel.IsShareInSecondScreen; }
        }
		/// <summary>
		/// The same instance the constructor assigns to DataContext, so _viewModel and ViewModel
		/// refer to one object unless DataContext is replaced.
		/// </summary>
		public SharedApplicationViewModel _viewModel = new SharedApplicationViewModel();

        Dictionary<string, Object> contentParam = new Dictionary<string,object>();
        private string windowIds = "";
        Window win = null;
        
        ToolTip tooltip = new ToolTip();
        DrawingOnScreen drawingObject = new DrawingOnScreen();
        /// <summary>
        /// Position in the monitor list, and also the index used into DeviceUtils.GetScreens and
        /// GetDisplays; stays -1 until a monitor is clicked.
        /// </summary>
        public int sendMonitorContentIndex = -1;
        /// <summary>
        /// Set by an application click and cleared by a monitor click; responseToContentSending
        /// uses it to choose between bringing that window to front and drawing a monitor border.
        /// </summary>
        private ApplicationInfo pendingSendAppContentInfo = null;
        /// <summary>
        /// Worker started by the refresh button so enumerating windows does not run on the UI
        /// thread.
        /// </summary>
        private Thread refreshAppsThread = null;
        private ISmartPairingUIManager smartPairingUIMgr = SmartPairingUIManager.SharedInstance();
        
        /// <summary>
        /// construtor
        /// </summary>
        public ShareApplicationList()
        {
            InitializeComponent();
            this.Loaded += ShareApplicationList_Loaded;
			// Binding resolves against this instance, which is also the source of the
			// PropertyChanged events handled below.
			this.DataContext = _viewModel;
            // With Relative placement, the offsets set in sharedAppsList_MouseMove are measured
            // from the list's top-left corner.
            this.tooltip.PlacementTarget = this.sharedAppsList;
            this.tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            _viewModel.PropertyChanged += _viewModel_PropertyChanged;
        }

        void _viewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A changed monitor list may remove the monitor being shared; the selected index is
            // checked against the new count. Example: two monitors, index 1 shared, second
            // unplugged, count becomes 1, 1 >= 1, so sending stops.
            if (e.PropertyName == "MonitorList")
            {
                if (ModuleContext.Instance.CallManager.callSessions.Count > 0)
                {
                    IMediaSession mediaSession = ModuleContext.Instance.CallManager.callSessions[0].mediaSession;
                    if (mediaSession.IsSendingContent)
                    {
                        if (this.MonitorList_ListView.SelectedIndex >= _viewModel.MonitorList.Count)
                        {
                            LogManager.Debug(">>>>>>Second monitor is pulled off, Stop send content.");
                            mediaSession.SendContent(false, null, "");
                        }
                    }
                }

                // Any monitor list change also stops PPCIP playback that is playing or covered,
                // whichever monitor it used.
                if (smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentPlayContentStatus == PlayContentStatus.Playing ||
                    smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentPlayContentStatus == PlayContentStatus.ContentCovered)
                {
                    smartPairingUIMgr.SmartPairingManager.PPCIP.StopPlayingContent();
                }
            }
            else if (e.PropertyName == "PPCIPDisconnectBtnVisibility")
            {
                // While PPCIP content is playing or covered, StopSharingBtn takes the opposite
                // visibility of the PPCIP disconnect button, so only one of the two shows.
                if (smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentPlayContentStatus == PlayContentStatus.Playing 
                    || smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentPlayContentStatus == PlayContentStatus.ContentCovered)
                {
                    if (ViewModel.PPCIPDisconnectBtnVisibility == Visibility.Visible)
                    {
                        this.StopSharingBtn.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        this.StopSharingBtn.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        void ShareApplicationList_Loaded(object sender, RoutedEventArgs e)
        {
            PPCIPDisconnectBtn.Content = StringUtils.GetString("RPD_STOPSHARING_BUTTON");
        }

        void mediaSession_SendContentChanged(object sender, System.EventArgs e)
        {
            // Raised by the media session subscribed in ShareApplicationList_IsVisibleChanged; a
            // sender of any other type is logged and ignored.
            IMediaSession mediaSession = sender as IMediaSession;
            if (mediaSession == null)
            {
                LogManager.Error("ShareApplicationList::mediaSession_SendContentChanged mediaSession is null.");
                return;
            }

            if (!mediaSession.IsSendingContent)
            {
                // Sending ended: the border drawn by responseToContentSending is removed first.
                this.drawingObject.ClearDrawing();
                if (ViewUtils.WPFWindow().sideViewToolbar.sendContent.IsEnabled)
                {
                    ViewUtils.ShowPanelInSideBar(SiderBarInCallViewType.ShareAppsView.ToString(),false);
                }
                else
                {
                    // The worker thread only calls Dispatcher.Invoke, so the DTMF button click is
                    // raised on this control's dispatcher thread rather than inline in this
                    // handler.
                    ParameterizedThreadStart delegateAlert = (param) =>
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            ToggleButton btn = ViewUtils.WPFWindow().sideViewToolbar.DTMFButton;
                            btn.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, btn));
                        }));
                    };
                    new Thread(delegateAlert).Start();
                }
            }
            else
            {
                responseToContentSending();
            }

            // With a room device connected, the PPCIP disconnect button is hidden while content is
            // sent and shown again when sending stops.
            if (smartPairingUIMgr.SmartPairingManager.ConnectionStatus == RoomDeviceConnectionStatus.Connected)
            {
                if (mediaSession.IsSendingContent)
                {
                    this.ViewModel.PPCIPDisconnectBtnVisibility = Visibility.Hidden;
                }
                else
                {
                    this.ViewModel.PPCIPDisconnectBtnVisibility = Visibility.Visible;
                }
            }
        }

        private void responseToContentSending()
        {
            // The toolbar is created once and kept in App.ToolBar for later shares.
            if (App.ToolBar == null)
            {
                App.ToolBar = new RealPresenceDesktop.View.TalkingToolbar.ShareContentToolBar();
            }
            
            // After an application click the shared window is brought to front; after a monitor
            // click a border is drawn on monitor sendMonitorContentIndex.
            if (pendingSendAppContentInfo != null)
            {
                SharedApplicationViewModel.BringApplicationToFront(pendingSendAppContentInfo.HWND);
            }
            else
            {
                drawingObject.DrawBorderOnMonitor(sendMonitorContentIndex);
            }
            
            // Only runs after a list click here has set appScreen: the panel is hidden and the
            // share toolbar shown, and its preview window only when no room device is connected
            // and the registry tablet flag reads 0, then the main window and tray icon are hidden.
            if (appScreen != null)
            {
                IsShareInSecondScreen = false;
                this.Visibility = Visibility.Hidden;

                App.ToolBar.Show();

                if (smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Connected
                    && RegEditUtils.GetTabletModeFlagInRegistry() == 0)
                {
                    App.ToolBar.ShowPreviewWindow();
                }
                ViewUtils.WPFWindow().Hide();
                ViewUtils.WPFWindow().ShowTrayIcon(false);
            }

            // With a room device connected the stop button is left unchanged and the PPCIP
            // disconnect button stands in for it.
            if (smartPairingUIMgr.SmartPairingManager.ConnectionStatus == RoomDeviceConnectionStatus.Connected)
            {
 
            }
            else
            {
                StopSharingBtn.Visibility = Visibility.Visible;
            }
            // Both lists stay locked while sharing; StopSharingBtn_Click, the next show of the
            // panel when not sending, and RoomDeviceConnected enable them again.
            sharedAppsList.IsEnabled = false;
            MonitorList_ListView.IsEnabled = false;
        }

        private void ShareApplicationList_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only on the hidden-to-visible change, so the list is refreshed once each time
            // the panel opens.
            if (!(bool)e.OldValue && (bool)e.NewValue)
            {
                RefreshApplicationList();

                if (smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentConnectionStatus == RoomDeviceConnectionStatus.Connected)
                {
                    // Removing each handler before adding it leaves a single subscription however
                    // often the panel is opened.
                    smartPairingUIMgr.RoomDeviceConnected -= new EventHandler(smartPairingUIMgr_RoomDeviceConnected);
                    smartPairingUIMgr.RoomDeviceConnected += new EventHandler(smartPairingUIMgr_RoomDeviceConnected);

                    smartPairingUIMgr.RoomDeviceDisconnected -= new EventHandler(smartPairingUIMgr_RoomDeviceDisconnected);
                    smartPairingUIMgr.RoomDeviceDisconnected += new EventHandler(smartPairingUIMgr_RoomDeviceDisconnected);

                    smartPairingUIMgr.PlayContentStatusChanged -= new EventHandler<PlayContentStatusChangedEventArgs>(smartPairingUIMgr_PlayContentStatusChanged);
                    smartPairingUIMgr.PlayContentStatusChanged += new EventHandler<PlayContentStatusChangedEventArgs>(smartPairingUIMgr_PlayContentStatusChanged);

                    // With a room device connected the panel always opens idle: stop button
                    // hidden, lists enabled and cleared.
                    StopSharingBtn.Visibility = Visibility.Hidden;

                    sharedAppsList.IsEnabled = true;
                    MonitorList_ListView.IsEnabled = true;
                    MonitorList_ListView.UnselectAll();
                    sharedAppsList.UnselectAll();
                }
                else if (ModuleContext.Instance.CallManager.callSessions.Count > 0)
                {
                    IMediaSession mediaSession = ModuleContext.Instance.CallManager.callSessions[0].mediaSession;
                    mediaSession.SendContentChanged -= new EventHandler(mediaSession_SendContentChanged);
                    mediaSession.SendContentChanged += new EventHandler(mediaSession_SendContentChanged);
                    if (mediaSession != null && mediaSession.IsSendingContent)
                    {
                        if (smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentConnectionStatus == RoomDeviceConnectionStatus.Connected)
                        {
                            
                        }
                        else
                        {
                            StopSharingBtn.Visibility = Visibility.Visible;
                        }
                        sharedAppsList.IsEnabled = false;
                        MonitorList_ListView.IsEnabled = false;
                    }
                    else
                    {
                        StopSharingBtn.Visibility = Visibility.Hidden;
                        
                        sharedAppsList.IsEnabled = true;
                        MonitorList_ListView.IsEnabled = true;
                        MonitorList_ListView.UnselectAll();
                        sharedAppsList.UnselectAll();
                    }
                }
            }
        }

        private void smartPairingUIMgr_PlayContentStatusChanged(object sender, PlayContentStatusChangedEventArgs e)
        {
            // Stopped resets the second-screen flag and then, like any status other than Playing
            // and ContentCovered, shows the disconnect button and clears the border.
            if (e.PlayContentStatus == PlayContentStatus.Stopped)
            {
                this.ViewModel.IsShareInSecondScreen = false;
            }
            if (e.PlayContentStatus == PlayContentStatus.Playing)
            {
                // Playing gets the same handling as a media-session start; ContentCovered returns
                // without touching the UI.
                responseToContentSending();

                this.ViewModel.PPCIPDisconnectBtnVisibility = Visibility.Hidden;
            }
            else if (e.PlayContentStatus == PlayContentStatus.ContentCovered)
            {
                return;
            }
            else
            {
                this.ViewModel.PPCIPDisconnectBtnVisibility = Visibility.Visible;

                drawingObject.ClearDrawing();
            }
        }

        private void smartPairingUIMgr_RoomDeviceDisconnected(object sender, EventArgs e)
        {
            // Returns the side bar to MainPanel only when the pairing mode is PPCIP.
            if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.PPCIP)
            {
                ViewUtils.ShowPanelInSideBar("MainPanel", true);
            }
        }

        private void smartPairingUIMgr_RoomDeviceConnected(object sender, EventArgs e)
        {
            // A newly connected room device gets an idle panel with both lists usable and nothing
            // selected.
            sharedAppsList.IsEnabled = true;
            MonitorList_ListView.IsEnabled = true;
            MonitorList_ListView.UnselectAll();
            sharedAppsList.UnselectAll();
        }

		public void RefreshApplicationList()
        {
            // On the main thread the list updates in place; the spinner reset below only happens
            // on the worker path the refresh button uses.
            if (Util.IsMainThread())
            {
                _viewModel.UpdateApplicationList();
            }
            else
            {
                // Called from refreshAppsThread: AppInfos is cleared first, the worker sleeps 200
                // ms, then the update is queued; both BeginInvoke calls use the same priority, so
                // they run in the order queued.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => _viewModel.AppInfos = null));

                Thread.Sleep(200);

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _viewModel.UpdateApplicationList();

                    // Passing null removes the spinner animation started by
                    // refreshAppsButton_Click before the button is shown again.
                    refreshAppsImage.BeginAnimation(Image.SourceProperty, null);
                    refreshAppsButton.Visibility = Visibility.Visible;
                    refreshAppsImage.Visibility = Visibility.Hidden;
                }));
            }
        }

        /// <summary>
        /// handler of the ApplicationShareList user control's mouse up event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void sharedAppsList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			LogManager.Debug("ShareApplicationList::CellMouseLeftButtonUp Enter");

            // A hit on a ScrollViewer or a Shapes Rectangle means the click missed an item, so
            // nothing is shared.
            IInputElement element = sharedAppsList.InputHitTest(e.GetPosition(sender as IInputElement));
            if (element is ScrollViewer || element is Rectangle)
            {
			    LogManager.Debug("RecentsPanel::the clicked region is invalid");
                return;
            }

            // Clearing the monitor selection keeps a single active choice across both lists.
            MonitorList_ListView.UnselectAll();
            System.Windows.Controls.ListBox listBox = sender as System.Windows.Controls.ListBox;
            if (listBox == null)
            {
                return;
            }
            pendingSendAppContentInfo = listBox.SelectedItem as ApplicationInfo;
            if (pendingSendAppContentInfo == null)
            {
                LogManager.Debug("ShareApplicationList::CellMouseLeftButtonUp the info is null.");
                return;
            }
            LogManager.Debug(">>>>>>ShareApplicationList-share application, info: handler: {0}, name:{1}", pendingSendAppContentInfo.HWND, pendingSendAppContentInfo.AppName);
            screen = DeviceUtils.GetScreen(new IntPtr(pendingSendAppContentInfo.HWND));
            appScreen = DeviceUtils.GetScreen(ViewUtils.MainWindowHandlePtr);
            // True when the chosen window is on a different screen from the main window.
            IsShareInSecondScreen = !appScreen.Equals(screen);
            
            if (smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentConnectionStatus == RoomDeviceConnectionStatus.Connected)
            {
                // The window handle is sent as a decimal string tagged as application content.
                smartPairingUIMgr.SmartPairingManager.PPCIP.StartPlayingContent(
                    pendingSendAppContentInfo.HWND.ToString(), RealPresenceDesktop.ServiceEngine.ContentType.CONTENT_TYPE_APPLICATION);
            }
            else if (ModuleContext.Instance.CallManager.callSessions.Count > 0)
            {
                IMediaSession mediaSession = ModuleContext.Instance.CallManager.callSessions[0].mediaSession;
                // Also stored in ViewUtils.ShareAppHwnd; WindowIds is reused by
                // StopSharingBtn_Click.
                WindowIds = "" + this.pendingSendAppContentInfo.HWND;
                ViewUtils.ShareAppHwnd = pendingSendAppContentInfo.HWND;
                // The first argument is the inverse of IsApplicationSharing, so a click while the
                // view model reports application sharing sends false.
                mediaSession.SendContent(!_viewModel.IsApplicationSharing, "", WindowIds);
            }
            LogManager.Debug("ShareApplicationList::CellMouseLeftButtonUp Exit");
		}

        private void monitorItem_MouseEnter(object sender, MouseEventArgs e)
        {
            Grid item = sender as Grid;
            // Tag holds the 1-based monitor number shown to the user, so bounds come from index -
            // 1; a Tag of 2 reads screen 1. The cast needs an int Tag.
            int index = (int)item.Tag;
            System.Drawing.Rectangle screenBounds = DeviceUtils.GetScreenBounds(index - 1);
            // A borderless, transparent window owned by the main window is laid over the monitor
            // and shows its number in large yellow text.
            win = new Window();
            win.Owner = ViewUtils.WPFWindow();
            win.AllowsTransparency = true;
            win.WindowStyle = System.Windows.WindowStyle.None;
            win.Background = Brushes.Transparent;
            win.ShowInTaskbar = false;
            win.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            
            // Shown before it is sized; the bounds go through ViewUtils.ConvertCoordinates before
            // Left, Top, Width and Height are set.
            win.Show();

            System.Drawing.Rectangle outputRecgle = new System.Drawing.Rectangle();
            ViewUtils.ConvertCoordinates(screenBounds, ref outputRecgle);
            win.Left = outputRecgle.X;
            win.Top = outputRecgle.Y;
            win.Width = outputRecgle.Width;
            win.Height = outputRecgle.Height;
            Label l = new Label();
            l.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            l.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            l.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            l.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            l.Background = Brushes.Transparent;
            l.Content = item.Tag;
            l.FontSize = 320;
            l.Foreground = Brushes.Yellow;
            win.Content = l;
        }

        private void monitorItem_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the overlay that monitorItem_MouseEnter created for the same item.
            win.Close();
            win = null;
        }

        /// <summary>
        /// This method is the handler of the monitor list's mouse up event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MonitorList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click is ignored while a border is drawn.
            if (drawingObject == null || drawingObject.Drawed)
            {
                return;
            }
			LogManager.DebugMethodEnter();

            IInputElement element = MonitorList_ListView.InputHitTest(e.GetPosition(sender as IInputElement));
            if (element is ScrollViewer || element is Rectangle)
            {
                LogManager.Debug("RecentsPanel::the clicked region is invalid");
                return;
            }
            
            this.sharedAppsList.UnselectAll();
            System.Windows.Controls.ListBox listBox = sender as System.Windows.Controls.ListBox;
            if (listBox != null)
            {
                // The list position becomes the index used for GetScreens, GetDisplays and
                // DrawBorderOnMonitor.
                this.sendMonitorContentIndex = listBox.SelectedIndex;
            }
            
            IsShareInSecondScreen = !DeviceUtils.GetScreen(ViewUtils.MainWindowHandlePtr).Equals(DeviceUtils.GetScreens()[this.sendMonitorContentIndex]);
            this.screen = DeviceUtils.GetScreens()[this.sendMonitorContentIndex];
            this.appScreen = DeviceUtils.GetScreen(ViewUtils.MainWindowHandlePtr);
            // The connected branch sends the monitor index as a string tagged as monitor content.
            if (smartPairingUIMgr.SmartPairingManager.ConnectionStatus == RoomDeviceConnectionStatus.Connected)
            {
                smartPairingUIMgr.SmartPairingManager.PPCIP.StartPlayingContent(
                    sendMonitorContentIndex.ToString(), ServiceEngine.ContentType.CONTENT_TYPE_MONITOR);
            }
            else if (ModuleContext.Instance.CallManager.callSessions.Count > 0)
            {
                IMediaSession mediaSession = ModuleContext.Instance.CallManager.callSessions[0].mediaSession;

                // The media session gets the display's device name at the same index, with an
                // empty window id; the first argument is the inverse of IsSendContent.
                DeviceUtils.DisplayInfoCollection diplays = DeviceUtils.GetDisplays();
                DeviceUtils.MONITORINFOEX item = diplays[sendMonitorContentIndex];
                string monitorIndexString = item.deviceName;
                ViewUtils.ShareMonitorIndex = this.sendMonitorContentIndex;
                LogManager.Debug(">>>>>>ShareApplicationList-share monitor:{0}, current status:{1}", monitorIndexString, _viewModel.IsSendContent);
                mediaSession.SendContent(!_viewModel.IsSendContent, monitorIndexString, "");
            }

            // Clearing the pending app makes responseToContentSending draw a border on this
            // monitor instead.
            this.pendingSendAppContentInfo = null;
			LogManager.DebugMethodExit();
        }

        /// <summary>
        /// This method is the handler for the app shared list mouse move event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sharedAppsList_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Keeps the tooltip 10 units right and below the cursor, relative to the list.
            this.tooltip.HorizontalOffset = e.GetPosition(sender as System.Windows.IInputElement).X + 10;
            this.tooltip.VerticalOffset = e.GetPosition(sender as System.Windows.IInputElement).Y + 10;
            
            IInputElement element = sharedAppsList.InputHitTest(e.GetPosition(sender as System.Windows.IInputElement));
            // Only text inside an item opens the tooltip, showing that text; any other hit closes
            // it.
            if (element is TextBlock)
            {
                this.tooltip.Content = (element as TextBlock).Text;
                this.tooltip.IsOpen = true;
            }
            else
            {
                this.tooltip.IsOpen = false;
            }
        }

        /// <summary>
        /// handler of the shared application list mouse leave event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sharedAppsList_MouseLeave(object sender, MouseEventArgs e)
        {
            this.tooltip.IsOpen = false;
        }

        /// <summary>
        /// handler of refresh button click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void refreshAppsButton_Click(object sender, RoutedEventArgs e)
        {
            //Animation the Refresh button
            AnimationTimeline animation = this.FindResource("refreshAppsAnimation") as AnimationTimeline;
            // The spinner animates through the image's Source; a missing resource leaves it static
            // but it is still shown.
            if (animation != null) refreshAppsImage.BeginAnimation(Image.SourceProperty, animation);

            refreshAppsButton.Visibility = Visibility.Hidden;
            refreshAppsImage.Visibility = Visibility.Visible;

            //Enumarete all of the visible window in the current system
            this.refreshAppsThread = new Thread(this.RefreshApplicationList);
            // RefreshApplicationList runs on this thread, takes its worker branch and restores the
            // button when done.
            this.refreshAppsThread.Start();
        }
        private void StopSharingBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering the stop button brings the main window forward.
            ViewUtils.WPFWindow().Activate();
        }
        
        private void StopSharingBtn_Click(object sender, RoutedEventArgs e)
        {
            // Stops through PPCIP when a room device is connected, otherwise ends the media
            // session's content with the stored WindowIds; the UI then resets in both cases.
            if (smartPairingUIMgr.SmartPairingManager.ConnectionStatus == RoomDeviceConnectionStatus.Connected)
            {
                smartPairingUIMgr.SmartPairingManager.PPCIP.StopPlayingContent();
            }
            else if (ModuleContext.Instance.CallManager.callSessions.Count > 0)
            {
                IMediaSession mediaSession = ModuleContext.Instance.CallManager.callSessions[0].mediaSession;
                mediaSession.SendContent(false, null, WindowIds);
            }
            StopSharingBtn.Visibility = Visibility.Hidden;
            sharedAppsList.IsEnabled = true;
            //list of monitor
            MonitorList_ListView.IsEnabled = true;

            drawingObject.ClearDrawing();
        }

        private void PPCIPDisconnectBtn_Click(object sender, RoutedEventArgs e)
        {
            // Disconnect is called only while PPCIP reports a connected room device.
            if (smartPairingUIMgr.SmartPairingManager.PPCIP.CurrentConnectionStatus == RoomDeviceConnectionStatus.Connected)
            {
                smartPairingUIMgr.SmartPairingManager.PPCIP.Disconnect();
            }
        }
    }
}
