/*
 * Runs the tabbed side panel of the main window. Each tab button goes through button_Clicked,
 * which picks the panel, creates it on first use and adds it to tabBody, hands it to
 * setVisiblePanel so only that panel is visible, and sets one matching focus flag in the view
 * model through ChangeButtonFocus. Room device events, CCE pair status changes, the PPCIP
 * preference, the calendar button's visibility and the view model's redirect request all call
 * button_Clicked to switch tabs. Room device connect and disconnect also save and restore the
 * XMPP-connected flag and the user's presence, using _IsXMPPConnectedBackUp, statusNeedReset and
 * MyOldStatus. Handlers are attached on Loaded and detached first, so a repeated Loaded does not
 * stack duplicates.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.XMPP;
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.ViewModel.PPCIP;
using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.View.Setting;
using RealPresenceDesktop.Model;
using RealPresenceDesktop.View.PPCIP;
using RealPresenceDesktop.View.Calendar;
using RealPresenceDesktop.View.CCE;
using RealPresenceDesktop.Model.Preference;

namespace RealPresenceDesktop.View
{
    /// <summary>
    /// DialPadView.xaml 的交互逻辑
    /// </summary>
    public partial class DialPadView : UserControl
    {
        /// <summary>
        /// One row of stateComboBox, holding a contact status and a visibility. StatusString turns
        /// the status into display text.
        /// </summary>
        private class StatusComboboxItem
        {
            private System.Windows.Visibility visibility;
            private Utilities.ContactStatus status;

            public System.Windows.Visibility Visibility
            {
                get { return visibility; }
                set { visibility = value; }
            }

            public Utilities.ContactStatus Status
            {
                get { return status; }
                set { status = value; }
            }

            /// <summary>
            /// Available, Away and Busy map to localized strings through StringUtils.GetString.
            /// Offline, or any other status, falls through to an empty string.
            /// </summary>
            public string StatusString
            {
                get
                {
                    if (Status == Utilities.ContactStatus.Available)
                    {
                        return StringUtils.GetString("RPD_CHAT_STATUS_AVAILABLE");
                    }
                    else if (Status == Utilities.ContactStatus.Away)
                    {
                        return StringUtils.GetString("RPD_CHAT_STATUS_AWAY");
                    }
                    else if (Status == Utilities.ContactStatus.Busy)
                    {
                        return StringUtils.GetString("RPD_CHAT_STATUS_BUSY");
                    }
                    else
                    {
                        return "";
                    }
                }
            }
        }

        /// <summary>
        /// Holds ViewModel.IsXMPPConnected as it was when a room device connected in RoomControl
        /// mode. On disconnect it is written back once and then reset to false, so a later
        /// disconnect does not restore it again.
        /// </summary>
        private bool _IsXMPPConnectedBackUp = false;

        /// <summary>
        /// The tab panels stay null until their tab is first opened. setVisiblePanel skips any
        /// panel that is still null.
        /// </summary>
        public RecentsPanel recents = null;
        public RecentsDetailsPanel recentsDetailView = null;
        public ContactsDetailView ldapContactsDetailView = null;
        public AddContactView addContactView = null;
        public EditContactView editContactView = null;
        public PPCIPMainPanel ppcipMainView = null;
        public PPCIPBackground ppcipBackground = null;
        public MeetingManagementPanel meetingManagementPanel = null;
        public ChatView chatView = null;
        public ChatInputView chatInputView = null;
        public ChatSelectView chatSelectView = null;

        /// <summary>
        /// Set to true when a room device connects while XMPP is connected and presence is switched
        /// to in-call. On disconnect, if XMPP is still connected, presence is restored from
        /// MyOldStatus and this flag is cleared.
        /// </summary>
        private bool statusNeedReset = false;
        private ISmartPairingUIManager smartPairingUIMgr = SmartPairingUIManager.SharedInstance();

        /// <summary>
        /// Read once when the view is constructed. The handlers pass its Value to bool.Parse, so
        /// the stored text must be "True" or "False" in any letter case, otherwise FormatException
        /// is thrown.
        /// </summary>
        private PreferenceItem enablePPCIPItem = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.ENABLE_PPCIP);

        public CalendarPanel calendarPanel = null;
        public CCEPairPanel ccePairPanel = null;
        public CCEBackground cceMainBackground = null;

        /// <summary>
        /// The Button last passed to button_Clicked, set to _dialBtn on Loaded. button_Clicked
        /// reads it before replacing it to notice when the user leaves the recents tab. It is null
        /// when the sender was not a Button.
        /// </summary>
        public Button activeBtn = null;
        private LDAPView _ldapView = null;
        /// <summary>
        /// Created in doBinding and also set as DataContext, so the ViewModel property and the
        /// DataContext casts in ResponseForPaired and ResponseForUnpaired refer to the same object.
        /// </summary>
        private DialPadViewViewModel _viewmodel = null;

        /// <summary>
        /// InitializeComponent must run first because the next steps use XAML-named elements such
        /// as stateComboBox. doBinding creates the view model before the Loaded handler reads
        /// ViewModel. doInit subscribes once for the control's lifetime, while registerEvents runs
        /// again on each Loaded.
        /// </summary>
        public DialPadView()
        {
            InitializeComponent();
            initializeStatusComboBox();
            doBinding();

            this.Loaded += new RoutedEventHandler(DialPadView_Loaded);
            doInit();
        }

        /// <summary>
        /// Builds four rows in the order Offline, Available, Busy, Away. Only Offline gets
        /// Visibility.Collapsed; the other three are Visible.
        /// </summary>
        private void initializeStatusComboBox()
        {
            List<StatusComboboxItem> items = new List<StatusComboboxItem>();
            StatusComboboxItem item;

            item = new StatusComboboxItem();
            item.Visibility = System.Windows.Visibility.Collapsed;
            item.Status = Utilities.ContactStatus.Offline;
            items.Add(item);

            item = new StatusComboboxItem();
            item.Visibility = System.Windows.Visibility.Visible;
            item.Status = Utilities.ContactStatus.Available;
            items.Add(item);

            item = new StatusComboboxItem();
            item.Visibility = System.Windows.Visibility.Visible;
            item.Status = Utilities.ContactStatus.Busy;
            items.Add(item);

            item = new StatusComboboxItem();
            item.Visibility = System.Windows.Visibility.Visible;
            item.Status = Utilities.ContactStatus.Away;
            items.Add(item);

            stateComboBox.ItemsSource = items;
        }

        private void doBinding()
        {
            DialPadViewViewModel viewmodel = new DialPadViewViewModel();
            this.DataContext = viewmodel;
            _viewmodel = viewmodel;
            // The redirect request is handled asynchronously on the dispatcher by
            // _viewmodel_NeedRedirectToDialPadPanel.
            _viewmodel.NeedRedirectToDialPadPanel += _viewmodel_NeedRedirectToDialPadPanel;
        }
        /// <summary>
        /// The CCE pair-status subscription is not in registerEvents, so it is never detached. Its
        /// responses move onto the UI thread with Dispatcher.Invoke.
        /// </summary>
        private void doInit()
        {
            ModuleContext.Instance.CCEManager.CCEPairStatusChanged += CCEManager_CCEPairStatusChanged;

        }

        public void EnableCloudFeature()
        {
            _meetingBtn.Visibility = Visibility.Visible; 
        }

        /// <summary>
        /// Sets every known panel to Visible if it is the argument and to Hidden otherwise. Hidden
        /// elements still take part in layout. dialpadPanel comes from XAML and is not
        /// null-checked.
        /// </summary>
        public void setVisiblePanel(UIElement panel)
        {
            LogManager.Debug("DialPadView::setVisiblePanel enter");

            dialpadPanel.Visibility = dialpadPanel == panel ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            if (recents != null) recents.Visibility = recents == panel ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            // Reading the ldapView property creates the LDAP view and its three companion views on
            // first access. This null check therefore builds them the first time setVisiblePanel
            // runs, and it is never false.
            if (ldapView != null) ldapView.Visibility = ldapView == panel ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            if (ppcipMainView != null) ppcipMainView.Visibility = ppcipMainView == panel ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            if (meetingManagementPanel != null) meetingManagementPanel.Visibility = meetingManagementPanel == panel ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            if (recentsDetailView != null) recentsDetailView.Visibility = recentsDetailView == panel ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            if (ldapContactsDetailView != null) ldapContactsDetailView.Visibility = ldapContactsDetailView == panel ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            if (addContactView != null) addContactView.Visibility = addContactView == panel ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            if (editContactView != null) editContactView.Visibility = editContactView == panel ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            if (chatView != null) chatView.Visibility = chatView == panel ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            if (chatInputView != null) chatInputView.Visibility = chatInputView == panel ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            if (chatSelectView != null) chatSelectView.Visibility = chatSelectView == panel ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            if (calendarPanel != null)
            {
                calendarPanel.Visibility = calendarPanel == panel ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }

            if (ccePairPanel != null)
            {
                ccePairPanel.Visibility = ccePairPanel == panel ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }

            // After visibility is set, only the dial pad and LDAP panels are reset, with this view
            // passed in; recents, PPCIP and chat only log. Any other argument logs a warning, but
            // the visibility is already applied. For example, passing null hides every panel and
            // then warns.
            if (panel == dialpadPanel)
            {
                dialpadPanel.ResetDialPadPanel(this);
                LogManager.Debug("show dialpad panel");
            }
            else if (panel == recents)
            {
                LogManager.Debug("show recents panel");
            }
            else if (panel == ppcipMainView)
            {
                LogManager.Debug("show ppcip panel");
            }
            else if (panel == ldapView)
            {
                ldapView.ResetLdapPanel(this);
                LogManager.Debug("show ldap panel");
            }
            else if (panel == chatView)
            {
                LogManager.Debug("show chat panel");
            }

            else
            {
                LogManager.Warn("unknown panel specified.");
            }

            LogManager.Debug("DialPadView::setVisiblePanel exit");
        }

        /// <summary>
        /// Handlers are registered here rather than in the constructor, so they are attached each
        /// time the control is loaded. Creating the calendar panel now, hidden, means
        /// ResponseForPaired can use calendarPanel without first opening that tab.
        /// </summary>
        private void DialPadView_Loaded(object sender, RoutedEventArgs e)
        {
            registerEvents();
            this.Visibility = Visibility.Visible;
            activeBtn = _dialBtn;
            ViewModel.Dialpad_Focus = true;
            // A tablet-mode registry flag of exactly 1 disables the compact button. Any other
            // value leaves it as the XAML sets it.
            if (RegEditUtils.GetTabletModeFlagInRegistry() == 1)
               compactButton.IsEnabled=false;
            InitializeCaledarPanel();
        }
        /// <summary>
        /// Detaches every handler that registerEvents attaches. Removing a delegate that is not
        /// subscribed does nothing, so calling this before the first registration is harmless.
        /// Delegates built with new compare equal when they share target and method, so these
        /// removals match the earlier additions.
        /// </summary>
        private void unregisterEvents()
        {
            leftButton.MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(left_MouseLeftButtonUp);
            leftButton.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(button_MouseLeftButtonDown);
            leftButton.MouseEnter -= new System.Windows.Input.MouseEventHandler(statusButton_MouseEnter);
            leftButton.MouseLeave -= new System.Windows.Input.MouseEventHandler(statusButton_MouseLeave);
            ViewUtils.WPFWindow().ViewModel.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ViewModel_PropertyChanged);
            smartPairingUIMgr.RoomDeviceCallStatusChanged -= smartPairingUIMgr_RoomDeviceCallStatusChanged;
            smartPairingUIMgr.RoomDeviceConnected -= smartPairingUIMgr_RoomDeviceConnected;
            smartPairingUIMgr.RoomDeviceDisconnected -= smartPairingUIMgr_RoomDeviceDisconnected;
            enablePPCIPItem.PreferenceItemChanged -= enablePPCIPItem_PreferenceItemChanged;
            _calendarBtn.IsVisibleChanged -= _calendarBtn_IsVisibleChanged;
        }
        /// <summary>
        /// Detaches before attaching, so a second Loaded leaves each handler subscribed exactly
        /// once instead of twice.
        /// </summary>
        private void registerEvents()
        {
            unregisterEvents();
            leftButton.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(left_MouseLeftButtonUp);
            leftButton.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(button_MouseLeftButtonDown);
            leftButton.MouseEnter += new System.Windows.Input.MouseEventHandler(statusButton_MouseEnter);
            leftButton.MouseLeave += new System.Windows.Input.MouseEventHandler(statusButton_MouseLeave);
            ViewUtils.WPFWindow().ViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ViewModel_PropertyChanged);
            smartPairingUIMgr.RoomDeviceConnected += smartPairingUIMgr_RoomDeviceConnected;
            smartPairingUIMgr.RoomDeviceDisconnected += smartPairingUIMgr_RoomDeviceDisconnected;
            smartPairingUIMgr.RoomDeviceCallStatusChanged += smartPairingUIMgr_RoomDeviceCallStatusChanged;
            enablePPCIPItem.PreferenceItemChanged += enablePPCIPItem_PreferenceItemChanged;
            _calendarBtn.IsVisibleChanged += _calendarBtn_IsVisibleChanged;
        }

        /// <summary>
        /// OldValue and NewValue hold boxed bools; ToString and bool.Parse turn them back into
        /// bool. Only a true-to-false change while the calendar tab has focus acts, moving to the
        /// dial pad so no tab stays active for a hidden button.
        /// </summary>
        private void _calendarBtn_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (bool.Parse(e.OldValue.ToString()) && (!bool.Parse(e.NewValue.ToString())))
            {
                if (this.ViewModel.Calendar_Focus)
                {
                    button_Clicked(_dialBtn, new RoutedEventArgs());
                }
            }
        }

        /// <summary>
        /// When the PPCIP preference is turned off, the view switches to the CCE tab, or to the
        /// dial pad if CCE is not enabled. The value is
        /// read from the preference item, not from the event args.
        /// </summary>
        void enablePPCIPItem_PreferenceItemChanged(object sender, Model.Preference.PreferenceValueChangedEventArgs e)
        {
            // Turning the preference on does nothing here; the current tab is kept.
            if (!bool.Parse(enablePPCIPItem.Value))
            {
                button_Clicked(ModuleContext.Instance.CCEManager.IsCCEEnable() ? _cceBtn : _dialBtn, new RoutedEventArgs());
            }
        }
        /// <summary>
        /// Dispatcher.Invoke blocks the raising thread until the UI work is done. Only Disconnected
        /// acts: if the room device itself is still connected, MainPanel is shown in the sidebar
        /// and the dial pad tab is opened. Disconnecting and Connected are ignored, and any other
        /// value is logged as a warning.
        /// </summary>
        void smartPairingUIMgr_RoomDeviceCallStatusChanged(object sender, RoomDeviceCallStatusChangedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                RoomDeviceCallStatus status = e.Status;
                switch (status)
                {
                    case RoomDeviceCallStatus.Disconnecting:
                    {
                        break;
                    }
                    case RoomDeviceCallStatus.Connected:
                    {
                        break;
                    }
                    case RoomDeviceCallStatus.Disconnected:
                    {
                        if (smartPairingUIMgr.SmartPairingManager.RoomControl.CurrentConnectionStatus == RoomDeviceConnectionStatus.Connected)
                        {
                            ViewUtils.ShowPanelInSideBar("MainPanel", true);
                            button_Clicked(_dialBtn, new RoutedEventArgs());
                        }
                        break;
                    }
                    default:
                    {
                        LogManager.Warn("unknown call status: " + status);
                        break;
                    }
                }
            }));
        }
        /// <summary>
        /// In RoomControl mode the UI thread puts back the backed-up XMPP flag and switches to the
        /// PPCIP panel. Focus flags are set by hand, so Calendar_Focus and CCE_Focus keep their
        /// previous values. The steps after the mode check run in every mode.
        /// </summary>
        void smartPairingUIMgr_RoomDeviceDisconnected(object sender, EventArgs e)
        {

            if (this.smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.RoomControl)
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    if (_IsXMPPConnectedBackUp)
                    {
                        ViewModel.IsXMPPConnected = true;
                        _IsXMPPConnectedBackUp = false;
                    }

                    setVisiblePanel(this.ppcipMainView);
                    ViewModel.Dialpad_Focus = false;
                    ViewModel.Contact_Focus = false;
                    ViewModel.Recent_Focus = false;
                    ViewModel.PPCIP_Focus = true;
                    ViewModel.Chat_Focus = false;
                    ViewModel.PPCIPSettingEnable = true;
                    // PPCIPSettingEnable ends up as the parsed preference value. When that value
                    // is false, the dial pad tab is opened instead of PPCIP.
                    ViewModel.PPCIPSettingEnable = bool.Parse(enablePPCIPItem.Value);

                    if (!ViewModel.PPCIPSettingEnable)
                    {
                        button_Clicked(_dialBtn, new RoutedEventArgs());
                    }
                }));
            }
            compactStatusGrid.Visibility = System.Windows.Visibility.Visible;
            // The status selector is shown again only when the trimmed ENTRANCE_MODE preference is
            // exactly "1". For example, " 1 " qualifies but "0" does not.
            if (ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENTRANCE_MODE).Trim() == "1")
            {
                ViewModel.MyStatusVisibility = System.Windows.Visibility.Visible;
            }
            
            // Presence is put back only if a connect saved it and XMPP is still connected. For
            // example, if the status was Away before connecting and became Busy during the call,
            // Away is sent to the server and shown again.
            if (statusNeedReset && ModuleContext.Instance.XMPPManager.IsConnected)
            {
                ModuleContext.Instance.XMPPManager.ChangePresence((BuddyStatus)(ViewModel.MyOldStatus));
                ViewModel.MyStatus = ViewModel.MyOldStatus;
                statusNeedReset = false;
            }
        }

        /// <summary>
        /// In RoomControl mode the UI thread shows the dial pad, saves and then clears the
        /// XMPP-connected flag, and disables the PPCIP setting. The camera stop and the status
        /// changes after the mode check run in every mode.
        /// </summary>
        void smartPairingUIMgr_RoomDeviceConnected(object sender, EventArgs e)
        {
            if (this.smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.RoomControl)
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    setVisiblePanel(this.dialpadPanel);
                    ChangeButtonFocus(DialPadButtonType.DialButton);
                    _IsXMPPConnectedBackUp = ViewModel.IsXMPPConnected;
                    ViewModel.IsXMPPConnected = false;
                    ViewModel.PPCIPSettingEnable = false;


                }));



            }

            DeviceUtils.StopCamera();
            compactStatusGrid.Visibility = System.Windows.Visibility.Collapsed;
            ViewModel.MyStatusVisibility = System.Windows.Visibility.Collapsed;
            if (ModuleContext.Instance.XMPPManager.IsConnected)
            {
                statusNeedReset = true;
                ModuleContext.Instance.XMPPManager.SetInACallPresence();
                Utilities.ContactStatus contactStatus = Utilities.ContactStatus.Busy;
                // The old status must be saved before MyStatus is overwritten, or Busy would be
                // stored instead. A second connect before any disconnect stores Busy as
                // MyOldStatus.
                ViewModel.MyOldStatus = ViewModel.MyStatus;
                ViewModel.MyStatus = contactStatus;
            }
        }

        /// <summary>
        /// Runs asynchronously through BeginInvoke. It switches to the dial pad only when no room
        /// device is connected and a different tab, or none, is active.
        /// </summary>
        void _viewmodel_NeedRedirectToDialPadPanel(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Connected)
                {
                    if (activeBtn == null || activeBtn != _dialBtn)
                    { button_Clicked(this._dialBtn, new RoutedEventArgs()); }
                }
            }), null);
        }

        /// <summary>
        /// Resets the button image, leaves compact mode and shows the server connection panel. That
        /// panel is created once, collapsed and centred in the window's video grid cell, and stored
        /// on the window so later clicks reuse it.
        /// </summary>
        private void left_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LogManager.Debug("DialPadView::left_MouseLeftButtonUp - Enter...");

            ViewModel.LeftButtonImageIndex = 0;
            if (ViewUtils.WPFWindow().IsCompact) ViewUtils.WPFWindow().UnCompactWPFWindow();

            WPFWindow window = ViewUtils.WPFWindow();
            if (window.serverConnectionInfoPanel == null)
            {
                ServerConnectionInformationPanel serverConnectionInfoPanel = new ServerConnectionInformationPanel();
                serverConnectionInfoPanel.Visibility = Visibility.Collapsed;
                serverConnectionInfoPanel.HorizontalAlignment = HorizontalAlignment.Center;
                serverConnectionInfoPanel.VerticalAlignment = VerticalAlignment.Center;
                window.videoGridCell.Children.Add(serverConnectionInfoPanel);
                window.serverConnectionInfoPanel = serverConnectionInfoPanel;
            }
            if (ppcipBackground != null)
            {
                if (this.smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Connected)
                {
                    ppcipBackground.Visibility = Visibility.Hidden;
                }
            }
            // Only while the PPCIP tab has focus is a close handler attached, so the PPCIP
            // background, hidden a few lines above, comes back when the panel closes.
            if (ViewModel.PPCIP_Focus)
            {
                window.serverConnectionInfoPanel.PanelClosed += serverConnectionInfoPanel_PanelClosed;
            }
            window.serverConnectionInfoPanel.ShowPanel();
            LogManager.Debug("DialPadView::left_MouseLeftButtonUp - Exit...");
        }

        /// <summary>
        /// Unsubscribes itself first, so each attachment fires once. window.ppcipBackground is the
        /// same object that button_Clicked assigns to this.ppcipBackground.
        /// </summary>
        private void serverConnectionInfoPanel_PanelClosed(ServerConnectionInformationPanel obj)
        {
            obj.PanelClosed -= serverConnectionInfoPanel_PanelClosed;
            WPFWindow window = ViewUtils.WPFWindow();
            if (window.ppcipBackground != null)
            {
                window.ppcipBackground.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The button is disabled while the window toggles compact mode and re-enabled afterwards.
        /// IsWindowCompact is set to the opposite of the window's IsCompact after the toggle; for
        /// example, a window that is now compact gives false.
        /// </summary>
        private void compactButton_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("DialPadView::compactButton_Click - Enter...");

            Button button = sender as Button;
            button.IsEnabled = false;
            if (ViewUtils.WPFWindow() != null) ViewUtils.WPFWindow().CompactButtonClick();
            ViewModel.IsWindowCompact = !ViewUtils.WPFWindow().IsCompact;


            LogManager.Debug("DialPadView::compactButton_Click - Exit...");

            button.IsEnabled = true;
        }

        /// <summary>
        /// Leaves compact mode first, then finds the element named "settingPanel" in the main
        /// window and shows it.
        /// </summary>
        private void rightButton_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Debug("DialPadView::rightButton_Click - Enter...");
            if (ViewUtils.WPFWindow().IsCompact) ViewUtils.WPFWindow().UnCompactWPFWindow();
            WPFWindow window = ViewUtils.WPFWindow();
            SettingPanel settings = (SettingPanel)window.FindName("settingPanel");
            settings.ShowPanel();
            LogManager.Debug("DialPadView::rightButton_Click - Exit...");
        }

        /// <summary>
        /// The three mouse handlers and the mouse-up handler set LeftButtonImageIndex to 2 on
        /// press, 1 on enter, 0 on leave and 0 on release.
        /// </summary>
        private void button_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender == leftButton)
            {
                ViewModel.LeftButtonImageIndex = 2;
            }
        }

        private void statusButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (sender == leftButton)
            {
                ViewModel.LeftButtonImageIndex = 1;
            }
        }

        private void statusButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (sender == leftButton)
            {
                ViewModel.LeftButtonImageIndex = 0;
            }
        }

        /// <summary>
        /// Listens to the main window's view model. While the window has a central panel, this
        /// whole view is disabled. For "ActivityIndicatorVisibility", the value is read from this
        /// view's own view model, not from the sender.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CentralPanel":
                    if (ViewUtils.WPFWindow().CentralPanel == null)
                    {
                        this.IsEnabled = true;
                    }
                    else
                    {
                        this.IsEnabled = false;
                    }
                    break;
                case "ActivityIndicatorVisibility":
                    if (this.ActivityIndicatorVisibility == System.Windows.Visibility.Visible)
                    {
                        startRotation();
                    }
                    else
                    {
                        stopRotation();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds an animation from 0 to 360 degrees that takes 500 ms per turn and repeats
        /// forever, and starts it on a new RotateTransform.
        /// </summary>
        private void startRotation()
        {
            RotateTransform rotateTransform = new RotateTransform();
            double duration = 500;
            RPDDoubleAnimation animation = new RPDDoubleAnimation();
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            animation.From = 0;
            animation.To = 360;
            animation.RepeatBehavior = RepeatBehavior.Forever;
            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, animation);
        }

        private void stopRotation()
        {
        }

        /// <summary>
        /// The single path for changing tabs; code elsewhere calls it with a tab button and new
        /// RoutedEventArgs. The sender is compared by reference to each tab button. Most branches
        /// hide the PPCIP background unless a room device is connected. A sender that matches no
        /// button selects the dial pad panel without changing focus flags.
        /// </summary>
        public void button_Clicked(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            UIElement panel = null;
            if (sender == _dialBtn)
            {
                panel = dialpadPanel;
                ChangeButtonFocus(DialPadButtonType.DialButton);
                if (ppcipBackground != null)
                {
                    if (this.smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Connected)
                    {
                        ppcipBackground.Visibility = Visibility.Hidden;
                    }
                }
            }
            else if (sender == _ldapBtn)
            {
                panel = ldapView;
                if (ppcipBackground != null)
                {
                    if (this.smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Connected)
                    {
                        ppcipBackground.Visibility = Visibility.Hidden;
                    }
                }
                ChangeButtonFocus(DialPadButtonType.ContactButton);
            }
            else if (sender == _recentBtn)
            {
                // Recents and its detail panel are created together on first use. The detail panel
                // starts at 0.3 opacity, and its handler is wired to the recents
                // DetailButtonClicked event.
                if (recents == null)
                {
                    recents = new RecentsPanel();
                    recents.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    recents.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                    tabBody.Children.Add(recents);
                    recentsDetailView = new RecentsDetailsPanel();
                    recentsDetailView.HorizontalAlignment = HorizontalAlignment.Stretch;
                    recentsDetailView.VerticalAlignment = VerticalAlignment.Stretch;
                    recentsDetailView.Opacity = .3;
                    tabBody.Children.Add(recentsDetailView);
                    recents.DetailButtonClicked += recentsDetailView.recentPanel_DetailButtonClicked;
                }
                panel = recents;
                if (ppcipBackground != null)
                {
                    if (this.smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Connected)
                    {
                        ppcipBackground.Visibility = Visibility.Hidden;
                    }
                }
                ChangeButtonFocus(DialPadButtonType.RecentButton);
            }
            else if (sender == _chatBtn)
            {
                // The chat, chat input and chat select views are created together. Only chatView
                // is passed to setVisiblePanel, which hides the other two.
                if(chatView == null)
                {
                    chatView = new ChatView();
                    chatView.HorizontalAlignment = HorizontalAlignment.Stretch;
                    chatView.VerticalAlignment = VerticalAlignment.Stretch;
                    this.tabBody.Children.Add(chatView);
                    this.chatInputView = new ChatInputView();
                    this.chatInputView.HorizontalAlignment = HorizontalAlignment.Stretch;
                    this.chatInputView.VerticalAlignment = VerticalAlignment.Stretch;
                    this.tabBody.Children.Add(chatInputView);
                    this.chatSelectView = new ChatSelectView();
                    this.chatSelectView.HorizontalAlignment = HorizontalAlignment.Stretch;
                    this.chatSelectView.VerticalAlignment = VerticalAlignment.Stretch;
                    this.tabBody.Children.Add(chatSelectView);
                }

                panel = chatView;
                if (ppcipBackground != null)
                {
                    if (this.smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Connected)
                    {
                        ppcipBackground.Visibility = Visibility.Hidden;
                    }
                }
                ChangeButtonFocus(DialPadButtonType.ChatButton);
            }
            else if (sender == _ppcipBtn)
            {
                // The first click creates the main panel in tabBody and the background in the
                // window's video grid cell. It also creates a shared title bar bound to the
                // background's view model, unless the window already has one. InitPPCIP runs on
                // every click. The background is always shown here, whether or not a room device
                // is connected.
                if (this.ppcipMainView == null)
                {
                    this.ppcipMainView = new PPCIPMainPanel();
                    this.ppcipMainView.HorizontalAlignment = HorizontalAlignment.Stretch;
                    this.ppcipMainView.VerticalAlignment = VerticalAlignment.Stretch;
                    this.tabBody.Children.Add(this.ppcipMainView);
                    this.ppcipBackground = new PPCIPBackground();
                    WPFWindow window = ViewUtils.WPFWindow();
                    window.videoGridCell.Children.Add(this.ppcipBackground);
                    window.ppcipBackground = this.ppcipBackground;
                    if (window.ppcipTitleBar == null)
                    {
                        window.ppcipTitleBar = new PPCIPTitleBar();
                        window.ppcipTitleBar.DataContext = this.ppcipBackground.ViewModel;
                        window.ppcipTitleBarGrid.Children.Add(window.ppcipTitleBar);
                    }
                }
                ppcipMainView.ppcipPanel.ViewModel.InitPPCIP();
                panel = this.ppcipMainView;
                panel.Visibility = Visibility.Visible;
                if (this.ppcipBackground != null)
                {
                    this.ppcipBackground.Visibility = Visibility.Visible;
                }
                ChangeButtonFocus(DialPadButtonType.PPCIPButton);
            }
            else if (sender == _meetingBtn)
            {
                // This branch does not call ChangeButtonFocus, so the focus flags keep the values
                // they had before.
                if (this.meetingManagementPanel == null)
                {
                    this.meetingManagementPanel = new MeetingManagementPanel();
                    this.meetingManagementPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
                    this.meetingManagementPanel.VerticalAlignment = VerticalAlignment.Stretch;
                    this.tabBody.Children.Add(meetingManagementPanel);
                }
                panel = this.meetingManagementPanel;
                if (ppcipBackground != null)
                {
                    if (this.smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Connected)
                    {
                        ppcipBackground.Visibility = Visibility.Hidden;
                    }
                }
            }

            else if (sender == _calendarBtn)
            {
                // Usually already created on Loaded; the call does nothing if the panel exists.
                if (this.calendarPanel == null)
                {
                    InitializeCaledarPanel();
                }
                panel = this.calendarPanel;
                ChangeButtonFocus(DialPadButtonType.CalendarButton);
            }
            else if (sender == _cceBtn)
            {
                // When CCE is disabled, panel stays null. activeBtn still becomes _cceBtn, and
                // setVisiblePanel(null) hides every panel and logs a warning.
                if (ModuleContext.Instance.CCEManager.IsCCEEnable())
                {
                    if (this.ccePairPanel == null)
                    {
                        this.ccePairPanel = new CCEPairPanel();
                        this.ccePairPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
                        this.ccePairPanel.VerticalAlignment = VerticalAlignment.Stretch;
                        this.tabBody.Children.Add(this.ccePairPanel);
                        this.cceMainBackground = new CCEBackground();
                        WPFWindow window = ViewUtils.WPFWindow();

                        // WebViewPanel is moved, hidden, into row 0 of the CCE background's
                        // LayoutRoot. A WPF element can have only one logical parent, so it must
                        // not already be the child of another panel.
                        ViewUtils.WebViewPanel.Visibility = Visibility.Hidden;
                        this.cceMainBackground.LayoutRoot.Children.Add(ViewUtils.WebViewPanel);
                        Grid.SetRow(ViewUtils.WebViewPanel, 0);
                        window.videoGridCell.Children.Add(this.cceMainBackground);
                        window.cceBackground = this.cceMainBackground;
                    }

                    panel = this.ccePairPanel;
                    panel.Visibility = Visibility.Visible;
                    if (this.cceMainBackground != null)
                    {
                        this.cceMainBackground.Visibility = Visibility.Visible;
                    }
                    if (this.ppcipBackground != null)
                    {
                        this.ppcipBackground.Visibility = Visibility.Hidden;
                    }
                    ChangeButtonFocus(DialPadButtonType.CCEButton);
                }
            }
            else
            {
                panel = dialpadPanel;
                if (ppcipBackground != null)
                {
                    if (this.smartPairingUIMgr.SmartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Connected)
                    {
                        ppcipBackground.Visibility = Visibility.Hidden;
                    }
                }
            }

            // activeBtn still holds the previous tab here, so this step must come before the
            // assignment below. Leaving or re-clicking recents clears the missed-call count in the
            // view model and the window and updates the taskbar.
            if (activeBtn == _recentBtn)
            {
                ViewModel.IncomingCallMissedCount = 0;
                ViewUtils.WPFWindow()._incomingCallMissedCount = 0;
                ViewUtils.WPFWindow().UpdateMissedCountTaskbarInfo();
            }
            activeBtn = button;

            // When moving to any tab other than CCE, the CCE background is hidden if pairing is
            // UNPAIRED or UNKNOWN. For any other pair status it is hidden only if the CMA server
            // connection is Disconnected, otherwise it is left as it is.
            if (sender != _cceBtn && cceMainBackground != null)
            {
                switch(ModuleContext.Instance.CCEManager.CurrentPairStatus)
                {
                    case Model.CCE.CCE_PAIR_STATUS.UNPAIRED:
                    case Model.CCE.CCE_PAIR_STATUS.UNKNOWN:
                        cceMainBackground.Visibility = Visibility.Hidden;
                        break;
                    default:
                        if (ModuleContext.Instance.CMAConnectionManager.CMAServerConnectionStatus.Status == Model.ServerConnectionManage.ServerConnectionStatus.Disconnected)
                        {
                            cceMainBackground.Visibility = Visibility.Hidden;
                        }
                        break;
                }
            }

            setVisiblePanel(panel);

            // Runs on every tab switch, even when returning to chat. The chat manager's input-view
            // flag and the chat partner JID are cleared each time.
            this.ViewModel.DealWithSmartPairingLogic();
            ModuleContext.Instance.ChatManager.IsInChatInputView = false;
            ModuleContext.Instance.ChatManager.ChatorJID = string.Empty;

            // Both flags are recomputed from the new activeBtn, so at most one of them is true.
            this.ViewModel.IsInChatView = (activeBtn == this._chatBtn);
            this.ViewModel.IsInCCEView = (activeBtn == this._cceBtn);
        }

        /// <summary>
        /// Expects the clicked DockPanel's second child to be a TextBlock whose trimmed Tag is a
        /// BuddyStatus name; Enum.Parse throws ArgumentException for any other name. BuddyStatus is
        /// cast to ContactStatus by numeric value, so the same numbers must mean the same status in
        /// both enums.
        /// </summary>
        private void StateItemDockPanel_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DockPanel dockPanel = sender as DockPanel;
            if (dockPanel != null)
            {
                TextBlock textBlock = dockPanel.Children[1] as TextBlock;
                if (textBlock != null)
                {
                    string tagString = textBlock.Tag.ToString().Trim();
                    BuddyStatus status = (BuddyStatus)Enum.Parse(typeof(BuddyStatus), tagString);
                    ModuleContext.Instance.XMPPManager.ChangePresence(status);
                    Utilities.ContactStatus contactStatus = (Utilities.ContactStatus)status;
                    ViewModel.MyStatus = contactStatus;
                }
            }
        }

        /// <summary>
        /// Any read of this property creates the LDAP view on first use, together with the contact
        /// detail view at 0.3 opacity and the add and edit views. All four are added to tabBody,
        /// and the detail view is wired to DetailButtonClicked.
        /// </summary>
        public LDAPView ldapView
        {
            get
            {
                if (_ldapView == null)
                {
                    _ldapView = new LDAPView();
                    _ldapView.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    _ldapView.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                    tabBody.Children.Add(_ldapView);

                    ldapContactsDetailView = new ContactsDetailView();
                    ldapContactsDetailView.HorizontalAlignment = HorizontalAlignment.Stretch;
                    ldapContactsDetailView.VerticalAlignment = VerticalAlignment.Stretch;
                    ldapContactsDetailView.Opacity = .3;
                    tabBody.Children.Add(ldapContactsDetailView);

                    addContactView = new AddContactView();
                    addContactView.HorizontalAlignment = HorizontalAlignment.Stretch;
                    addContactView.VerticalAlignment = VerticalAlignment.Stretch;
                    tabBody.Children.Add(addContactView);

                    editContactView = new EditContactView();
                    editContactView.HorizontalAlignment = HorizontalAlignment.Stretch;
                    editContactView.VerticalAlignment = VerticalAlignment.Stretch;
                    tabBody.Children.Add(editContactView);

                    _ldapView.DetailButtonClicked += ldapContactsDetailView.contactDetailButtonClicked;
                }
                return _ldapView;
            }
        }

        public DialPadViewViewModel ViewModel
        {
            get
            {
                return _viewmodel;
            }
        }

        /// <summary>
        /// X and Y read and write the Canvas.Left and Canvas.Top attached properties and write only
        /// when the value differs. When the property is unset it reads NaN, which never equals any
        /// value, so the first set always writes.
        /// </summary>
        public double X
        {
            get
            {
                return Canvas.GetLeft(this);
            }
            set
            {
                if (Canvas.GetLeft(this) != value)
                {
                    Canvas.SetLeft(this, value);
                }
            }
        }

        public double Y
        {
            get
            {
                return Canvas.GetTop(this);
            }
            set
            {
                if (Canvas.GetTop(this) != value)
                {
                    Canvas.SetTop(this, value);
                }
            }
        }

        public Visibility ActivityIndicatorVisibility
        {
            get
            {
                return this.ViewModel.ActivityIndicatorVisibility;
            }
        }

        public string MyNumber
        {
            get { return ViewModel.MyNumber; }
            set
            {
                ViewModel.MyNumber = value;
            }
        }

        /// <summary>
        /// Clears all seven focus flags, then sets the one for the given type, so this method never
        /// leaves two flags true. A type with no case leaves all seven false.
        /// </summary>
        private void ChangeButtonFocus(DialPadButtonType enableButtonType)
        {
            ViewModel.Dialpad_Focus = false;
            ViewModel.Contact_Focus = false;
            ViewModel.Recent_Focus = false;
            ViewModel.PPCIP_Focus = false;
            ViewModel.Chat_Focus = false;
            ViewModel.Calendar_Focus = false;
            ViewModel.CCE_Focus = false;
            switch (enableButtonType)
            {
                case DialPadButtonType.DialButton:
                    {
                        ViewModel.Dialpad_Focus = true;
                        break;
                    }
                case DialPadButtonType.RecentButton:
                    {
                        ViewModel.Recent_Focus = true;
                        break;
                    }
                case DialPadButtonType.ContactButton:
                    {
                        ViewModel.Contact_Focus = true;
                        break;
                    }
                case DialPadButtonType.ChatButton:
                    {
                        ViewModel.Chat_Focus = true;
                        break;
                    }
                case DialPadButtonType.CalendarButton:
                    {
                        ViewModel.Calendar_Focus = true;
                        break;
                    }
                case DialPadButtonType.PPCIPButton:
                    {
                        ViewModel.PPCIP_Focus = true;
                        break;
                    }
                case DialPadButtonType.CCEButton:
                    {
                        ViewModel.CCE_Focus = true;
                        break;
                    }
                default:
                    break;
            }
        }
        /// <summary>
        /// Does nothing if the calendar panel exists. A new panel starts Hidden, so it stays out of
        /// view until setVisiblePanel chooses it.
        /// </summary>
        private void InitializeCaledarPanel()
        {
            if (calendarPanel == null)
            {
                calendarPanel = new CalendarPanel();
                calendarPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                calendarPanel.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                calendarPanel.Visibility = System.Windows.Visibility.Hidden;
                this.tabBody.Children.Add(calendarPanel);
            }
        }

        /// <summary>
        /// PAIRING and any status not listed are ignored. UNPAIRED and PAIRED move to the UI thread
        /// inside the response methods.
        /// </summary>
        private void CCEManager_CCEPairStatusChanged(object sender, Model.CCE.CCEPairStatusChangedEventArgs e)
        {
            switch (e.CCEPairStatus)
            {
                case Model.CCE.CCE_PAIR_STATUS.UNPAIRED:
                    {
                            ResponseForUnpaired();
	                    break;
                    }
                case Model.CCE.CCE_PAIR_STATUS.PAIRING:
                    {
                        break;
                    }
                case Model.CCE.CCE_PAIR_STATUS.PAIRED:
                    {
                            ResponseForPaired();
                        break;
                    }
            }
        }

        /// <summary>
        /// With the calendar enabled, it opens the calendar tab and, if the calendar has meetings,
        /// scrolls its list to the first item. Otherwise it opens the dial pad. IsCCEEnable is
        /// cleared in both cases.
        /// </summary>
        private void ResponseForPaired()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (ModuleContext.Instance.CalendarManager.IsCalendarEnable())
                {
                    button_Clicked(_calendarBtn, new RoutedEventArgs());
                    if (calendarPanel.IsMeetingExistInCalender())
                    {
                        calendarPanel.recentList.ScrollIntoView(calendarPanel.ObtainFirstItemInListView());
                    }
                }
                else
                {
                    button_Clicked(_dialBtn, new RoutedEventArgs());
                }
                DialPadViewViewModel model = this.DataContext as DialPadViewViewModel;
                model.IsCCEEnable = false;
            }));
        }

        /// <summary>
        /// CCE_Focus is set before branching. With CCE enabled, the CCE tab opens. Otherwise, if
        /// XMPP was kicked off, the central panel closes, both backgrounds are hidden and the
        /// entrance view is shown, and CCE_Focus stays true. If not kicked off, the PPCIP tab opens
        /// and ChangeButtonFocus clears CCE_Focus.
        /// </summary>
        private void ResponseForUnpaired()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                DialPadViewViewModel model = this.DataContext as DialPadViewViewModel;
                model.CCE_Focus = true;
                model.IsCCEEnable = ModuleContext.Instance.CCEManager.IsCCEEnable();
                if (model.IsCCEEnable)
                {
                    button_Clicked(_cceBtn, new RoutedEventArgs());
                }
                else
                {
                    if (ModuleContext.Instance.XMPPManager.IsKickedOff)
                    {
                        ViewUtils.CloseCentralPanel();
                        if (ViewUtils.WPFWindow().cceBackground != null)
                        {
                             ViewUtils.WPFWindow().cceBackground .Visibility = Visibility.Hidden;
                        }
                       if (ViewUtils.WPFWindow().ppcipBackground != null)
                       {
                            ViewUtils.WPFWindow().ppcipBackground.Visibility = Visibility.Hidden;
                        }
                        ViewUtils.ShowNavBar(false, false);
                        ViewUtils.WPFWindow().entranceView.ShowPanel();
                    }
                    else
                    {
						button_Clicked(_ppcipBtn, new RoutedEventArgs());
                    }
                }
            }));
        }
    }
}
