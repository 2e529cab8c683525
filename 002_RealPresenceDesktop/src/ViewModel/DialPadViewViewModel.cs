/*
 * Holds the side bar panel's bindable state: one flag per tab, mode and availability flags, and
 * the user's presence, number and status-bar image indices. Each setter raises PropertyChanged
 * only when the value actually changes. The constructor seeds the XMPP, CCE and room-pairing flags
 * from their managers and subscribes to their change events, so the handlers keep those flags
 * current. On disconnect the XMPP handler forces presence to Offline and saves the earlier status
 * in MyOldStatus. DealWithSmartPairingLogic is not called from this class; it starts or stops room
 * discovery from the current tab focus and pairing setting, so a caller runs it after either
 * changes.
 */
using System;
using System.Windows;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.Model.XMPP;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.ViewModel
{
    /// <summary>
    /// State of the side bar's main panel: which tab is focused, the user's presence and number,
    /// the connection indicator, and the flags that enable the chat, pairing and cloud tabs.
    /// </summary>
    public class DialPadViewViewModel : ViewModelBase
    {
        /// <summary>
        /// One flag per tab; setting one does not clear the others, so keeping a single tab focused
        /// is left to the caller.
        /// </summary>
        private bool _dialpadFocus;
        private bool _contactFocus;
        private bool _recentFocus;
        private bool _ppcipFocus;
        private bool _chatFocus;
        private bool _calendarFocus;
        private bool _cceFocus;

        private bool _isInChatView;
        private bool _isInCCEView;
        /// <summary>
        /// Starts true, so the panel opens in call mode.
        /// </summary>
        private bool _isCallMode = true;
        private bool _isWindowCompact;
        private bool _isXMPPConnected;
        private bool _isCCEEnable;
        private bool _ppcipSettingEnable;
        private bool _isPPCIPConnecting;

        private string _myNumber = string.Empty;
        /// <summary>
        /// Both statuses start Offline; within this class _myOldStatus is written only by the
        /// disconnect handler.
        /// </summary>
        private ContactStatus _myStatus = ContactStatus.Offline;
        private ContactStatus _myOldStatus = ContactStatus.Offline;
        private Visibility _myStatusVisibility = Visibility.Visible;
        private Visibility _activityIndicatorVisibility = Visibility.Collapsed;
        private int _leftButtonImageIndex;
        private int _indicatorImageIndex;
        private int _incomingCallMissedCount;

        /// <summary>
        /// Starts from the current XMPP, CCE and room-pairing settings and follows their changes.
        /// </summary>
        public DialPadViewViewModel()
        {
            IXMPPManager xmppManager = ModuleContext.Instance.XMPPManager;
            // Fields are set directly here because no binding listens yet; later changes go
            // through the property setters so the view is told.
            _isXMPPConnected = xmppManager.IsConnected;
            xmppManager.XMPPConnectStatusChanged += XMPPManager_XMPPConnectStatusChanged;

            // CCE availability is read here and again on each XMPP status change; nothing else in
            // this class refreshes it.
            _isCCEEnable = ModuleContext.Instance.CCEManager.IsCCEEnable();

            _ppcipSettingEnable = ReadPPCIPSetting();
            // When the preference item is missing, the pairing flag is read once here and then
            // never followed.
            PreferenceItem enablePPCIPItem = ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceItem(PreferenceKey.ENABLE_PPCIP);
            if (enablePPCIPItem != null)
            {
                enablePPCIPItem.PreferenceItemChanged += EnablePPCIP_PreferenceItemChanged;
            }
        }

        #region Events

        /// <summary>
        /// Raised when the panel must go back to the dial pad tab.
        /// </summary>
        public event EventHandler NeedRedirectToDialPadPanel;

        #endregion

        #region Methods

        /// <summary>
        /// Room discovery listens only while the room-pairing tab is shown and pairing is allowed;
        /// leaving the tab stops it unless a room is connected.
        /// </summary>
        public void DealWithSmartPairingLogic()
        {
            ISmartPairingManager smartPairingManager = SmartPairingManager.SharedInstance();
            // With the pairing tab shown and pairing allowed, discovery is started if needed; in
            // every other case it may be stopped.
            if (PPCIP_Focus && PPCIPSettingEnable)
            {
                // Discovery starts only when it is not already running and the status is
                // Disconnected; any other status, such as a connection in progress, leaves it
                // alone.
                if (!smartPairingManager.IsDiscoveringDevices && smartPairingManager.ConnectionStatus == RoomDeviceConnectionStatus.Disconnected)
                {
                    LogManager.Debug("DialPadViewViewModel::DealWithSmartPairingLogic - start discovering room devices");
                    smartPairingManager.StartDiscoveringDevices();
                }
            }
            else if (smartPairingManager.IsDiscoveringDevices && smartPairingManager.ConnectionStatus != RoomDeviceConnectionStatus.Connected)
            {
                // Reached only when discovery is running and no room is Connected. For example,
                // leaving the tab while a room is connected keeps discovery running.
                LogManager.Debug("DialPadViewViewModel::DealWithSmartPairingLogic - stop discovering room devices");
                smartPairingManager.StopDiscoveringDevices();
            }
        }

        private static bool ReadPPCIPSetting()
        {
            // False is passed as the fallback, so a missing or unreadable value leaves pairing
            // off.
            return ReadBool(ModuleContext.Instance.UserPreferenceRetriever, PreferenceKey.ENABLE_PPCIP, false);
        }

        private void EnablePPCIP_PreferenceItemChanged(object sender, PreferenceValueChangedEventArgs e)
        {
            // Rereads the stored value instead of using the event arguments, and goes through the
            // setter so bound controls refresh.
            PPCIPSettingEnable = ReadPPCIPSetting();
            // Pairing switched off while its tab is shown: the panel goes back to the dial pad.
            if (!PPCIPSettingEnable && PPCIP_Focus)
            {
                // Copying the delegate first keeps a handler removed on another thread from
                // leaving null between the check and the call.
                EventHandler handler = NeedRedirectToDialPadPanel;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Losing the XMPP connection shows the user offline; the status chosen before is kept so
        /// it can be put back.
        /// </summary>
        private void XMPPManager_XMPPConnectStatusChanged(object sender, XMPPConnectStatusChangedEventArgs e)
        {
            // Reads the state from the manager rather than the event arguments, so the flag
            // matches the manager even if events arrive out of order.
            bool connected = ModuleContext.Instance.XMPPManager.IsConnected;
            IsXMPPConnected = connected;
            IsCCEEnable = ModuleContext.Instance.CCEManager.IsCCEEnable();
            if (connected)
            {
                // Reconnecting lifts only Offline or UnKnown to Available; any other status stays,
                // and MyOldStatus is not restored here.
                if (MyStatus == ContactStatus.Offline || MyStatus == ContactStatus.UnKnown)
                {
                    MyStatus = ContactStatus.Available;
                }
            }
            else
            {
                // The guard keeps a repeated disconnect from overwriting the saved status. For
                // example, Busy then two disconnects saves Busy once and shows Offline.
                if (MyStatus != ContactStatus.Offline)
                {
                    MyOldStatus = MyStatus;
                }
                MyStatus = ContactStatus.Offline;
            }
        }

        /// <summary>
        /// The name must match the property exactly, or bindings to that property will not refresh.
        /// Setting the same value again raises nothing.
        /// </summary>
        private void SetFlag(ref bool field, bool value, string propertyName)
        {
            if (field != value)
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        #endregion

        #region Tab focus

        public bool Dialpad_Focus
        {
            get { return _dialpadFocus; }
            set { SetFlag(ref _dialpadFocus, value, "Dialpad_Focus"); }
        }

        public bool Contact_Focus
        {
            get { return _contactFocus; }
            set { SetFlag(ref _contactFocus, value, "Contact_Focus"); }
        }

        public bool Recent_Focus
        {
            get { return _recentFocus; }
            set { SetFlag(ref _recentFocus, value, "Recent_Focus"); }
        }

        public bool PPCIP_Focus
        {
            get { return _ppcipFocus; }
            // Changing focus does not start or stop discovery by itself; DealWithSmartPairingLogic
            // must be run for that.
            set { SetFlag(ref _ppcipFocus, value, "PPCIP_Focus"); }
        }

        public bool Chat_Focus
        {
            get { return _chatFocus; }
            set { SetFlag(ref _chatFocus, value, "Chat_Focus"); }
        }

        public bool Calendar_Focus
        {
            get { return _calendarFocus; }
            set { SetFlag(ref _calendarFocus, value, "Calendar_Focus"); }
        }

        public bool CCE_Focus
        {
            get { return _cceFocus; }
            set { SetFlag(ref _cceFocus, value, "CCE_Focus"); }
        }

        public bool IsInChatView
        {
            get { return _isInChatView; }
            set { SetFlag(ref _isInChatView, value, "IsInChatView"); }
        }

        public bool IsInCCEView
        {
            get { return _isInCCEView; }
            set { SetFlag(ref _isInCCEView, value, "IsInCCEView"); }
        }

        #endregion

        #region Modes and availability

        /// <summary>
        /// True when the user chose to place calls, false in room pairing.
        /// </summary>
        public bool IsCallMode
        {
            get { return _isCallMode; }
            set { SetFlag(ref _isCallMode, value, "IsCallMode"); }
        }

        public bool IsWindowCompact
        {
            get { return _isWindowCompact; }
            set { SetFlag(ref _isWindowCompact, value, "IsWindowCompact"); }
        }

        public bool IsXMPPConnected
        {
            get { return _isXMPPConnected; }
            set { SetFlag(ref _isXMPPConnected, value, "IsXMPPConnected"); }
        }

        public bool IsCCEEnable
        {
            get { return _isCCEEnable; }
            set { SetFlag(ref _isCCEEnable, value, "IsCCEEnable"); }
        }

        public bool PPCIPSettingEnable
        {
            get { return _ppcipSettingEnable; }
            // Each change to the stored pairing preference overwrites whatever was set here.
            set { SetFlag(ref _ppcipSettingEnable, value, "PPCIPSettingEnable"); }
        }

        /// <summary>
        /// While true the tabs are locked, because a pairing or a prompt is in progress.
        /// </summary>
        public bool IsPPCIPConnecting
        {
            get { return _isPPCIPConnecting; }
            set { SetFlag(ref _isPPCIPConnecting, value, "IsPPCIPConnecting"); }
        }

        #endregion

        #region User and connection status

        public string MyNumber
        {
            get { return _myNumber; }
            set
            {
                // Unlike the initial empty string, a null set here is stored and raised as null.
                if (_myNumber != value)
                {
                    _myNumber = value;
                    OnPropertyChanged("MyNumber");
                }
            }
        }

        public ContactStatus MyStatus
        {
            get { return _myStatus; }
            set
            {
                // Also written by the XMPP handler on connect and disconnect, so a value set here
                // can be replaced by the next status change.
                if (_myStatus != value)
                {
                    _myStatus = value;
                    OnPropertyChanged("MyStatus");
                }
            }
        }

        /// <summary>
        /// The status to return to after a room pairing or a lost connection forced another one.
        /// </summary>
        public ContactStatus MyOldStatus
        {
            get { return _myOldStatus; }
            set
            {
                // Only a status other than Offline is saved here by the disconnect handler, so
                // setting Offline is left to callers.
                if (_myOldStatus != value)
                {
                    _myOldStatus = value;
                    OnPropertyChanged("MyOldStatus");
                }
            }
        }

        public Visibility MyStatusVisibility
        {
            get { return _myStatusVisibility; }
            set
            {
                if (_myStatusVisibility != value)
                {
                    _myStatusVisibility = value;
                    OnPropertyChanged("MyStatusVisibility");
                }
            }
        }

        /// <summary>
        /// The spinner shown while a server connection is being made.
        /// </summary>
        public Visibility ActivityIndicatorVisibility
        {
            get { return _activityIndicatorVisibility; }
            set
            {
                if (_activityIndicatorVisibility != value)
                {
                    _activityIndicatorVisibility = value;
                    OnPropertyChanged("ActivityIndicatorVisibility");
                }
            }
        }

        /// <summary>
        /// See Statusbar.StatusbarButtonImage.
        /// </summary>
        public int LeftButtonImageIndex
        {
            get { return _leftButtonImageIndex; }
            set
            {
                if (_leftButtonImageIndex != value)
                {
                    _leftButtonImageIndex = value;
                    OnPropertyChanged("LeftButtonImageIndex");
                }
            }
        }

        /// <summary>
        /// See Statusbar.StatusbarIndicatorImage.
        /// </summary>
        public int IndicatorImageIndex
        {
            get { return _indicatorImageIndex; }
            set
            {
                if (_indicatorImageIndex != value)
                {
                    _indicatorImageIndex = value;
                    OnPropertyChanged("IndicatorImageIndex");
                }
            }
        }

        public int IncomingCallMissedCount
        {
            get { return _incomingCallMissedCount; }
            set
            {
                // No range is checked here; any integer, including a negative one, is stored and
                // raised.
                if (_incomingCallMissedCount != value)
                {
                    _incomingCallMissedCount = value;
                    OnPropertyChanged("IncomingCallMissedCount");
                }
            }
        }

        #endregion
    }
}
