/*
 * Pairs this desktop client with a nearby room system in two ways: through a native library
 * reached by P/Invoke (connect, play or stop content, disconnect, with status reported back
 * through a registered callback), and through a room-control manager that raises connection,
 * authentication and device-name events. Status from either path is marshalled onto the
 * application dispatcher. There it updates bindable properties, the error text, the connected
 * address and a short address history kept through PPCIPHistoryUtil. One shared instance is used,
 * and InitPPCIP must run before any connect call so the history is loaded and the native callback
 * and room-control handlers are hooked up. A saved password is replayed once when a device asks
 * for one, and the user is prompted only if that attempt fails. Device discovery and device-name
 * lookups over HTTP fill the smart-pairing list and the history's device names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows;
using RealPresenceDesktop.ViewModel;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.RoomControlManager;
using System.IO;
using System.Collections.ObjectModel;
using SmartPairingItem = RealPresenceDesktop.Model.SmartPairing.SmartPairingItem;

namespace RealPresenceDesktop.ViewModel.PPCIP
{
    /// <summary>
    /// Signature shared by the native status callback and the managed PPCIPStatusChanged event, so
    /// one delegate type can be handed to the native library and also stored in the managed
    /// multicast field.
    /// </summary>
    public delegate void PPCIPStatusCallback(PPCIPStatus status,PPCIPStatusChangeReason reason);
    /// <summary>
    /// Raised synchronously from the CurrentRoomControlStatus setter whenever the room-control
    /// status actually changes.
    /// </summary>
    public delegate void RoomControlStatusCallback(RoomControlStatus status);

    /// <summary>
    /// Singleton view model: the constructor is private and every caller goes through Instance, so
    /// handlers registered with Instance and with this are the same object.
    /// </summary>
    public class PPCIPViewModel:ViewModelBase
    {
        /// <summary>
        /// Last status reported by the native library; starts idle until the first callback
        /// arrives.
        /// </summary>
        private PPCIPStatus _currentPPCIPStatus = PPCIPStatus.PPCIP_STAT_IDLE;
        private string _ppcipBtnTitle = StringUtils.GetString("RPD_SMARTPAIRING_PAIR");
        /// <summary>
        /// Cached result of IsPPCIPConnected; it is recomputed only while in PPCIP mode, so outside
        /// that mode the last computed value is returned.
        /// </summary>
        private bool _isPPCIPConnected = false;
        /// <summary>
        /// Cached result of IsPPCIPConnecting, refreshed only in PPCIP mode when room-control mode
        /// is off.
        /// </summary>
        private bool _isPPCIPConnecting = false;
        private bool _needPassword = false;
        private string _connectedAddress = "";
        private bool _isPPCIPPlaying = false;
        private string _errorMessage = "";
        private bool _isInPPCIPMode = false;
        private bool _isPPCIPBackgroundVisible = false;
        /// <summary>
        /// Bound history list; it mirrors the entries stored through PPCIPHistoryUtil, newest
        /// first, and is reloaded from the store by initPPCIPHistories.
        /// </summary>
        private ObservableCollection<PPCIPHistroyItem> _ppcipHistories = new ObservableCollection<PPCIPHistroyItem>();
        /// <summary>
        /// Devices reported by room-control discovery, rebuilt from scratch on every discovery
        /// update.
        /// </summary>
        private ObservableCollection<SmartPairingItem> _smartPairings = new ObservableCollection<SmartPairingItem>();
        private bool _isAddressDetected = false;
        private bool _autoDetectSettingEnable = false;
        private bool _ppcipSettingEnable = false;
        /// <summary>
        /// Address, user name and passwords of the latest connect attempt; status callbacks use
        /// them to fill the history and the connected address once a connection succeeds.
        /// </summary>
        private string _lastTryConnectAddress = "";
        private string _lastTryUserName = "";
        private string _lastTryPPCIPPassword = "";
        private string _lastTryRoomControlPassword = "";

        /// <summary>
        /// Backing multicast delegate for PPCIPStatusChanged; null while nobody is subscribed.
        /// </summary>
        private PPCIPStatusCallback _ppcipStatusChangedHandlers;
        private RoomControlStatusCallback _roomControlStatusChangedHandlers;
        private bool _isInitialized = false;
        /// <summary>
        /// True until a saved password has been replayed after an invalid-password status; reset
        /// only when a connection succeeds, so each attempt replays the saved password at most
        /// once.
        /// </summary>
        private bool _firstTryPPCIPPassword = true;
        private PPCIPStatusChangeReason _lastPPCIPStatusChangeReason = PPCIPStatusChangeReason.PPCIP_OK;

        // explictly define delegate for long live object
        static PPCIPStatusCallback _staticPPCIPCallBack;

        /// <summary>
        /// Created eagerly when the type is first used; the native callback and the room-control
        /// event handlers all target this instance.
        /// </summary>
        public static PPCIPViewModel Instance = new PPCIPViewModel();

        /// <summary>
        /// Native entry points; strings are marshalled by the default P/Invoke rules and the native
        /// side reports results only through the callback registered with PPCIPSetCallBack.
        /// </summary>
        [DllImport("PPCIPWin.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void PPCIPConnected(string userName, string password, string ip);
        [DllImport("PPCIPWin.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void PPCIPPlayContent(string id, ContentType type);
        [DllImport("PPCIPWin.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void PPCIPStopPlayContent();
        [DllImport("PPCIPWin.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void PPCIPDisconnected();
        [DllImport("PPCIPWin.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void PPCIPSetCallBack(PPCIPStatusCallback callbacker);

        /// <summary>
        /// Custom accessors update the handler field without a lock: each pass builds the combined
        /// delegate from a snapshot and swaps it in with CompareExchange, retrying if another
        /// thread changed the field in between, so concurrent subscriptions are not lost.
        /// </summary>
        public event PPCIPStatusCallback PPCIPStatusChanged
        {
            add
            {
                PPCIPStatusCallback previous;
                PPCIPStatusCallback current = _ppcipStatusChangedHandlers;

                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref _ppcipStatusChangedHandlers,
                                                                     (PPCIPStatusCallback)System.Delegate.Combine(previous, value),
                                                                     previous);

                } while (current != previous);
            }
            remove
            {
                // Same compare-and-swap loop as add; removing a handler that is not subscribed
                // leaves the field unchanged.
                PPCIPStatusCallback previous;
                PPCIPStatusCallback current = _ppcipStatusChangedHandlers;

                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref _ppcipStatusChangedHandlers,
                                                                     (PPCIPStatusCallback)System.Delegate.Remove(previous, value),
                                                                     previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Same lock-free subscription scheme as PPCIPStatusChanged, applied to the room-control
        /// handler field.
        /// </summary>
        public event RoomControlStatusCallback RoomControlStatusChanged
        {
            add
            {
                RoomControlStatusCallback previous;
                RoomControlStatusCallback current = _roomControlStatusChangedHandlers;

                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref _roomControlStatusChangedHandlers,
                                                                     (RoomControlStatusCallback)System.Delegate.Combine(previous, value),
                                                                     previous);

                } while (current != previous);
            }
            remove
            {
                RoomControlStatusCallback previous;
                RoomControlStatusCallback current = _roomControlStatusChangedHandlers;

                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref _roomControlStatusChangedHandlers,
                                                                     (RoomControlStatusCallback)System.Delegate.Remove(previous, value),
                                                                     previous);
                } while (current != previous);
            }
        }


        /// <summary>
        /// Setting a new value also raises change notifications for every property derived from it,
        /// so bindings on the connected, connecting, playing and button-title properties refresh
        /// together; setting the same value raises nothing.
        /// </summary>
        public PPCIPStatus CurrentPPCIPStatus
        {
            get
            {
                return _currentPPCIPStatus;
            }
            set
            {
                if (_currentPPCIPStatus != value)
                {
                    _currentPPCIPStatus = value;
                    OnPropertyChanged("CurrentPPCIPStatus");
                    OnPropertyChanged("IsPPCIPConnected");
                    OnPropertyChanged("IsPPCIPConnecting");
                    OnPropertyChanged("IsPPCIPPlaying");
                    OnPropertyChanged("PPCIPBtnTitle");
                }
            }
        }

        /// <summary>
        /// Outside PPCIP mode the cached title from construction or from the last in-mode read is
        /// returned unchanged.
        /// </summary>
        public string PPCIPBtnTitle
        {
            get
            {
                if (IsInPPCIPMode)
                {
                    if (IsRoomControlMode)
                    {
                        _ppcipBtnTitle = StringUtils.GetString("RPD_SMARTPAIRING_PAIR");
                    }
                    else
                    {
                        _ppcipBtnTitle = StringUtils.GetString("RPD_SMARTPAIRING_PAIR");
                    }
                }
                return _ppcipBtnTitle;
            }
        }

        /// <summary>
        /// In room-control mode the answer comes from the room-control status, otherwise from the
        /// native status; outside PPCIP mode the cached value from the last in-mode read is
        /// returned.
        /// </summary>
        public bool IsPPCIPConnected
        {
            get
            {
                if (IsInPPCIPMode)
                {
                    if (IsRoomControlMode)
                    {
                        _isPPCIPConnected = CurrentRoomControlStatus == RoomControlStatus.RoomControl_STAT_CONNECTED;
                    }
                    else
                    {
                        _isPPCIPConnected = CurrentPPCIPStatus == PPCIPStatus.PPCIP_STAT_CONNECTED;
                    }
                }
                return _isPPCIPConnected;
            }
        }

        /// <summary>
        /// Only the native status can make this true; in room-control mode the cached value is
        /// returned unchanged.
        /// </summary>
        public bool IsPPCIPConnecting
        {
            get
            {
                if (IsInPPCIPMode)
                {
                    if (!IsRoomControlMode)
                    {
                        _isPPCIPConnecting = CurrentPPCIPStatus == PPCIPStatus.PPCIP_STAT_CONNECTING;
                    }
                }
                return _isPPCIPConnecting;
            }
        }

        /// <summary>
        /// Setter raises a change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool NeedPassword
        {
            get
            {
                return _needPassword;
            }
            set
            {
                _needPassword = value;
                OnPropertyChanged("NeedPassword");
            }
        }

        public string ConnectedAddress
        {
            get
            {
                return _connectedAddress;
            }
            set
            {
                _connectedAddress = value;
                OnPropertyChanged("ConnectedAddress");
            }
        }

        /// <summary>
        /// Always derived from the native status, whatever the current mode.
        /// </summary>
        public bool IsPPCIPPlaying
        {
            get
            {
                _isPPCIPPlaying = CurrentPPCIPStatus == PPCIPStatus.PPCIP_STAT_PLAYING;
                return _isPPCIPPlaying;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// The order in the setter matters: the mode field is written only after the disconnect
        /// check, so IsPPCIPConnected is still evaluated in PPCIP mode and reflects the live
        /// status.
        /// </summary>
        public bool IsInPPCIPMode
        {
            get
            {
                return _isInPPCIPMode;
            }
            set
            {
                if (value != _isInPPCIPMode)
                {
                    View.WPFWindow window = ViewUtils.WPFWindow();
                    if (value)
                    {
                        // While a mode restore is pending, local video is left alone here; the
                        // restore flag belongs to the main window view model.
                        if (!WPFWindowViewModel._needRestorePPCIPMode)
                        {
                            DeviceUtils.HideLocalVideo();
                        }
                    }
                    else
                    {
                        // Leaving the mode tears down a connection that is in progress or
                        // established.
                        if (CurrentPPCIPStatus == PPCIPStatus.PPCIP_STAT_CONNECTING ||
                            IsPPCIPConnected)
                        {
                            PPCIPDisconnect();
                        }
                        if (!WPFWindowViewModel._needRestorePPCIPMode)
                        {
                            DeviceUtils.ShowLocalVideo();
                            ViewUtils.WPFWindow().AdjustVideoPosition();
                        }
                    }
                    _isInPPCIPMode = value;
                    // The background is toggled only when no central panel covers it;
                    // WPFWindowViewModel_PropertyChanged adjusts it later when the central panel
                    // changes.
                    if ((ViewUtils.WPFWindow().ViewModel.CentralPanel == null)
                        && !WPFWindowViewModel._needRestorePPCIPMode)
                    {
                        IsPPCIPBackgroundVisible = value;
                    }
                    OnPropertyChanged("IsInPPCIPMode");
                }
            }
        }

        public bool IsPPCIPBackgroundVisible
        {
            get
            {
                return _isPPCIPBackgroundVisible;
            }
            set
            {
                if (value != _isPPCIPBackgroundVisible)
                {
                    _isPPCIPBackgroundVisible = value;
                    OnPropertyChanged("IsPPCIPBackgroundVisible");
                }
            }
        }

        /// <summary>
        /// Replacing the whole collection raises a change notification; changes inside it rely on
        /// the collection's own notifications.
        /// </summary>
        public ObservableCollection<PPCIPHistroyItem> PPCIPHistories
        {
            get
            {
                return _ppcipHistories;
            }
            set
            {
                _ppcipHistories = value;
                OnPropertyChanged("PPCIPHistories");
            }
        }

        public ObservableCollection<SmartPairingItem> SmartPairings
        {
            get
            {
                return _smartPairings;
            }
            set
            {
                _smartPairings = value;
                OnPropertyChanged("SmartPairings");
            }
        }

        public bool IsAddressDetected
        {
            get
            {
                return _isAddressDetected;
            }
            set
            {
                _isAddressDetected = value;
                OnPropertyChanged("IsAddressDetected");
            }
        }

        /// <summary>
        /// Discovery starts only when PPCIP is enabled and auto-detect is switched on; any other
        /// change unsubscribes from discovery updates and stops discovery. IsAddressDetected is set
        /// to the new value at once and corrected by the next discovery update.
        /// </summary>
        public bool AutoDetectSettingEnable
        {
            get
            {
                return _autoDetectSettingEnable;
            }
            set
            {
                if (value != _autoDetectSettingEnable)
                {
                    if (PPCIPSettingEnable
                        && value)
                    {
                        registerEventsForAutoSetting();
                        ModuleContext.Instance.RoomControlManager.StartDiscoverDevices();
                    }
                    else
                    {
                        unregisterEventsForAutoSetting();
                        ModuleContext.Instance.RoomControlManager.StopDiscoverDevices();
                    }
                    _autoDetectSettingEnable = value;
                    IsAddressDetected = value;
                    OnPropertyChanged("AutoDetectSettingEnable");
                }
            }
        }

        /// <summary>
        /// Read by AutoDetectSettingEnable; changing this alone does not start or stop discovery.
        /// </summary>
        public bool PPCIPSettingEnable
        {
            get
            {
                return _ppcipSettingEnable;
            }
            set
            {
                if (value != _ppcipSettingEnable)
                {
                    _ppcipSettingEnable = value;
                    OnPropertyChanged("PPCIPSettingEnable");
                }
            }
        }

        /// <summary>
        /// Holds the value last passed to PPCIPConnect or submitted in the password box;
        /// PPCIPConnect stores the password in the form it was given, before decryption.
        /// </summary>
        public string LastTryPPCIPPassword
        {
            get
            {
                return _lastTryPPCIPPassword;
            }
        }

        public string LastTryRoomControlPassword
        {
            get
            {
                return _lastTryRoomControlPassword;
            }
        }

        /// <summary>
        /// Runs its body only on the first call. History is loaded before the native callback is
        /// set, so a status callback that adds history sees the stored entries; the callback
        /// delegate is kept in a static field so the garbage collector cannot collect it while
        /// native code still holds its function pointer.
        /// </summary>
        public void InitPPCIP()
        {
            if (!_isInitialized)
            {
                _isInitialized = true;
                _staticPPCIPCallBack = new PPCIPStatusCallback(PPCIPViewModel.Instance.onPPCIPStatusChanged);
                initPPCIPHistories();
                PPCIPSetCallBack(_staticPPCIPCallBack);
                initRoomControl();
                ViewUtils.WPFWindow().ppcipBackground.internalPPCIPPasswdInputBox.ViewModel.PPCIPPasswdInputChanged += new EventHandler<PPCIP.PPCIPPasswdInputEventArgs>(ViewModel_PPCIPPasswdInputChanged);
            }
        }

        /// <summary>
        /// Keeps only submitted input; edits that are not submitted leave the last tried password
        /// as it was.
        /// </summary>
        void ViewModel_PPCIPPasswdInputChanged(object sender, PPCIP.PPCIPPasswdInputEventArgs e)
        {
            if (e.IsSubmit)
            {
                _lastTryPPCIPPassword = e.Password;
            }
        }

        #region internal functions

        #region RoomControl private
        /// <summary>
        /// Public entry to hook the room-control events; safe to call more than once because
        /// registration first removes the same handlers.
        /// </summary>
        public void initRoomControl()
        {
            registerEvents();
        }

        /// <summary>
        /// Unsubscribing first keeps a single subscription per handler when this runs again, since
        /// delegates built from the same method and target compare equal for removal.
        /// </summary>
        private void registerEvents()
        {
            unregisterEvents();
            RoomControlStatusChanged += new RoomControlStatusCallback(PPCIPViewModel_RoomControlStatusChanged);
            IRoomControlManager roomControl = ModuleContext.Instance.RoomControlManager;
            roomControl.RoomDeviceCallStatusChanged += new EventHandler<RoomDeviceCallStatusChangedEventArgs>(roomControl_RoomDeviceCallStatusChanged);
            roomControl.RoomDeviceStatusChanged += new EventHandler<RoomDeviceStatusChangedEventArgs>(roomControl_RoomDeviceStatusChanged);
        }

        /// <summary>
        /// Subscribed so room-device call status events have a receiver; it does nothing with them.
        /// </summary>
        void roomControl_RoomDeviceCallStatusChanged(object sender, RoomDeviceCallStatusChangedEventArgs e)
        {
        }

        /// <summary>
        /// Discovery results go to the shared instance's handler, which is this object because the
        /// class is a singleton.
        /// </summary>
        private void registerEventsForAutoSetting()
        {
            unregisterEventsForAutoSetting();
            IRoomControlManager roomControl = ModuleContext.Instance.RoomControlManager;
            roomControl.RoomDeviceArrayUpdateReceived += new EventHandler<ServiceEngine.RoomDeviceArrayUpdateEventArgs>(PPCIPViewModel.Instance.onRoomDeviceUpdateHandle);
        }

        private void unregisterEventsForAutoSetting()
        {
            IRoomControlManager roomControl = ModuleContext.Instance.RoomControlManager;
            roomControl.RoomDeviceArrayUpdateReceived -= new EventHandler<ServiceEngine.RoomDeviceArrayUpdateEventArgs>(PPCIPViewModel.Instance.onRoomDeviceUpdateHandle);
        }

        /// <summary>
        /// Mirror of registerEvents; removing handlers that were never added has no effect on this
        /// class's own event.
        /// </summary>
        private void unregisterEvents()
        {
            RoomControlStatusChanged -= new RoomControlStatusCallback(PPCIPViewModel_RoomControlStatusChanged);
            IRoomControlManager roomControl = ModuleContext.Instance.RoomControlManager;
            roomControl.RoomDeviceCallStatusChanged -= new EventHandler<RoomDeviceCallStatusChangedEventArgs>(roomControl_RoomDeviceCallStatusChanged);
            roomControl.RoomDeviceStatusChanged -= new EventHandler<RoomDeviceStatusChangedEventArgs>(roomControl_RoomDeviceStatusChanged);
        }

        #endregion
        #endregion

        #region public api functions
        /// <summary>
        /// The connect attempt is recorded only in plain PPCIP mode, and the password prompt is
        /// hidden before retrying. The password arrives encrypted and is decrypted just for the
        /// native call; the encrypted form is what gets recorded and later saved to history, and
        /// the result comes back through onPPCIPStatusChanged.
        /// </summary>
        public void PPCIPConnect(string userName,string password,string ip)
        {
            LogManager.Info("Call PPCIP Connected");
            if (IsInPPCIPMode&&!IsRoomControlMode)
            {
                _lastTryConnectAddress = ip;
                _lastTryUserName = userName;
                PPCIPViewModel.Instance.NeedPassword = false;
            }
            PPCIPViewModel.Instance.ErrorMessage = "";
            string pwd = AESCryptoUtil.Decrypt(password);
            PPCIPConnected(userName, pwd, ip);
            _lastTryPPCIPPassword = password;
        }

        /// <summary>
        /// Thin wrapper: logs and forwards to the native library; the outcome arrives as a status
        /// callback.
        /// </summary>
        public void PPCIPStartPlayContent(string id, ContentType type)
        {
            LogManager.Info("Call PPCIP PlayContent");
            PPCIPPlayContent(id, type);
        }

        public void PPCIPStopPlayingContent()
        {
            LogManager.Info("Call PPCIP StopPlayContent");
            PPCIPStopPlayContent();
        }

        /// <summary>
        /// Returns as soon as the native call does; the idle status arrives later through the
        /// callback.
        /// </summary>
        public void PPCIPDisconnect()
        {
            LogManager.Info("Call PPCIP Disconnected");
            PPCIPDisconnected();
        }
        
        #endregion

        #region change between general mode and roomcontrol mode

        /// <summary>
        /// Rebuilds the bound list from the stored history in stored order, discarding any
        /// in-memory edits.
        /// </summary>
        private void initPPCIPHistories()
        {
            List<PPCIPHistroyItem> histroyItems = PPCIPHistoryUtil.GetHistories();
            _ppcipHistories.Clear();
            foreach (PPCIPHistroyItem item in histroyItems)
            {
                _ppcipHistories.Add(item);
            }
            OnPropertyChanged("PPCIPHistories");    // notify ui to update
        }

        /// <summary>
        /// Moves an address to the top of the history. A known address keeps its user name, device
        /// name and the other kind of password, takes the new password for the kind given by
        /// isPPCIP, and replaces its old entry. A new address drops the oldest entry first when
        /// five or more are listed, so adding a sixth address to a list of five leaves five. With
        /// an empty list the entry is created directly.
        /// </summary>
        private void addToPPCIPHistory(string address, string username, string password, bool isPPCIP)
        {
            PPCIPHistroyItem newItem = new PPCIPHistroyItem();

            PPCIPHistroyItem oldItem = null;
            if (PPCIPHistories.Count > 0)
            {
                // The lookup runs against the store, while the removal below runs against the
                // bound list, matched by address.
                oldItem = PPCIPHistoryUtil.FindHistoryItemByAddress(address);
                // find address exist
                if ((oldItem != null)
                    && (oldItem.Address != null)
                    && (oldItem.Address.Length > 0))
                {
                    newItem.Username = oldItem.Username;
                    newItem.Address = oldItem.Address;
                    newItem.DeviceName = oldItem.DeviceName;
                    newItem.TimeStamp = DateTime.Now.ToString();
                    if ((oldItem.PPCIPPassword != null)
                        && (oldItem.PPCIPPassword.Length > 0))
                    {
                        newItem.PPCIPPassword = oldItem.PPCIPPassword;
                    }
                    if ((oldItem.RoomControlPassword != null)
                        && (oldItem.RoomControlPassword.Length > 0))
                    {
                        newItem.RoomControlPassword = oldItem.RoomControlPassword;
                    }
                    if(isPPCIP)
                    {
                        newItem.PPCIPPassword = password;
                    }
                    else
                    {
                        newItem.RoomControlPassword = password;
                    }

                    PPCIPHistoryUtil.RemoveHistory(oldItem);
                    // Collection changes go through the dispatcher; when already on that thread,
                    // Invoke runs the action inline.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        PPCIPHistroyItem removeItem = null;
                        foreach (PPCIPHistroyItem item in PPCIPHistories)
                        {
                            if (item.Address == oldItem.Address)
                            {
                                removeItem = item;
                                break;
                            }
                        }
                        PPCIPHistories.Remove(removeItem);
                        OnPropertyChanged("PPCIPHistories");
                    }));
                }
                else
                {
                    // find address new
                    if (PPCIPHistories.Count >= 5)
                    {
                        // remove last one
                        PPCIPHistoryUtil.RemoveLastOne();
                        PPCIPHistories.RemoveAt(PPCIPHistories.Count - 1);
                        OnPropertyChanged("PPCIPHistories");
                    }
                }
            }

            // Reached for a new address, or when the history was empty so no lookup ran.
            if (oldItem == null)
            {
                newItem.Username = username;
                newItem.Address = address;
                newItem.TimeStamp = DateTime.Now.ToString();
                if (isPPCIP)
                {
                    newItem.PPCIPPassword = password;
                }
                else
                {
                    newItem.RoomControlPassword = password;
                }
            }

            // The entry is written to the store and placed first in the bound list, matching the
            // newest-first order.
            PPCIPHistoryUtil.AddHistory(newItem);
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                PPCIPHistories.Insert(0, newItem);
                OnPropertyChanged("PPCIPHistories");
            }));
        }

        /// <summary>
        /// Runs the lookup on a new thread so the HTTP requests do not block the caller.
        /// </summary>
        private void fetchDeviceName(string deviceAddress)
        {
            System.Threading.Thread t = new System.Threading.Thread(_fetchDeviceName);
            t.Start(deviceAddress);
        }

        /// <summary>
        /// The returned name is not used here; getSystemName itself schedules the history update on
        /// the dispatcher when a name is found.
        /// </summary>
        private void _fetchDeviceName(object parameters)
        {
            string deviceAddress = (string)parameters;
            string deviceName = getSystemName(deviceAddress);
        }

        /// <summary>
        /// Returns the text between the first case-insensitive match of startTag and the next
        /// endTag after it, or an empty string if either is missing. Example: for var sysName =
        /// "Room1"; and start tag var sysName = " (15 characters, found at 0), startIndex is 15,
        /// the closing quote is at 20, so len is 5 and the result is Room1.
        /// </summary>
        private string _parseDeviceNameWithStartTagEndTag(string webpageContent, string startTag, string endTag)
        {
            string remotePartyDeviceName = "";
            if (webpageContent.Length <= 0)
                return remotePartyDeviceName;   //webpageContent is empty

            int startIndex = 0;
            int len = webpageContent.Length;
            int findIndex = webpageContent.IndexOf(startTag, StringComparison.OrdinalIgnoreCase);
            if (findIndex > -1)
            {
                startIndex = findIndex + startTag.Length;
                len -= startIndex;

                // find start tag OK, try find endTag
                findIndex = webpageContent.IndexOf(endTag, startIndex, StringComparison.OrdinalIgnoreCase);
                if (findIndex > -1)
                {
                    len = findIndex - startIndex;
                    if (len >= 0)
                    {
                        remotePartyDeviceName = webpageContent.Substring(startIndex, len);
                    }
                }
            }
            return remotePartyDeviceName;
        }

        /// <summary>
        /// Tries each start tag in order and takes the first non-empty match, with a double quote
        /// as end tag; a name found under an earlier tag wins.
        /// </summary>
        private string _parseDeviceNameFromWebContent(string webpageContent)
        {
            string remotePartyDeviceName = "";
            if (webpageContent.Length <= 0)
                return remotePartyDeviceName;   //webpageContent is empty
            List<string> startTags = new List<string>();
            startTags.Add("var sysName = \"");
            startTags.Add("systemName\" : \"");
            foreach (string tag in startTags)
            {
                string ret = _parseDeviceNameWithStartTagEndTag(webpageContent, tag, "\"");
                if (ret.Length > 0)
                {
                    remotePartyDeviceName = ret;
                    break;
                }
            }
            return remotePartyDeviceName;
        }

        /// <summary>
        /// Only plain http URIs are fetched; any other scheme, and any exception during the request
        /// or read, yields an empty string, so callers treat failure the same as a page without a
        /// name.
        /// </summary>
        private string _getWebPage(Uri uri)
        {
            string webpageContent = "";
            if (uri.Scheme == Uri.UriSchemeHttp)
            {
                System.Net.HttpWebRequest wr = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(uri);
                wr.Method = "GET";
                try
                {
                    System.Net.HttpWebResponse s = (System.Net.HttpWebResponse)wr.GetResponse();
                    System.IO.StreamReader sr = new System.IO.StreamReader(s.GetResponseStream());
                    webpageContent = sr.ReadToEnd();
                    s.Close();
                }
                catch (Exception)
                {
                }
            }
            return webpageContent;
        }

        /// <summary>
        /// Asks the device's REST system path first; an empty address returns an empty name without
        /// a request.
        /// </summary>
        private string getGsDeviceName(string remotePartyIP)
        {
            string remotePartyDeviceName = "";
            if (remotePartyIP.Length <= 0)
            {
                return remotePartyDeviceName;
            }
            string url = String.Format("http://{0}/rest/system", remotePartyIP);
            Uri uri = new Uri(url);
            string webpageContent = _getWebPage(uri);
            remotePartyDeviceName = _parseDeviceNameFromWebContent(webpageContent);
            return remotePartyDeviceName;
        }

        /// <summary>
        /// Fallback lookup that reads the device's root page with the same name patterns.
        /// </summary>
        private string getHDXDeviceName(string remotePartyIP)
        {
            string remotePartyDeviceName = "";
            if (remotePartyIP.Length <= 0)
            {
                return remotePartyDeviceName;
            }
            string url = String.Format("http://{0}/", remotePartyIP);
            Uri uri = new Uri(url);
            string webpageContent = _getWebPage(uri);
            remotePartyDeviceName = _parseDeviceNameFromWebContent(webpageContent);
            return remotePartyDeviceName;
        }

        /// <summary>
        /// Runs on the background thread from fetchDeviceName. It tries the REST path, then the
        /// root page, and only when a name is found for an address already in history does it queue
        /// the database and list update on the dispatcher without waiting.
        /// </summary>
        private string getSystemName(string remotePartyIP)
        {
            string ret = "";
            if (remotePartyIP.Length <= 0)
            {
                return ret;
            }

            // first round to get endpoint device type and device Name
            string remotePartyDeviceName = "";
            remotePartyDeviceName = getGsDeviceName(remotePartyIP);
            if (remotePartyDeviceName.Length <= 0)
            {
                remotePartyDeviceName = getHDXDeviceName(remotePartyIP);
            }

            ret = remotePartyDeviceName;

            if (ret.Length > 0)
            {
                PPCIPHistroyItem findItem = PPCIPHistoryUtil.FindHistoryItemByAddress(remotePartyIP);
                if (findItem != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        updateDBWithDeviceNameAndAddress(ret, remotePartyIP);
                        OnPropertyChanged("PPCIPHistories");
                    }));
                }
            }
            return ret;
        }

        /// <summary>
        /// Clears and refills the list on every update, so a null array leaves it empty and turns
        /// IsAddressDetected off. Signal maps snr into buckets of 34: snr 0 gives 1 and snr 68
        /// gives 3.
        /// </summary>
        private void updateSmartPairingList(RealPresenceDesktop.XMLAPI.schema.RoomDevice[] smartPairingList)
        {
            Instance.SmartPairings.Clear();
            if (smartPairingList != null)
            {
                foreach (RealPresenceDesktop.XMLAPI.schema.RoomDevice item in smartPairingList)
                {
                    SmartPairingItem newItem = new SmartPairingItem();
                    newItem.Name = item.name;
                    newItem.Address = item.ip;
                    newItem.Signal = item.snr / 34 + 1;
                    Instance.SmartPairings.Add(newItem);
                }
            }
            OnPropertyChanged("SmartPairings");
            IsAddressDetected = Instance.SmartPairings.Count > 0;
        }

        /// <summary>
        /// Only a connected status changes the address; idle and every other status leave the last
        /// connected address in place.
        /// </summary>
        void updateRoomControlConnectedAddress(RoomControlStatus status)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                switch (status)
                {
                    case RoomControlStatus.RoomControl_STAT_IDLE:
                        break;
                    case RoomControlStatus.RoomControl_STAT_CONNECTED:
                        PPCIPViewModel.Instance.ConnectedAddress = _lastTryConnectAddress;
                        break;
                    default:
                        break;
                }
            }));
        }

        /// <summary>
        /// Same rule as the room-control version: only the connected status copies the last tried
        /// address.
        /// </summary>
        private void updateConnectedAddress(PPCIPStatus status)
        {
            switch (status)
            {
                case PPCIPStatus.PPCIP_STAT_IDLE:
                    break;
                case PPCIPStatus.PPCIP_STAT_CONNECTED:                    
                    Instance.ConnectedAddress = _lastTryConnectAddress;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Maps each failure reason to a resource string looked up through StringUtils.GetString;
        /// OK, content-covered and any unlisted reason clear the message, so every status callback
        /// overwrites the previous error text.
        /// </summary>
        private void updateErrorMessage(PPCIPStatusChangeReason reason)
        {
            string m = "";
            switch (reason)
            {
                case PPCIPStatusChangeReason.PPCIP_CONNECTION_FAILED:
                    m = StringUtils.GetString("RPD_PPCIP_ERROR_CONNECTION_FAILED");
                    break;
                case PPCIPStatusChangeReason.PPCIP_FAREND_BUSY:
                    m = StringUtils.GetString("RPD_PPCIP_FAREND_BUSY");
                    break;
                case PPCIPStatusChangeReason.PPCIP_INCORRECT_VERSION:
                    m = StringUtils.GetString("RPD_PPCIP_INCORRECT_VERSION");
                    break;
                case PPCIPStatusChangeReason.PPCIP_INVALID_PASSWORD:
                    m = StringUtils.GetString("RPD_PPCIP_INVALID_PASSWORD");
                    break;
                case PPCIPStatusChangeReason.PPCIP_UNKNOWN:
                    m = StringUtils.GetString("RPD_PPCIP_UNKNOWN");
                    break;
                case PPCIPStatusChangeReason.PPCIP_OK:
                    m = "";
                    break;
                case PPCIPStatusChangeReason.PPCIP_CONTENT_COVERED:
                    break;
                default:
                    break;
            }
            Instance.ErrorMessage = m;
        }

        /// <summary>
        /// Subscribed to this class's own RoomControlStatusChanged event; a successful room-control
        /// connection saves the address with the room-control password, not the PPCIP one.
        /// </summary>
        void PPCIPViewModel_RoomControlStatusChanged(RoomControlStatus status)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                updateRoomControlConnectedAddress(status);
                if (status == RoomControlStatus.RoomControl_STAT_CONNECTED)
                {
                    addToPPCIPHistory(_lastTryConnectAddress, _lastTryUserName, _lastTryRoomControlPassword, false);
                }
            }));
        }
        #endregion

        /// <summary>
        /// Native callback, possibly on a non-UI thread, so state changes are marshalled with a
        /// blocking dispatcher call. In PPCIP mode an invalid-password reason shows the prompt and,
        /// on the first failure only, reconnects with the saved history password; a connected
        /// status records history, rearms that one-time retry and starts a device-name lookup.
        /// </summary>
        private void onPPCIPStatusChanged(PPCIPStatus status, PPCIPStatusChangeReason reason)
        {
            LogManager.Info("On PPCIP Satus Changed to: " + status);
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Instance.CurrentPPCIPStatus = status;
                if (IsInPPCIPMode)
                {
                    Instance.NeedPassword = reason == PPCIPStatusChangeReason.PPCIP_INVALID_PASSWORD;
                    if (NeedPassword)
                    {
                        if (_firstTryPPCIPPassword)
                        {
                            var foundItem = PPCIPHistoryUtil.FindHistoryItemByAddress(_lastTryConnectAddress);
                            if ((foundItem != null) && (foundItem.PPCIPPassword != null))
                            {
                                PPCIPConnect(_lastTryUserName, foundItem.PPCIPPassword, _lastTryConnectAddress);
                                _lastTryPPCIPPassword = foundItem.PPCIPPassword;
                                _firstTryPPCIPPassword = false;
                            }
                        }
                    }
                    if (status == PPCIPStatus.PPCIP_STAT_CONNECTED)
                    {
                        addToPPCIPHistory(_lastTryConnectAddress, _lastTryUserName, _lastTryPPCIPPassword, true);
                        _firstTryPPCIPPassword = true;
                        if (_lastTryConnectAddress.Length > 0)
                        {
                            // Runs on its own thread; a found name updates the history through a
                            // later dispatcher call.
                            fetchDeviceName(_lastTryConnectAddress);
                        }
                    }
                }
                OnPropertyChanged("IsShowConnectingAnimation");
            }));
            // Error text and connected address are refreshed for every status, whatever the mode.
            updateErrorMessage(reason);
            updateConnectedAddress(status);
            // Each subscriber is invoked one at a time through the dispatcher with the same status
            // and reason.
            foreach (PPCIPStatusCallback callbackFunc in _ppcipStatusChangedHandlers.GetInvocationList())
            {
                Application.Current.Dispatcher.Invoke(callbackFunc, status, reason);
            }
        }

        /// <summary>
        /// Discovery updates may come from any thread; the list rebuild is queued on the dispatcher
        /// without waiting, and the log line distinguishes a null array from an empty one.
        /// </summary>
        public void onRoomDeviceUpdateHandle(object sender, ServiceEngine.RoomDeviceArrayUpdateEventArgs args)
        {
            if (args.m_value == null)
            {
                LogManager.Info("On PPCIP SmartPairing list Changed to NULL.");
            }
            else
            {
                LogManager.Info("On PPCIP SmartPairing list count Changed to: " + args.m_value.Count());
            }

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Instance.updateSmartPairingList(args.m_value);
            }));
        }

        /// <summary>
        /// Assigning a different value notifies bindings and then calls room-control subscribers
        /// synchronously on the caller's thread; repeating the current value does nothing.
        /// </summary>
        public RoomControlStatus CurrentRoomControlStatus
        {
            get
            {
                return _currentRoomControlStatus;
            }
            set
            {
                if (_currentRoomControlStatus != value)
                {
                    _currentRoomControlStatus = value;
                    OnPropertyChanged("CurrentRoomControlStatus");
                    if(_roomControlStatusChangedHandlers != null)
                    {
                        _roomControlStatusChangedHandlers(_currentRoomControlStatus);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the PPCIP background hidden while a central panel is shown and brings it back when
        /// the panel is cleared, but only in PPCIP mode.
        /// </summary>
        public void WPFWindowViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CentralPanel")
            {
                if (ViewUtils.WPFWindow().ViewModel.CentralPanel != null)
                {
                    IsPPCIPBackgroundVisible = false;
                }
                else
                {
                    if (IsInPPCIPMode)
                    {
                        IsPPCIPBackgroundVisible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Private so that Instance remains the only object.
        /// </summary>
        private PPCIPViewModel()
        {
        }

        #region roomcontrol

        /// <summary>
        /// Failure flags are cleared on every event before handling, so they describe only the
        /// latest event. Connecting, connected and disconnected states are applied only when
        /// BoolValue is true; a failed connect sets the failure flag and message instead.
        /// </summary>
        void roomControl_RoomDeviceStatusChanged(object sender, RoomDeviceStatusChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _isAuthenticationFailure = false;
                _isConnectToRoomControlFailure = false;
                switch (e.Type)
                {
                    case RoomDeviceStatusType.Connecting:
                        if (e.BoolValue)
                        {
                            this.CurrentRoomControlStatus = RoomControlStatus.RoomControl_STAT_CONNECTING;
                            ErrorMessage = "";
                        }
                        break;
                    case RoomDeviceStatusType.Connect:
                        if (e.BoolValue)
                        {
                            this.CurrentRoomControlStatus = RoomControlStatus.RoomControl_STAT_CONNECTED;
                            ErrorMessage = "";
                            // A successful connection rearms the one-time replay of the saved
                            // room-control password for the next attempt.
                            isRoomControlDBPasswordValid = true;
                            _isFirstTryRoomControlPassword = true;
                        }
                        else
                        {
                            _isConnectToRoomControlFailure = true;
                            ErrorMessage = StringUtils.GetString("RPD_PPCIP_ERROR_CONNECTION_FAILED");
                        }
                        break;
                    case RoomDeviceStatusType.Disconnecting:
                    case RoomDeviceStatusType.Disconnect:
                        if (e.BoolValue)
                        {
                            this.CurrentRoomControlStatus = RoomControlStatus.RoomControl_STAT_IDLE;
                            NeedPassword = false;
                            ErrorMessage = "";
                        }
                        break;
                    case RoomDeviceStatusType.Authentication:
                        RoomDeviceAuthenticationStatus status = (RoomDeviceAuthenticationStatus)e.IntValue;
                        handleAuthForStatus(status);
                        // Set after every authentication event, success included, which hides the
                        // connecting animation until the next device event clears the flag.
                        _isAuthenticationFailure = true;
                        break;
                    case RoomDeviceStatusType.DeviceName:
                        string deviceName = e.StringValue;
                        // The address is captured now, before the queued update runs, so a later
                        // connect attempt cannot change which history entry gets this name.
                        string address = LastTryConnectAddress;
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            updateDBWithDeviceNameAndAddress(deviceName, address);
                        }));
                        break;
                    default:
                        break;
                }
                OnPropertyChanged("IsShowConnectingAnimation");
            }));
        }

        /// <summary>
        /// The store decides whether the address exists; with no stored entry nothing changes.
        /// Otherwise the matching bound item gets the new name, or the stored item is appended, and
        /// then the whole list is reloaded from the store so its order and contents match the
        /// store.
        /// </summary>
        private void updateDBWithDeviceNameAndAddress(string deviceName, string address)
        {
            var item = PPCIPHistoryUtil.UpdateHistoryItemDeviceNameByAddress(deviceName, address);// update data in DB by address
            if (item == null)
            {
                return;
            }
            PPCIPHistroyItem found = null;
            foreach (PPCIPHistroyItem x in this.PPCIPHistories)
            {
                if (x.Address == item.Address)
                {
                    found = x;
                    break;
                }
            }

            if (found == null)
            {
                PPCIPHistories.Add(item);
            }
            else
            {
                found.DeviceName = deviceName;
            }

            if (item != null)
            {
                initPPCIPHistories();
            }
        }

        /// <summary>
        /// For a Need status, the saved room-control password for the last address is sent once per
        /// connect attempt; if none is saved or it was already tried, the prompt is shown. The
        /// message is cleared only when the prompt was not already visible, so an invalid-password
        /// message from an earlier failure stays on screen.
        /// </summary>
        private void handleAuthForStatus(RoomDeviceAuthenticationStatus status)
        {
            switch (status)
            {
                case RoomDeviceAuthenticationStatus.Failure:
                    this.ErrorMessage = StringUtils.GetString("RPD_PPCIP_INVALID_PASSWORD");
                    break;
                case RoomDeviceAuthenticationStatus.Success:
                    this.ErrorMessage = "";
                    break;
                case RoomDeviceAuthenticationStatus.Need:
                    bool find = false;
                    var foundItem = PPCIPHistoryUtil.FindHistoryItemByAddress(_lastTryConnectAddress);
                    if ((isRoomControlDBPasswordValid)
                        && (foundItem != null) && (foundItem.RoomControlPassword != null)
                        && (foundItem.RoomControlPassword.Length > 0))
                    {
                        SendRoomDevicePassword(foundItem.RoomControlPassword);
                        isRoomControlDBPasswordValid = false;
                        find = true;
                        _isFirstTryRoomControlPassword = false;
                    }
                    if (!find)
                    {
                        if (!this.NeedPassword)
                        {
                            this.ErrorMessage = "";
                        }
                        this.NeedPassword = true;
                    }
                    break;
            }

        }

        /// <summary>
        /// Starts a room-control connection and rearms the saved-password replay; progress arrives
        /// through roomControl_RoomDeviceStatusChanged. The user name from the last PPCIP attempt
        /// is left as it is.
        /// </summary>
        public void ConnectRoomControl(string ip)
        {
            isRoomControlDBPasswordValid = true;
            PPCIPViewModel.Instance.ErrorMessage = "";
            _lastTryConnectAddress = ip;
            IRoomControlManager roomControl = ModuleContext.Instance.RoomControlManager;
            roomControl.SendConnectCommand(ip);
        }

        /// <summary>
        /// Clearing the authentication flag lets the connecting animation show again while the
        /// password is checked; the password is recorded so a successful connection can save it to
        /// history.
        /// </summary>
        public void SendRoomDevicePassword(string password)
        {
            _isAuthenticationFailure = false;
            OnPropertyChanged("IsShowConnectingAnimation");
            _lastTryRoomControlPassword = password;
            IRoomControlManager roomControl = ModuleContext.Instance.RoomControlManager;
            roomControl.SendPasswordCommand(password);
        }

        public void DisconnectRoomControl()
        {
            PPCIPViewModel.Instance.ErrorMessage = "";
            IRoomControlManager roomControl = ModuleContext.Instance.RoomControlManager;
            roomControl.SendDisconnectCommand();
        }

        /// <summary>
        /// Reads false outside PPCIP mode whatever the stored flag says, and assignments made
        /// outside PPCIP mode are ignored.
        /// </summary>
        public bool IsRoomControlMode
        {
            get
            {
                return _isInPPCIPMode && _isRoomControlMode;
            }
            set
            {
                if (_isInPPCIPMode && (_isRoomControlMode != value))
                {
                    _isRoomControlMode = value;
                    OnPropertyChanged("IsRoomControlMode");
                }
            }
        }

        /// <summary>
        /// Raises a notification only on change; internal writes to the field bypass this setter
        /// and raise nothing.
        /// </summary>
        public string LastTryConnectAddress
        {
            get
            {
                return _lastTryConnectAddress;
            }
            set
            {
                if (_lastTryConnectAddress != value)
                {
                    _lastTryConnectAddress = value;
                    OnPropertyChanged("LastTryConnectAddress");
                }
            }
        }

        #region private status

        private RoomControlStatus _currentRoomControlStatus = RoomControlStatus.RoomControl_STAT_IDLE;

        /// <summary>
        /// Set after an authentication event and cleared by the next device event or password send;
        /// suppresses the connecting animation.
        /// </summary>
        private bool _isAuthenticationFailure = false;
        /// <summary>
        /// Set when a room-control connect reports failure; also suppresses the connecting
        /// animation until the next device event.
        /// </summary>
        private bool _isConnectToRoomControlFailure = false;
        private bool _isFirstTryRoomControlPassword = true;
        /// <summary>
        /// True while the saved room-control password has not yet been sent for the current
        /// attempt; ConnectRoomControl and a successful connection set it back to true.
        /// </summary>
        private bool isRoomControlDBPasswordValid = true;
        private bool _isRoomControlMode = false;
        #endregion

        /// <summary>
        /// Shows while either path is connecting, unless an authentication failure, a non-OK last
        /// PPCIP reason or a failed room-control connect is recorded. Example: room-control status
        /// connecting with the authentication flag set gives false.
        /// </summary>
        public bool IsShowConnectingAnimation
        {
            get
            {
                bool ret = false;
                ret = IsPPCIPConnecting || (CurrentRoomControlStatus == RoomControlStatus.RoomControl_STAT_CONNECTING ? true : false);
                if (ret)
                {
                    if (_isAuthenticationFailure)
                    {
                        ret = false;
                    }
                }
                if (_lastPPCIPStatusChangeReason != PPCIPStatusChangeReason.PPCIP_OK)
                {
                    ret = false;
                }
                if (_isConnectToRoomControlFailure)
                {
                    ret = false;
                }
                return ret;
            }
        }

        #endregion
    }
}
