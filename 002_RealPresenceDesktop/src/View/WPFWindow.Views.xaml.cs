/*
 * Handles chat and window events for the main window: it answers incoming XMPP add-buddy requests
 * and chat messages, places the call or local video, reacts to window state changes and builds the
 * tray icon, helper windows, in-call toolbar and first view. Buddy requests from JIDs already
 * found in local LDAP contacts or in cached roster events are confirmed without asking. Other
 * requests are auto-accepted or shown in a popup. Video placement depends on two shared flags,
 * InPreviewMode and CentralPanel. It either fills the root grid beside the sidebar or fills the
 * camera-settings preview. StateChanged compares against prevWindowState to detect a restore from
 * minimized, and it starts or stops the camera only when there is no call session.
 * initContentWindow must run before the close-caption and notification windows are built, because
 * both attach to contentWindow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;

using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.Call;
using RealPresenceDesktop.Model;

using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.ViewModel.PPCIP;

using RealPresenceDesktop.Model.MediaControl;
using System.Windows.Threading;
using RealPresenceDesktop.View.Setting;
using RealPresenceDesktop.Model.XMPP;
using RealPresenceDesktop.Model.Chator;
using RealPresenceDesktop.Model.CCE;
using RealPresenceDesktop.Telstar;
using RealPresenceDesktop.XMLAPI.schema;
using System.Windows.Forms;
using RealPresenceDesktop.Model.LDAP;
using System.Windows.Resources;
using RealPresenceDesktop.View.Statusbar;
using System.Windows.Media.Animation;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using Color = System.Windows.Media.Color;
using Screen = System.Windows.Forms.Screen;
using WindowState = System.Windows.WindowState;
using RealPresenceDesktop.ViewModel.Setting;
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.ViewModel.CallStability;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// WPFWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WPFWindow : Window
    {
        #region chat event filter
        /// <summary>
        /// Returns true when this call accepts the request. Known JIDs are confirmed and added at
        /// once. Otherwise the XMPPManager AutoAcceptInvitation setting accepts the request, and
        /// failing that a popup asks the user.
        /// </summary>
        private bool ChatManager_AddBuddyRequested(object sender, XMPPAddBuddyRequestEventArgs args)
        {
            // A JID already known from LDAP contacts or the roster event cache skips both the
            // auto-accept check and the popup, and goes to the else branch below.
            if (!CheckAutoReturnedAddBuddyRequest(args))
            {
                if (ModuleContext.Instance.XMPPManager.AutoAcceptInvitation)
                {
                    //Adding user if user is accepted (auto accept invitation when other users are invited by exchange/lync module)
                    ModuleContext.Instance.XMPPManager.ConfirmBuddyAddRequest(args.JID, true);

                    // The added buddy carries the request's JID and name. Its status starts as
                    // UnKnown, and no other field is set here.
                    var buddy = new XMPPBuddy();
                    buddy.JID = args.JID;
                    buddy.Name = args.Name;
                    buddy.Status = BuddyStatus.UnKnown;

                    ModuleContext.Instance.XMPPManager.AddBuddy(buddy);
                    return true;
                }
                else
                {
                    bool isAccepted = false;
                    var fromJid = args.JID;
                    var fromNickName = args.Name;
                    // The display name is cut at the first "indomain", e.g. "userindomainabc"
                    // becomes "user". Because the test is > 0, a name that starts with "indomain"
                    // is left whole rather than becoming empty.
                    if (fromNickName.IndexOf("indomain") > 0)
                    {
                        fromNickName = fromNickName.Substring(0, fromNickName.IndexOf("indomain"));
                    }
                    // The message is the quoted, trimmed name followed by the localized
                    // RPD_CHAT_INVITED_MESSAGE text.
                    string invitationMsg = string.Format("\"{0}\" {1}", fromNickName, StringUtils.GetString("RPD_CHAT_INVITED_MESSAGE"));
                    var addingBuddy = new AddBuddyRequestPopupWindow();
                    // The popup receives the untrimmed JID and name; only its message text uses
                    // the trimmed name.
                    addingBuddy.BuddyJID = args.JID;
                    addingBuddy.BuddyName = args.Name;
                    addingBuddy.invitationMsgTextBlock.Text = invitationMsg;
                    addingBuddy.Show();
                    if (addingBuddy.IsAccepted)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Same confirm-then-add steps as the auto-accept branch, used when the request
                // comes from an already known JID.
                ModuleContext.Instance.XMPPManager.ConfirmBuddyAddRequest(args.JID, true);
                var buddy = new XMPPBuddy();
                buddy.JID = args.JID;
                buddy.Name = args.Name;
                buddy.Status = BuddyStatus.UnKnown;

                ModuleContext.Instance.XMPPManager.AddBuddy(buddy);
                return true;
            }

        }

        /// <summary>
        /// Matching is case-insensitive and compares bare JIDs. A bare JID therefore matches a
        /// JID that carries a resource, and the reverse also holds.
        /// </summary>
        private bool CheckAutoReturnedAddBuddyRequest(XMPPAddBuddyRequestEventArgs args)
        {
            bool isAutoReturned = false;
            string updatedJid = args.JID.ToLower();
            // First pass over local contacts. Contacts with an empty LDAPXmppJid are skipped, so
            // they never match.
            ContactInfo[] contactList = ModuleContext.Instance.LDAPManager.QueryLocalContacts();
            for (int i = 0; i < contactList.Length; i++)
            {
                // Split('/')[0] drops the resource part, e.g. "user@host/desk" and "USER@host"
                // both reduce to "user@host".
                if (contactList[i].LDAPXmppJid.Length > 0 && updatedJid.Split('/')[0] == contactList[i].LDAPXmppJid.ToLower().Split('/')[0])
                {
                    isAutoReturned = true;
                    break;
                }
            }

            // The second pass runs only when no local contact matched. It checks cached events
            // whose key names an XMPPBuddyLoadedEvent or an XMPPRosterPresenceEvent; keys of any
            // other kind are ignored.
            if (!isAutoReturned)
            {
                foreach (string key in ModuleContext.Instance.XMPPManager.LdapObserveEventCache.Keys)
                {
                    if (key.Contains("XMPPBuddyLoadedEvent"))
                    {
                        // Buddy-loaded entries are read as XMPPBuddyLoadedEventArgs, and their JID
                        // is compared the same way as the contacts above.
                        XMPPBuddyLoadedEventArgs arg = ModuleContext.Instance.XMPPManager.LdapObserveEventCache[key] as XMPPBuddyLoadedEventArgs;
                        if (updatedJid.Split('/')[0] == arg.JID.ToLower().Split('/')[0])
                        {
                            isAutoReturned = true;
                            break;
                        }
                    }
                    else if (key.Contains("XMPPRosterPresenceEvent"))
                    {
                        // Presence entries are read as XMPPBuddyStatusChangedEventArgs, and their
                        // JID is compared the same way.
                        XMPPBuddyStatusChangedEventArgs arg = ModuleContext.Instance.XMPPManager.LdapObserveEventCache[key] as XMPPBuddyStatusChangedEventArgs;
                        if (updatedJid.Split('/')[0] == arg.JID.ToLower().Split('/')[0])
                        {
                            isAutoReturned = true;
                            break;
                        }
                    }
                }
            }

            return isAutoReturned;
        }

        /// <summary>
        /// Shows a popup for an incoming chat message unless the user is Busy or is already looking
        /// at that conversation. The taskbar missed count is refreshed in every path except the
        /// suppressed one.
        /// </summary>
        private void ChatManager_MessageReceived(object sender, MessageReceivedNotifyEventArgs e)
        {
            // In Busy status no popup appears, but the missed count still updates.
            if (this.siderBar.MainPanel.ViewModel.MyStatus == ContactStatus.Busy)
            {
                UpdateMissedCountTaskbarInfo();
                return;
            }

            // Every condition must hold to suppress the popup. The sidebar and main panel must be
            // visible, the chat input view active, a chator JID set, and the sender JID must
            // contain that JID (case-insensitive substring, so a resource-qualified sender still
            // matches). The window must also be neither minimized nor hidden, and must be in the
            // foreground.
            if (this.siderBar.MainPanel.chatInputView != null)
            {
                if (ViewUtils.IsSiderbarVisible() && this.siderBar.MainPanel.IsVisible && 
                    ModuleContext.Instance.ChatManager.IsInChatInputView && ModuleContext.Instance.ChatManager.ChatorJID != null &&
                    e.NewMessage.SenderJID.ToLower().Contains(ModuleContext.Instance.ChatManager.ChatorJID.ToLower()) &&
                     this.WindowState != WindowState.Minimized && this.Visibility != Visibility.Hidden && ViewUtils.IsWPFWindowForeground())
                    return;
            }
            

            // The popup shows the sender name and message body as received, with no trimming.
            var UIName = e.NewMessage.SenderName;
            var UIBody = e.NewMessage.Message;
            
            IncomingMsgPopupWindow incoming = new IncomingMsgPopupWindow();
            incoming.BuddyNameTB.Text = UIName;
            incoming.MessageTB.Text = UIBody;
            incoming.Show();

            UpdateMissedCountTaskbarInfo();
        }
        #endregion

        #region window opera and view opera

        /// <summary>
        /// Only a change in video inputs that leaves at least one input triggers repositioning;
        /// every other source type is ignored.
        /// </summary>
        private void avRetriever_AvailableIOSourceChanged(object sender, AvailableIOSourceChangedEventArgs e)
        {
            switch (e.SourceType)
            {
                case IOSourceType.VideoInputs:
                    if (ModuleContext.Instance.AvailableAvInputOutputRetriever.VideoInputs != null && ModuleContext.Instance.AvailableAvInputOutputRetriever.VideoInputs.Length > 0)
                    {
                        // Dispatcher.Invoke runs AdjustVideoPosition on the window's UI thread and
                        // blocks until it finishes, so layout sizes are read on that thread
                        // whichever thread raised the event.
                        this.Dispatcher.Invoke(new System.Action(() => { AdjustVideoPosition(); }));
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resizing the video cell moves the video only while no central panel covers the area and
        /// the connecting view is not shown.
        /// </summary>
        private void videoGridCell_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.CentralPanel == null && this.connectingView.Visibility != Visibility.Visible)
            {
                AdjustVideoPosition();
            }
        }

        /// <summary>
        /// Works in two modes. With no preview and no central panel, it places the call or local
        /// video in the root grid beside the sidebar. In preview mode with a central panel, it fits
        /// the local video into the camera-settings preview. Any other combination of the two flags
        /// does nothing.
        /// </summary>
        public void AdjustVideoPosition()
        {
            if (!InPreviewMode && this.CentralPanel == null)
            {
                var windowBorder = ViewUtils.WindowBorderThickness();
                // The session id comes from the first call session, or is an empty string when
                // there is none; only the connected branch uses it.
                var callSessionId = ModuleContext.Instance.CallManager.callSessions.Count > 0 ?
                    ModuleContext.Instance.CallManager.callSessions[0].terminalId : "";
                var wpfWindowHandle = ViewUtils.MainWindowHandle;
                // The video width is the grid width minus the sidebar width when the sidebar is
                // visible, e.g. 1600 - 320 = 1280, and it is clamped to 0 below.
                var width = (int)rootLayoutGrid.ActualWidth - (ViewUtils.GetSidebar().Visibility == Visibility.Visible ? (int)ViewUtils.GetSidebar().Width : 0);
                if (width < 0)
                    width = 0;
                // The rectangle starts at the window border offsets, so the video lines up with
                // the client area.
                var rect = new Rect(windowBorder.Left, windowBorder.Top, (int)width, rootLayoutGrid.ActualHeight);
                if (this.CallStatus == CallStatus.connected)
                {
                    // In a connected call the remote video is made shorter by
                    // TALKINGTOOLBAR_HEIGHT, which keeps it clear of the toolbar placed in the
                    // bottom grid row.
                    DeviceUtils.MoveMPVideo(callSessionId, WindowId.REMOTEPEOPLE_ID, wpfWindowHandle, rect.X, rect.Y, rect.Width, rect.Height - TALKINGTOOLBAR_HEIGHT);
                }
                else
                {
                    DeviceUtils.MoveLocalVideo(wpfWindowHandle, rect.X, rect.Y, rect.Width, rect.Height);
                }
            }
            else if (InPreviewMode && this.CentralPanel != null)
            {
                // The preview control's handle is passed as an int, the form DeviceUtils takes
                // here.
                var wpfWindowHandle = this.settingPanel.CameraSettingsView.cameraPreview.Handle.ToInt32(); // 摄像机预览窗口
                double height = this.settingPanel.CameraSettingsView.mainGrid.RowDefinitions[0].ActualHeight; // 面板高度
                // The width follows from the panel height at 16:9, e.g. a height of 270 gives a
                // width of 480.
                double width = height * 16 / 9;
                Size rectDevicePixel = new Size(width, height);
                Size rect = new Size();
                ViewUtils.ConvertCoordinatesEx(rectDevicePixel, ref rect);

                // 将预览框大小设置为合适大小，以确保窗口的大小始终为16:9，或者和实际图象的比例一样
                this.settingPanel.CameraSettingsView.cameraPreviewBorder.Width = rect.Width;
                this.settingPanel.CameraSettingsView.cameraPreviewBorder.Height = rect.Height;

                // A 2-unit inset on each side, e.g. a 480x270 size gives Rect(2, 2, 476, 266).
                Rect rectBorder = new Rect(2, 2, rect.Width - 4, rect.Height - 4); // 预留窗口边框

                // The local video is started on the preview handle with a zero rectangle, then
                // moved to the inset rectangle, then shown.
                DeviceUtils.StartLocalVideo(wpfWindowHandle, 0, 0, 0, 0);
                DeviceUtils.MoveLocalVideo(wpfWindowHandle, rectBorder.X, rectBorder.Y, rectBorder.Width, rectBorder.Height);
                DeviceUtils.ShowLocalVideo();
            }
        }
        #endregion

        #region life cycle
        /// <summary>
        /// prevWindowState is stored at the end of this handler, so the checks inside see the state
        /// from before this change. That is how a restore from minimized is told apart from other
        /// changes.
        /// </summary>
        private void WPFWindow_StateChanged(object sender, EventArgs e)
        {
            LogManager.Debug("WPFWindow::MPWindow_StateChanged enter");
            if (WindowState == WindowState.Normal)
            {
                LogManager.Debug("The previous windowsstate = " + this.prevWindowState.ToString());
                if (this.prevWindowState == WindowState.Minimized)
                {
                    if (1 == RegEditUtils.GetTabletModeFlagInRegistry())
                    {
                        //In tablet mode
                        //When deactivate, TabletModeWindow keeps normal window state
                        //When activated, WPFWindow become normal window state, call SwitchToTabletMode()(don't try to hook OnWindowStateChanged event, for its handler may be executed repeatedly for other screen events like display period changed) 
                        //to make sure WPFWindow keep same to TabletModeWindow, or the WPFWindow and TabletModeWindow on top may look odd.
                        ToggleMaximize();
                    }

                    // The camera is considered only when there is no call session; during a call
                    // this handler leaves video alone.
                    if (ModuleContext.Instance.CallManager.callSessions.Count == 0)
                    {
                        // The camera starts only with no call, when not compact, when the room
                        // device is not connected, when unpaired or never paired, and when
                        // in call mode.
                        if (!IsCompact &&
                            smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Connected &&
                            (ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.UNPAIRED || ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.UNKNOWN) &&
                            siderBar.MainPanel.ViewModel.IsCallMode)
                        {
                            StartCamera();
                        }
                    }
                    // When the window is restored while a chat is open, the unread count for the
                    // current chator is cleared. The in-call sidebar chat is cleared only while
                    // the talking toolbar is visible.
                    if (ModuleContext.Instance.ChatManager.IsInChatInputView)
                    {
                        if (talkingtoolbar != null && talkingtoolbar.Visibility == Visibility.Visible)
                        {
                            ViewUtils.GetSidebar().chatInputView.ResetGroupUnReadMsgCount(ViewUtils.GetSidebar().chatInputView.ChatorName);
                        }
                        // The main panel's chat view exists once its Chat tab has been opened.
                        if (ViewUtils.GetSidebar().MainPanel.chatInputView != null)
                            ViewUtils.GetSidebar().MainPanel.chatInputView.ResetGroupUnReadMsgCount(ViewUtils.GetSidebar().MainPanel.chatInputView.ChatorName);
                    }
                }
                if (Immersed)                   // Ends immersive if we minimized from immersive. 
                    Immersed = !Immersed;
                if (0 == RegEditUtils.GetTabletModeFlagInRegistry())
                {
                    //RPD and RTD all may active TabletModeWindow. If lunching RPD from RTD, RPD may find TabletModeWindow active, 
                    //then RPD's window may show in TabletMode.
                    //here, it's recommended to close all WM_CLASS_TABLETMODEWINDOW explicitly at startup. Use this check to avoid regression.
                    ViewUtils.NormalizeWindows();
                }
                // A compact window keeps its size; otherwise setWindowBounds resets the default
                // size and centers the window.
                if (!IsCompact)
                {
                    setWindowBounds();
                }
                Console.WriteLine("Window actual width is:" + this.ActualWidth);
                Console.WriteLine("Window actual height is:" + this.ActualHeight);
            }
            else if (WindowState == WindowState.Maximized)
            {
                // Maximizing from minimized uses the same camera conditions as restoring, plus the
                // call must not be content-only.
                if (this.prevWindowState == WindowState.Minimized)
                {
                    if (ModuleContext.Instance.CallManager.callSessions.Count == 0)
                    {
                        if (!IsCompact &&
                        smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Connected &&
                            (ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.UNPAIRED || ModuleContext.Instance.CCEManager.CurrentPairStatus == CCE_PAIR_STATUS.UNKNOWN) &&
                            siderBar.MainPanel.ViewModel.IsCallMode && !App.IsContentOnlyRpwsCall())
                        {
                            StartCamera();
                        }
                    }
                }
            }
            else if (WindowState == WindowState.Minimized)
            {
                // Minimizing stops the camera only when no call is active, so call video is not
                // cut.
                if (ModuleContext.Instance.CallManager.callSessions.Count == 0)
                {
                    StopCamera();
                }
            }
            this.prevWindowState = WindowState;
            LogManager.Debug("WPFWindow::MPWindow_StateChanged exit");
        }

        /// <summary>
        /// Sets the default window size from the DPI and centers the window on the screen that
        /// holds the main window. MinHeight is set to the new height, so the user cannot shrink the
        /// window below it.
        /// </summary>
        private void setWindowBounds()
        {
            LogManager.Debug("enter setWindowBounds");
            var windowBorder = ViewUtils.WindowBorderThickness();
            double newActualWidth = 0;
            double newActualHeight = 0;
            // At 110 DPI or less the client width is 1280. The height is the 16:9 height of the
            // width left after the sidebar, e.g. if SIDEBAR_WIDTH were 320: 960 * 9 / 16 = 540.
            // Borders are added, plus 65 when the nav bar is visible. The 16d keeps the division
            // in double.
            if (ViewUtils.CurrentDPI <= 110)
            {
                newActualWidth = 1280 + windowBorder.Left + windowBorder.Right;
                newActualHeight = (1280 - SIDEBAR_WIDTH) * 9 / 16d + windowBorder.Top + windowBorder.Bottom + (this.navBar.Visibility == Visibility.Visible ? 65 : 0); // ActualWidth will be read only, so we use extra var
                this.MinHeight = newActualHeight;
            }
            else
            {
                // Above 110 DPI the width base is 1024, and the height comes from
                // _MIN_WINDOW_CLIENT_AREA_WIDTH_WITH_SIDEBAR_125DPI instead.
                newActualWidth = 1024 + windowBorder.Left + windowBorder.Right;
                newActualHeight = (_MIN_WINDOW_CLIENT_AREA_WIDTH_WITH_SIDEBAR_125DPI - SIDEBAR_WIDTH) * 9 / 16d + windowBorder.Top + windowBorder.Bottom + (this.navBar.Visibility == Visibility.Visible ? 65 : 0); // ActualWidth will be read only, so we use extra var
                this.MinHeight = newActualHeight;
            }
            this.Width = newActualWidth;
            this.Height = newActualHeight;

            Screen screen = DeviceUtils.GetScreen(ViewUtils.MainWindowHandlePtr);
            LogManager.Debug("Startup on primary monitor ={0}", screen.Primary.ToString());
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            //center of the screen by working area. Default is roughly.
            this.Left = (screen.WorkingArea.X + (screen.WorkingArea.Width - this.Width * ViewUtils.CurrentDPI / 96) / 2) * 96 / ViewUtils.CurrentDPI;
            this.Top = (screen.WorkingArea.Y + (screen.WorkingArea.Height - this.Height * ViewUtils.CurrentDPI / 96) / 2) * 96 / ViewUtils.CurrentDPI;
            LogManager.Debug("exit setWindowBounds");
        }

        /// <summary>
        /// Builds the tray icon with an Open item, a separator and an Exit item, then the helper
        /// windows. contentWindow must come first because the close-caption and notification
        /// windows attach to it.
        /// </summary>
        private void createHiddenWidgets()
        {
            m_notifyIcon = new NotifyIcon();
            m_notifyIcon.Text = "RealPresence Desktop";
            // The icon path is relative, so it resolves against the process's current directory.
            m_notifyIcon.Icon = new System.Drawing.Icon("./Resources/Icons/rpd_icon.ico");
            m_notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(m_notifyIcon_MouseClick);

            string contentOpen = StringUtils.GetString("RPD_CONTEXTMENU_OPEN");
            string contentExit = StringUtils.GetString("RPD_CONTEXTMENU_EXIT");
            System.Windows.Forms.MenuItem[] childen = new System.Windows.Forms.MenuItem[] { new System.Windows.Forms.MenuItem(contentOpen, onOpenBtnClick), new System.Windows.Forms.MenuItem("-"), new System.Windows.Forms.MenuItem(contentExit, onExitBtnClick) };
            System.Windows.Forms.ContextMenu meun = new System.Windows.Forms.ContextMenu(childen);
            m_notifyIcon.ContextMenu = meun;
            initContentWindow();
            initCloseCaptionWindow();
            initNotificationWindow();
        }

        /// <summary>
        /// Each toolbar is created only while its field is null, so repeat calls reuse it. The
        /// content-only and call-command adjustments below run on every call.
        /// </summary>
        private void createTalkingToolbar()
        {
            if (this.sideViewToolbar == null)
            {
                LogManager.Debug("Performance detect------enter create sideview tool bar, should do just one time");
                this.sideViewToolbar = new SideBarInCall.SideViewToolbar();
                this.siderBar.sideBarInCallView.rootGrid.Children.Add(this.sideViewToolbar);
                Grid.SetColumn(this.sideViewToolbar, 1);
            }

            if (this.talkingtoolbar == null)
            {
                LogManager.Debug("Performance detect------enter createTalkingToolbar, should do just one time");
                this.talkingtoolbar = new TalkingViewToolbar();
                
                this.talkingtoolbar.VerticalAlignment = VerticalAlignment.Stretch;
                this.talkingtoolbar.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                // Removing the handler before adding it keeps a single subscription.
                this.talkingtoolbar.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(talkingtoolbar_IsVisibleChanged);
                this.talkingtoolbar.IsVisibleChanged += new DependencyPropertyChangedEventHandler(talkingtoolbar_IsVisibleChanged);

                // During an incoming call the toolbar content starts hidden.
                this.talkingtoolbar.ViewModel.UIVisibility = this._isIncomingCall ? Visibility.Hidden : Visibility.Visible;

                //FB179525-Default theme supports any resolution lower than 1920x1080 to fit 
                this.talkingtoolbar.Height = TALKINGTOOLBAR_HEIGHT;
                // Row 2 across both columns puts the toolbar under the video, the area
                // AdjustVideoPosition keeps clear.
                Grid.SetRow(this.talkingtoolbar, 2);
                Grid.SetColumnSpan(this.talkingtoolbar, 2);
                this.rootLayoutGrid.Children.Add(this.talkingtoolbar);
            }

            // A content-only call hides the statistics, local view, video mute, mic mute and
            // volume controls, and centers the hangup button across six columns.
            if (App.IsContentOnlyRpwsCall())
            {
                talkingtoolbar.statisticsButton.Visibility = System.Windows.Visibility.Collapsed;
                talkingtoolbar.localviewHide.Visibility = System.Windows.Visibility.Collapsed;
                talkingtoolbar.videoMute.Visibility = System.Windows.Visibility.Collapsed;
                talkingtoolbar.micMuteGrid.Visibility = System.Windows.Visibility.Collapsed;
                talkingtoolbar.volumeSlider.Visibility = System.Windows.Visibility.Collapsed;
                talkingtoolbar.volumeTuner.Visibility = System.Windows.Visibility.Collapsed;
                talkingtoolbar.ViewModel.UIVisibility = Visibility.Visible;

                Grid.SetColumn(talkingtoolbar.hangupButton, 0);
                Grid.SetColumnSpan(talkingtoolbar.hangupButton, 6);
                talkingtoolbar.hangupButton.Width = 64;
                talkingtoolbar.hangupButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                talkingtoolbar.duringTime.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                talkingtoolbar.duringTime.Margin = new Thickness(10, 0, 0, 0);
            }

            // With a call command, the mic mute state follows MuteOnEntry, the status selector is
            // hidden and the same mute state is sent through the HID handler.
            if (App.CallCommand != null)
            {
                LogManager.Debug("createTalkingToolbar set IsMicMute: {0}", App.CallCommand.MuteOnEntry);
                talkingtoolbar.ViewModel.IsMicMute = App.CallCommand.MuteOnEntry;
                this.siderBar.MainPanel.ViewModel.MyStatusVisibility = System.Windows.Visibility.Collapsed;
                //send mute status to RPWS
                HIDHandler.GetInstance().hidRecvMsgFromRPWSMuteStatus(App.CallCommand.MuteOnEntry);
            }
        }

        /// <summary>
        /// Resizes a non-maximized window when the toolbar's visibility changes, so the video area
        /// keeps its size. E.g. with a 60-unit toolbar, a height of 700 becomes 760 when it
        /// appears. When it disappears the height shrinks by the same amount but never below
        /// MinHeight. The width is then recalculated from the sidebar's visibility.
        /// </summary>
        private void talkingtoolbar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (talkingtoolbar.Visibility == Visibility.Visible)
            {
                if (this.WindowState != WindowState.Maximized)
                {
                    var windowBorder = ViewUtils.WindowBorderThickness();
                    if (!(bool)e.OldValue && (bool)e.NewValue)
                    {
                        this.Height = this.ActualHeight + TALKINGTOOLBAR_HEIGHT;
                    }
                    else if ((bool)e.OldValue && !(bool)e.NewValue)
                    {
                        this.Height = this.ActualHeight - TALKINGTOOLBAR_HEIGHT;
                        if (this.Height < this.MinHeight)
                        {
                            this.Height = this.MinHeight;
                        }
                    }
                    this.Width = this.CalculateWindowWith(this.siderBar.Visibility == Visibility.Visible);
                }
            }
            else
            {
                if (this.WindowState != WindowState.Maximized)
                {
                    var windowBorder = ViewUtils.WindowBorderThickness();
                    this.Height = this.ActualHeight - TALKINGTOOLBAR_HEIGHT;
                    if (this.Height < this.MinHeight)
                    {
                        this.Height = this.MinHeight;
                    }
                    this.Width = this.CalculateWindowWith(this.siderBar.Visibility == Visibility.Visible);
                }
            }
        }

        private void initContentWindow()
        {
            // The content window is black, stays out of the taskbar and is placed manually.
            this.contentWindow = new Window();
            this.contentWindow.ShowInTaskbar = false;
            this.contentWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            this.contentWindow.WindowState = System.Windows.WindowState.Minimized;
            this.contentWindow.Background = Brushes.Black;
            // Calling Show and then Hide creates the window's native handle without leaving it on
            // screen.
            this.contentWindow.Show();
            this.contentWindow.Hide();

            this.contentWindow.Name = "contentWindow";
        }

        /// <summary>
        /// The close-caption window is owned by this window, stays on top and attaches to
        /// contentWindow, so contentWindow must already exist.
        /// </summary>
        private void initCloseCaptionWindow()
        {
            this.closeCaptionWindow = new RealPresenceDesktop.View.CloseCaption.CloseCaptionWindow(this, this.videoGridCell);
            this.closeCaptionWindow.SetAttchWindowBase(this.contentWindow);
            this.closeCaptionWindow.Owner = this;
            this.closeCaptionWindow.Topmost = true;
            this.closeCaptionWindow.Margin = new Thickness(20);
        }

        /// <summary>
        /// Built like the close-caption window, with its data context taken from the shared content
        /// notification view model.
        /// </summary>
        private void initNotificationWindow()
        {
            notificationWindow = new NotificationWindow(this, this.videoGridCell);
            notificationWindow.SetAttchWindowBase(this.contentWindow);
            notificationWindow.Owner = this;
            notificationWindow.Topmost = true;
            notificationWindow.Margin = new Thickness(20);
            notificationWindow.DataContext = ContentNotificationViewModel.GetContentNotificationViewModel();
        }

        public void ShowNotificationWindow()
        {
            notificationWindow.ShowNotification(true);
        }

        public void HideNotificationWindow()
        {
            notificationWindow.ShowNotification(false);
        }

        /// <summary>
        /// Chooses the first view from ENTRANCE_MODE: "1" is login, "2" licence and "3" cloud
        /// sign-in. With any other value, CMA enabled, complete saved sign-in info and a connected
        /// server, CMA_SIGN_IN_MODE picks the view and ENTRANCE_MODE is written back. Otherwise the
        /// entrance view is shown.
        /// </summary>
        private void createEntranceView()
        {
            // Trimming lets a value stored with surrounding spaces still match a mode.
            string entranceMode = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENTRANCE_MODE).Trim();
            if (entranceMode == "1")
            {
                this.createLoginView();
            }
            else if (entranceMode == "2")
            {
                this.createLicenceView();
            }
            else if (entranceMode == "3")
            {
                this.createCloudSignInView();
            }
            else if (bool.Parse(ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENABLE_CMA)) &&
                ModuleContext.Instance.CmaSigninAssistant.IsSigninInfoCompleted(ModuleContext.Instance.CmaSigninAssistant.CurrentSavedSigninInfo) &&
                ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == Model.ServerConnectionManage.ServerConnectionStatus.Connected)
            {
                CMASignInMode cmaSignInMode = CMASignInMode.Enterprise;
                // When CMA_SIGN_IN_MODE does not parse, Enterprise is used.
                if (!Enum.TryParse(ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.CMA_SIGN_IN_MODE), out cmaSignInMode))
                {
                    cmaSignInMode = CMASignInMode.Enterprise;
                }
                // A sign-in mode other than Enterprise or RPCloud shows no view here.
                if (cmaSignInMode == CMASignInMode.Enterprise)
                {
                    ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.ENTRANCE_MODE).ChangeValueAndNotify("1");
                    createLoginView();
                }
                else if (cmaSignInMode == CMASignInMode.RPCloud)
                {
                    ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.ENTRANCE_MODE).ChangeValueAndNotify("3");
                    createCloudSignInView();
                }
            }
            else
            {
                entranceView.ShowPanel();
            }

            // Whichever view was chosen, the layout is rearranged. uniformGrid moves from the
            // right dock panel into the left one, docked right, and the first two existing
            // children are put back docked left. The left panel must hold at least two children,
            // and any beyond the second are dropped by Clear.
            this.rightDockPanel.Children.Remove(this.uniformGrid);
            UIElement contentArea = this.leftDockPanel.Children[0];
            UIElement callLogView = this.leftDockPanel.Children[1];
            this.leftDockPanel.Children.Clear();

            this.leftDockPanel.Children.Add(this.uniformGrid);
            DockPanel.SetDock(this.uniformGrid, Dock.Right);
            this.leftDockPanel.Children.Add(contentArea);
            DockPanel.SetDock(contentArea, Dock.Left);
            this.leftDockPanel.Children.Add(callLogView);
            DockPanel.SetDock(callLogView, Dock.Left);

            // Column 1 of the title bar is collapsed to zero width.
            this.titleBar.ColumnDefinitions[1].Width = new GridLength(0);
        }

        /// <summary>
        /// Shows the sign-in view unless CMA is enabled, the saved sign-in info is complete and the
        /// server is connected. In that case it goes straight to scenario selection with the nav
        /// bar.
        /// </summary>
        public void createLoginView()
        {
            if (!bool.Parse(ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENABLE_CMA)) ||
                !ModuleContext.Instance.CmaSigninAssistant.IsSigninInfoCompleted(ModuleContext.Instance.CmaSigninAssistant.CurrentSavedSigninInfo) ||
                ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status != Model.ServerConnectionManage.ServerConnectionStatus.Connected)
            {
                signInView.showSignInViewAndDeactiveDialpad();
            }
            else
            {
                // CentralPanel is cleared only when the entrance view holds it, so any other panel
                // stays.
                if (this.CentralPanel == this.entranceView)
                    this.CentralPanel = null;
                // Signed in already: on to the choice between calling and pairing.
                selectScenarioView.ShowPanel();
                ViewUtils.ShowNavBar(true, false);
            }
        }

        /// <summary>
        /// Launches the licence view and shows local video only when no central panel covers the
        /// video area.
        /// </summary>
        public void createLicenceView()
        {
            LogManager.DebugMethodEnter();
            if (!bool.Parse(ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENABLE_CMA)))
            {
                LogManager.Warn("Unexpected CMA enabled!!!");
                ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.ENABLE_CMA).ChangeValueAndNotify("False");
            }
            LogManager.Debug("WpfWindow::createLicenceView CMA disabled, launch license view.");
            ViewUtils.LaunchLicenceView();
            if (this.CentralPanel == null)
            {
                DeviceUtils.ShowLocalVideo();
            }
            LogManager.DebugMethodExit();
        }

        /// <summary>
        /// Uses the same three checks as createLoginView, but the fallback is the cloud sign-in
        /// view.
        /// </summary>
        public void createCloudSignInView()
        {
            if (!bool.Parse(ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENABLE_CMA)) ||
                !ModuleContext.Instance.CmaSigninAssistant.IsSigninInfoCompleted(ModuleContext.Instance.CmaSigninAssistant.CurrentSavedSigninInfo) ||
                ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status != Model.ServerConnectionManage.ServerConnectionStatus.Connected)
            {
                cloudSignInView.ShowViewAndDeactiveDialpad();
            }
            else
            {
                if (this.CentralPanel == this.entranceView)
                    this.CentralPanel = null;
                // Signed in already: on to the choice between calling and pairing.
                selectScenarioView.ShowPanel();
                ViewUtils.ShowNavBar(true, false);
            }
        }
        #endregion
        
    }

}
