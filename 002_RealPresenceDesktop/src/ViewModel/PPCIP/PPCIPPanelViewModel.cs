/*
 * Backs the pairing panel that connects the desktop client to a room device in PPCIP mode or
 * RoomControl mode. It exposes bindable state for the view: error text, password prompt,
 * pair/unpair label, detected-device list and connecting animation. Public calls such as
 * ConnectPPCIP, ConnectRoomControl, SendRoomDevicePassword and the disconnects hand the work to
 * the shared smart pairing manager. The outcome comes back through event handlers wired up by
 * InitPPCIP. Those handlers share the last-tried address, user name, passwords and first-try and
 * failure flags to decide whether to retry with a password stored in history, ask the user, or
 * show an error. After a successful connection the address is written to history, and a separate
 * thread reads the device's web page to fill in a display name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RealPresenceDesktop.Model.SmartPairing;
using RealPresenceDesktop.Model.SmartPairing.PPCIP;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.View.PPCIP;
using RealPresenceDesktop.ViewModel.Setting;
using RealPresenceDesktop.XMLAPI.schema;
using System.Text;
using RealPresenceDesktop.ServiceEngine;

namespace RealPresenceDesktop.ViewModel.PPCIP
{
    /// <summary>
    /// InitPPCIP must be called before connection events reach this class; the constructor only
    /// subscribes to detected-device list updates.
    /// </summary>
    public class PPCIPPanelViewModel : ViewModelBase
    {

        /// <summary>
        /// Every connect, disconnect and event subscription goes through this shared instance, so
        /// the current mode and connection status are read from it rather than kept here.
        /// </summary>
        private ISmartPairingUIManager smartPairingUIMgr = SmartPairingUIManager.SharedInstance();
        
        private bool _isPPCIPConnecting = false;
        private bool _needPassword = false;
        private string _connectedAddress = "";
        private string _errorMessage = "";
        private UIElement _currentPanel = null;
        private ObservableCollection<SmartPairingItem> _smartPairings = new ObservableCollection<SmartPairingItem>();
        public event RoomControlStatusCallback RoomControlStatusChanged;

        public bool IsPPCIPConnecting
        {
            get
            {
                // Recomputed on each read: true only while the manager is in PPCIP mode and its
                // status is Connecting. The backing field just holds the last answer, and nothing
                // sets the property, so handlers raise PropertyChanged for it themselves after
                // status changes.
                _isPPCIPConnecting = (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.PPCIP && smartPairingUIMgr.SmartPairingManager.ConnectionStatus == RoomDeviceConnectionStatus.Connecting);
                return _isPPCIPConnecting;
            }
        }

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

        public UIElement CurrentPanel
        {
            get
            {
                return _currentPanel;
            }

            set
            {
                // Skipping equal values keeps the view from re-rendering the same panel.
                if (_currentPanel != value)
                {
                    _currentPanel = value;
                    OnPropertyChanged("CurrentPanel");
                }
            }
        }

        public ObservableCollection<SmartPairingHistoryItem> SmartPairingHistories
        {
            get
            {
                // Read through to the history manager on every access; this class raises
                // PropertyChanged for it by hand after each history edit.
                return smartPairingUIMgr.SmartPairingManager.HistoryManager.SmartPairingHistories;
            }
        }

         
        public ObservableCollection<SmartPairingItem> SmartPairings
        {
            get { return _smartPairings; }
            set { _smartPairings = value; OnPropertyChanged("SmartPairings"); }
        }

        private bool _isAddressDetected = false;
        public bool IsAddressDetected
        {
            get { return _isAddressDetected; }
            set { _isAddressDetected = value; OnPropertyChanged("IsAddressDetected"); }
        }

        /// <summary>
        /// Auto-detect counts as enabled only when PPCIP itself is enabled in settings; with PPCIP
        /// off it starts false whatever the auto-detect setting says. Both settings are read once,
        /// when the view model is built.
        /// </summary>
        private bool _autoDetectSettingEnable = (SettingsViewModel.getInstance().PPCIPSettingsVM.EnablePPCIP) ? SettingsViewModel.getInstance().PPCIPSettingsVM.EnableAutoDetect : false;
        public bool AutoDetectSettingEnable
        {
            get { return _autoDetectSettingEnable; }
            set 
            {
                if (value != _autoDetectSettingEnable)
                {
                    _autoDetectSettingEnable = value;
                    // Toggling auto-detect also sets IsAddressDetected to the same value;
                    // updateSmartPairingList later recomputes that flag from the list count.
                    IsAddressDetected = value;
                    OnPropertyChanged("AutoDetectSettingEnable"); 
                }
            }
        }

        private bool _ppcipSettingEnable = SettingsViewModel.getInstance().PPCIPSettingsVM.EnablePPCIP;        
        public bool PPCIPSettingEnable
        {
            get { return _ppcipSettingEnable; }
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
        /// Subscribes to device-list updates first. Then, only when PPCIP and auto-detect are both
        /// enabled, it seeds SmartPairings from the manager's current list so the panel shows
        /// devices before the next update arrives.
        /// </summary>
        public PPCIPPanelViewModel()
        {
            registerEventsForAutoSetting();
            
            if (PPCIPSettingEnable)
            {
                if (AutoDetectSettingEnable)
                {
                    SmartPairings.Clear();
                    foreach (SmartPairingItem spItem in smartPairingUIMgr.SmartPairingManager.SmartPairings)
                    {
                        // Each entry is a new item with Name, Address and Signal copied over, so
                        // the panel's list holds its own objects rather than the manager's.
                        SmartPairingItem newSPItem = new SmartPairingItem();

                        newSPItem.Name = spItem.Name;
                        newSPItem.Address = spItem.Address;
                        newSPItem.Signal = spItem.Signal;

                        SmartPairings.Add(newSPItem);
                    }
                }
            }
        }

        /// <summary>
        /// Events with IsSubmit false are ignored. A submitted password becomes the last tried
        /// PPCIP password, which the connect handlers later write to history.
        /// </summary>
        private void ViewModel_PPCIPPasswdInputChanged(object sender, PPCIPPasswdInputEventArgs e)
        {
            if (e.IsSubmit)
            {
                _lastTryPPCIPPassword = e.Password;
            }
        }

        

        /// <summary>
        /// Starts as the Pair label; the status handler switches it to Unpair and back as the
        /// connection state changes.
        /// </summary>
        private string _pairUnPairBtnContent = StringUtils.GetString("RPD_SMARTPAIRING_PAIR");
        public string PairUnPairBtnContent
        {
            get { return _pairUnPairBtnContent; }
            set { _pairUnPairBtnContent = value; OnPropertyChanged("PairUnPairBtnContent"); }
        }

        private bool _isInitialized = false;
        /// <summary>
        /// Both this flag and the next one force IsShowConnectingAnimation to false while they are
        /// set.
        /// </summary>
        private bool _isAuthenticationFailure = false;
        private bool _isConnectToRoomControlFailure = false;
        private bool _isFirstTryRoomControlPassword = true;
        /// <summary>
        /// Allows only one automatic attempt with the RoomControl password stored in history per
        /// connection. ConnectRoomControl and a successful connect re-arm it.
        /// </summary>
        private bool isRoomControlDBPasswordValid = true;
        /// <summary>
        /// Counts RoomControl authentication failures after a password was sent;
        /// handleAuthForStatus disconnects on the third and resets it to zero.
        /// </summary>
        private int authFailedCounts = 0;
       
        /// <summary>
        /// Later calls do nothing, so the handlers are wired only once. registerEvents reaches into
        /// the main window's password box, so that window must already exist.
        /// </summary>
        public void InitPPCIP()
        {
            if (!_isInitialized)
            {
                _isInitialized = true;
                registerEvents();
                initSmartPairingHistories();
            }
        }


        /// <summary>
        /// Mirrors registerEvents handler for handler. Removing a handler that was never added has
        /// no effect on a C# event, so this can run before the first registration.
        /// </summary>
        private void unregisterEvents()
        {
            
            smartPairingUIMgr.RoomDeviceConnectTimeout -= smartPairingUIMgr_RoomDeviceConnectTimeout;                
            smartPairingUIMgr.RoomDeviceConnectionStatusChanged -= smartPairingUIMgr_RoomDeviceConnectionStatusChanged;
            smartPairingUIMgr.RoomDeviceConnecting -= smartPairingUIMgr_RoomDeviceConnecting;
            smartPairingUIMgr.RoomDeviceConnected -= smartPairingMgr_RoomDeviceConnected;
            smartPairingUIMgr.RoomDeviceDisconnected -= smartPairingUIMgr_RoomDeviceDisconnected;
            smartPairingUIMgr.PPCIPConnectedInRoomControl -= smartPairingUIMgr_PPCIPConnectedInRoomControl;
            smartPairingUIMgr.RoomDeviceConnectionAuthenticationChanged -= smartPairingMgr_RoomDeviceConnectionAuthenticationChanged;

            smartPairingUIMgr.SmartPairingManager.PPCIP.RoomDeviceConnectErrored -= PPCIP_RoomDeviceConnectErrored;
            smartPairingUIMgr.SmartPairingManager.RoomControl.RoomDeviceConnectErrored -= RoomControl_RoomDeviceConnectErrored;
            smartPairingUIMgr.SmartPairingManager.RoomDeviceInfoChanged -= SmartPairingManager_RoomDeviceInfoChanged;

            ViewUtils.WPFWindow().ppcipBackground.internalPPCIPPasswdInputBox.ViewModel.PPCIPPasswdInputChanged -= ViewModel_PPCIPPasswdInputChanged;
        }
        
        private void registerEvents()
        {
            // Unsubscribing first keeps a repeated call from delivering each event twice.
            unregisterEvents();
            
            smartPairingUIMgr.RoomDeviceConnectTimeout += smartPairingUIMgr_RoomDeviceConnectTimeout;
            smartPairingUIMgr.RoomDeviceConnectionStatusChanged += smartPairingUIMgr_RoomDeviceConnectionStatusChanged;
            smartPairingUIMgr.RoomDeviceConnecting += smartPairingUIMgr_RoomDeviceConnecting;
            smartPairingUIMgr.RoomDeviceConnected += smartPairingMgr_RoomDeviceConnected;
            smartPairingUIMgr.RoomDeviceDisconnected += smartPairingUIMgr_RoomDeviceDisconnected;
            smartPairingUIMgr.PPCIPConnectedInRoomControl += smartPairingUIMgr_PPCIPConnectedInRoomControl;
            smartPairingUIMgr.RoomDeviceConnectionAuthenticationChanged += smartPairingMgr_RoomDeviceConnectionAuthenticationChanged;

            smartPairingUIMgr.SmartPairingManager.PPCIP.RoomDeviceConnectErrored += PPCIP_RoomDeviceConnectErrored;
            smartPairingUIMgr.SmartPairingManager.RoomControl.RoomDeviceConnectErrored += RoomControl_RoomDeviceConnectErrored;
            smartPairingUIMgr.SmartPairingManager.RoomDeviceInfoChanged += SmartPairingManager_RoomDeviceInfoChanged;

            ViewUtils.WPFWindow().ppcipBackground.internalPPCIPPasswdInputBox.ViewModel.PPCIPPasswdInputChanged += new EventHandler<PPCIPPasswdInputEventArgs>(ViewModel_PPCIPPasswdInputChanged);
        }

        /// <summary>
        /// Acts only if the manager's last status was still Connecting, so a timeout that arrives
        /// after the connection has settled is ignored. Setting the RoomControl failure flag hides
        /// the connecting animation, and the nav bar is shown again.
        /// </summary>
        private void smartPairingUIMgr_RoomDeviceConnectTimeout(object sender, EventArgs e)
        {
            if (smartPairingUIMgr.SmartPairingManager.LastConnectionStatus == RoomDeviceConnectionStatus.Connecting)
            {
                _isAuthenticationFailure = false;
                _isConnectToRoomControlFailure = true;
                ErrorMessage = StringUtils.GetString("RPD_PPCIP_ERROR_CONNECTION_FAILED");

                ViewUtils.ShowNavBar(true, true);
                OnPropertyChanged("IsShowConnectingAnimation");
            }
        }

        /// <summary>
        /// Does the same reset as smartPairingMgr_RoomDeviceConnected, except that the history
        /// entry always takes the last PPCIP password (isPPCIP true).
        /// </summary>
        private void smartPairingUIMgr_PPCIPConnectedInRoomControl(object sender, EventArgs e)
        {
            ErrorMessage = "";
            
            isRoomControlDBPasswordValid = true;
            _isFirstTryRoomControlPassword = true;
            _firstTryPPCIPPassword = true;

            addToPPCIPHistory(_lastTryConnectAddress, _lastTryUserName, _lastTryPPCIPPassword, true);

            if (_lastTryConnectAddress.Length > 0)
            {
                fetchDeviceName(_lastTryConnectAddress);
            }
            updateConnectedAddress();            
        }

        /// <summary>
        /// Clears the prompt and error only when the previous status was Disconnecting; a drop from
        /// any other status leaves the current error and prompt on screen.
        /// </summary>
        private void smartPairingUIMgr_RoomDeviceDisconnected(object sender, EventArgs e)
        {
            if (smartPairingUIMgr.SmartPairingManager.LastConnectionStatus == RoomDeviceConnectionStatus.Disconnecting)
            {
                NeedPassword = false;
                ErrorMessage = "";
            }
        }

        private void smartPairingUIMgr_RoomDeviceConnectionStatusChanged(object sender, RoomDeviceConnectionStatusChangedEventArgs e)
        {
            LogManager.DebugMethodEnter();
            
            // Logs every transition, including the statuses that neither branch below handles.
            LogManager.Debug("RoomDeviceConnectionStatusChanged, new status : {0}", e.Status);
            
            if (e.Status == RoomDeviceConnectionStatus.Connecting
                || e.Status == RoomDeviceConnectionStatus.Connected)
            {
                // While connecting or connected, the button offers Unpair and the nav bar is
                // hidden. The Disconnecting/Disconnected branch restores both, and any other
                // status changes neither.
                PairUnPairBtnContent = StringUtils.GetString("RPD_SMARTPAIRING_UNPAIR");

                
                ViewUtils.ShowNavBar(false, false);
            }
            else if (e.Status == RoomDeviceConnectionStatus.Disconnecting
                || e.Status == RoomDeviceConnectionStatus.Disconnected)
            {
                PairUnPairBtnContent = StringUtils.GetString("RPD_SMARTPAIRING_PAIR");

                
                ViewUtils.ShowNavBar(true, true);
            }

            // Both computed properties are announced again after every status change, because
            // their getters read live manager state.
            OnPropertyChanged("IsShowConnectingAnimation");
            OnPropertyChanged("IsPPCIPConnecting");
            Utilities.LogManager.DebugMethodExit();
        }

        private void SmartPairingManager_RoomDeviceInfoChanged(object sender, Model.SmartPairing.RoomDeviceInfoChangedEventArgs e)
        {
            // The address is copied into a local now, before the dispatcher runs. A later attempt
            // that changes LastTryConnectAddress in the meantime therefore can't relabel a
            // different history entry. BeginInvoke moves the history update onto the UI thread,
            // which owns the bound collection.
            string deviceName = e.StringValue;
            string address = LastTryConnectAddress;

            Application.Current.Dispatcher.BeginInvoke(new Action(() => 
                {
                    updateDBWithDeviceNameAndAddress(deviceName, address);
                }));
        }

        private void smartPairingUIMgr_RoomDeviceConnecting(object sender, EventArgs e)
        {
            // A new attempt starts with no leftover error text.
            ErrorMessage = string.Empty;
        }

        private void RoomControl_RoomDeviceConnectErrored(object sender, RoomDeviceConnectErrorEventArgs e)
        {
            Utilities.LogManager.DebugMethodEnter();

            // Invoke blocks the raising thread until the UI thread has set the failure flags and
            // the message.
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    _isAuthenticationFailure = false;
                    _isConnectToRoomControlFailure = true;

                    // An unsupported device gets its own message; every other RoomControl error
                    // shows the generic connection-failed text.
                    if (e.Error == PPCIPError.notSupported)
                    {
                        ErrorMessage = StringUtils.GetString("RPD_SMARTPAIRING_ROOMCONTROL_DOESNOTSUPPORTOCULUS");
                    }
                    else
                        ErrorMessage = StringUtils.GetString("RPD_PPCIP_ERROR_CONNECTION_FAILED");
                }));

            Utilities.LogManager.DebugMethodExit();
        }

        private void PPCIP_RoomDeviceConnectErrored(object sender, RoomDeviceConnectErrorEventArgs e)
        {
            LogManager.DebugMethodEnter();    

            // Sets the message first; for some errors, such as passwordRequired,
            // updateErrorMessage clears it instead.
            updateErrorMessage(e.Error);

            // For passwordRequired, connectFailed and invaildPassword the nav bar is left as it
            // is; every other error shows it again.
            if (e.Error != PPCIPError.passwordRequired && e.Error != PPCIPError.connectFailed && e.Error != PPCIPError.invaildPassword)
            {
                ViewUtils.ShowNavBar(true, true);
            }

            LogManager.DebugMethodExit();    
        }

        /// <summary>
        /// Maps a PPCIP error to localized text. An invalid password while _firstTryPPCIPPassword
        /// is still true maps to empty text, as do passwordRequired and any error not listed. So
        /// the automatic first attempt with a stored password never shows an invalid-password
        /// message.
        /// </summary>
        private void updateErrorMessage(PPCIPError reason)
        {
            string msg = "";
            if (reason == PPCIPError.connectFailed)
            {
                msg = StringUtils.GetString("RPD_PPCIP_ERROR_CONNECTION_FAILED");   
            }
            else if (reason == PPCIPError.deviceBusy) 
            {           
                msg = StringUtils.GetString("RPD_PPCIP_FAREND_BUSY");   
            }
            else if (reason == PPCIPError.incompatibleVersion)
            {                
                msg = StringUtils.GetString("RPD_PPCIP_INCORRECT_VERSION");
            }
            else if (reason == PPCIPError.invaildPassword && !_firstTryPPCIPPassword)
            {
                msg = StringUtils.GetString("RPD_PPCIP_INVALID_PASSWORD");
            }
            else if (reason == PPCIPError.unknownError)
            {
                msg = StringUtils.GetString("RPD_PPCIP_UNKNOWN");
            }
            else 
            {
                msg = "";
            }
            ErrorMessage = msg;
        }

        private void smartPairingMgr_RoomDeviceConnected(object sender, EventArgs e)
        {
            //Clean necessary variable.
            ErrorMessage = "";
            
            // Re-arms the one-time stored-password retries for both modes so the next connection
            // starts fresh.
            isRoomControlDBPasswordValid = true;
            _isFirstTryRoomControlPassword = true;
            _firstTryPPCIPPassword = true;

            // The history entry takes the password of the mode that just connected: the last PPCIP
            // password or the last RoomControl password.
            if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.PPCIP)
            {
                addToPPCIPHistory(_lastTryConnectAddress, _lastTryUserName, _lastTryPPCIPPassword,true);
            }
            else
            {
                addToPPCIPHistory(_lastTryConnectAddress, _lastTryUserName, _lastTryRoomControlPassword,false);
            }

            // The device name is fetched over HTTP on its own thread. An empty address
            // skips the lookup.
            if (_lastTryConnectAddress.Length > 0)
            {
                fetchDeviceName(_lastTryConnectAddress);
            }

            updateConnectedAddress();
        }

        /// <summary>
        /// Events for a mode other than the current one are ignored entirely, including the
        /// property notifications at the end.
        /// </summary>
        private void smartPairingMgr_RoomDeviceConnectionAuthenticationChanged(object sender, RoomDeviceConnectionAuthenticationEventArgs e)
        {
            if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == e.SmartPairingMode)
            {
                if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.PPCIP)
                {
                    NeedPassword = true;
                    // NeedPassword has just been set, so this branch depends only on
                    // _firstTryPPCIPPassword.
                    if (NeedPassword && _firstTryPPCIPPassword)
                    {
                        // First challenge for this attempt. If history holds a PPCIP password for
                        // the address, reconnect with it automatically and use up the first try; a
                        // later challenge then falls through to the invalid-password message.
                        SmartPairingHistoryItem historyItem = smartPairingUIMgr.SmartPairingManager.HistoryManager.FindHistoryItemByAddress(_lastTryConnectAddress);
                        if (historyItem != null && historyItem.PPCIPPassword != null)
                        {                            
                            // ConnectPPCIP resets NeedPassword to false and records the password
                            // itself. The following lines record it again and clear the first-try
                            // flag, so the prompt stays hidden during the automatic retry.
                            ConnectPPCIP(_lastTryUserName, historyItem.PPCIPPassword, _lastTryConnectAddress);
                            _lastTryPPCIPPassword = historyItem.PPCIPPassword;                           
                            _firstTryPPCIPPassword = false;
                        }
                        else
                        {
                            // No stored password: the prompt stays up with no error, and the
                            // address is written to history with whatever PPCIP password was last
                            // tried, possibly empty.
                            ErrorMessage = "";
                            addToPPCIPHistory(_lastTryConnectAddress, _lastTryUserName, _lastTryPPCIPPassword,true);
                        }
                    }
                    else if (!_firstTryPPCIPPassword)
                    {
                        ErrorMessage = StringUtils.GetString("RPD_PPCIP_INVALID_PASSWORD");
                    }                        
                    
                }
                else if (smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode == SmartPairingMode.RoomControl)
                {

                    // Hides the connecting animation until SendRoomDevicePassword clears the flag.
                    _isAuthenticationFailure = true;

                    RoomDeviceAuthenticationStatus status = e.AuthenticationStatus;
                    handleAuthForStatus(status);

                }

                OnPropertyChanged("IsShowConnectingAnimation");
                OnPropertyChanged("IsPPCIPConnecting");
            }
        }

        #region Start Show SmartPairing list after pair succeed

        private void unregisterEventsForAutoSetting()
        {
            smartPairingUIMgr.SmartPairingManager.RoomDeviceArrayUpdated -= smartPairingMgr_RoomDeviceArrayUpdated;
        }

        private void registerEventsForAutoSetting()
        {
            unregisterEventsForAutoSetting();

            smartPairingUIMgr.SmartPairingManager.RoomDeviceArrayUpdated += smartPairingMgr_RoomDeviceArrayUpdated;
        }

        /// <summary>
        /// A null array is logged, then clears the list. The rebuild runs through the dispatcher
        /// because SmartPairings is bound to the view.
        /// </summary>
        private void smartPairingMgr_RoomDeviceArrayUpdated(object sender, RoomDeviceArrayUpdateEventArgs e)
        {
            if (e.m_value == null)
            {
                LogManager.Info("On PPCIP SmartPairing list Changed to NULL.");
            }
            else
            {
                LogManager.Info("On PPCIP SmartPairing list count Changed to: " + e.m_value.Count());
            }
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                updateSmartPairingList(e.m_value);
            }));
        }
        #endregion

        /// <summary>
        /// Records address and user name before connecting so the event handlers that follow can
        /// find them. The password is decrypted only for the Connect call; the form passed in is
        /// what gets remembered and later saved to history, and what the automatic retry passes
        /// back in. It is stored after Connect returns, so a handler raised inside Connect still
        /// sees the previous value.
        /// </summary>
        public void ConnectPPCIP(string userName, string password, string ip)
        {            
            Utilities.LogManager.DebugMethodEnter();

            _lastTryConnectAddress = ip;
            _lastTryUserName = userName;
            NeedPassword = false;
            ErrorMessage = "";
            
            smartPairingUIMgr.SmartPairingManager.Connect(userName, AESCryptoUtil.Decrypt(password), ip);
            _lastTryPPCIPPassword = password;

            // Announced straight away so the view starts the animation without waiting for a
            // status event.
            OnPropertyChanged("IsShowConnectingAnimation");
            OnPropertyChanged("IsPPCIPConnecting");

            Utilities.LogManager.DebugMethodExit();
        }

        public void DisconnectPPCIP()
        {
            Utilities.LogManager.DebugMethodEnter();

            // Only asks the manager to disconnect; the status and disconnect handlers reset the
            // button, nav bar, prompt and error.
            smartPairingUIMgr.SmartPairingManager.Disconnect();

            Utilities.LogManager.DebugMethodExit();
        }

        public void StartShareContent(string id, ContentType type)
        {
            Utilities.LogManager.DebugMethodEnter();
            smartPairingUIMgr.SmartPairingManager.PPCIP.StartPlayingContent(id, type);
            Utilities.LogManager.DebugMethodExit();
        }

        public void StopShareContent()
        {
            Utilities.LogManager.DebugMethodEnter();
            smartPairingUIMgr.SmartPairingManager.PPCIP.StopPlayingContent();
            Utilities.LogManager.DebugMethodExit();
        }


        /// <summary>
        /// Only raises the notification, so bound views read SmartPairingHistories again.
        /// </summary>
        private void initSmartPairingHistories()
        {
            OnPropertyChanged("SmartPairingHistories");

        }

        /// <summary>
        /// Upserts the history entry for an address. If an entry exists, a new item keeps its user
        /// name, device name and any non-empty stored passwords, then overwrites the one password
        /// chosen by isPPCIP, stamps the current time and replaces the old item. Otherwise the new
        /// item takes the given user name and address. Example: an entry holding both passwords,
        /// called with isPPCIP false and "x", yields an item with the old PPCIP password and
        /// RoomControl password "x".
        /// </summary>
        private void addToPPCIPHistory(string address, string username, string password, bool isPPCIP)
        {
            SmartPairingHistoryItem newSmartPairingHistory = new SmartPairingHistoryItem();
            SmartPairingHistoryItem smartPairingHistory = null;
            if (SmartPairingHistories.Count > 0)
            {
                
                smartPairingHistory = smartPairingUIMgr.SmartPairingManager.HistoryManager.FindHistoryItemByAddress(address);
                if (smartPairingHistory != null && !string.IsNullOrEmpty(smartPairingHistory.Address)) 
                {
                    
                    // For an existing entry the stored user name is kept; the username argument is
                    // used only when a new entry is built.
                    newSmartPairingHistory.Username = smartPairingHistory.Username;
                    newSmartPairingHistory.Address = smartPairingHistory.Address;
                    newSmartPairingHistory.DeviceName = smartPairingHistory.DeviceName;
                    newSmartPairingHistory.LastConnectedTime = DateTime.Now;

                    if (smartPairingHistory.PPCIPPassword != null && smartPairingHistory.PPCIPPassword.Length > 0) 
                    {
                        newSmartPairingHistory.PPCIPPassword = smartPairingHistory.PPCIPPassword;                    
                    }
                    if (smartPairingHistory.RoomControlPassword != null && smartPairingHistory.RoomControlPassword.Length > 0)
                    {
                        newSmartPairingHistory.RoomControlPassword = smartPairingHistory.RoomControlPassword;
                    }
                    if (isPPCIP)
                    {
                        newSmartPairingHistory.PPCIPPassword = password;
                    }
                    else
                    {
                        newSmartPairingHistory.RoomControlPassword = password;
                    }
                    // Removing the old item before adding the new one keeps one entry per address.
                    smartPairingUIMgr.SmartPairingManager.HistoryManager.RemoveHistoryItem(smartPairingHistory); 
                }
            }

            if (smartPairingHistory == null)
            {
                newSmartPairingHistory.Username = username;
                newSmartPairingHistory.Address = address;
                newSmartPairingHistory.LastConnectedTime = DateTime.Now;
                if (isPPCIP)
                {                
                    newSmartPairingHistory.PPCIPPassword = password;
                }
                else
                {
                    newSmartPairingHistory.RoomControlPassword = password;
                }
            }

            smartPairingUIMgr.SmartPairingManager.HistoryManager.AddHistoryItem(newSmartPairingHistory);

            // Invoke runs the notification on the UI thread and waits for it, whichever thread the
            // connect event came from.
            Application.Current.Dispatcher.Invoke(new Action(() =>              
            {
                OnPropertyChanged("SmartPairingHistories");
            }));              
            
        }


        /// <summary>
        /// Context of the most recent attempt. The Connect methods and password handlers write it,
        /// and the event handlers that follow read it to build history entries and choose retries.
        /// </summary>
        private string _lastTryConnectAddress = "";
        private string _lastTryUserName = "";
        private string _lastTryPPCIPPassword = "";
        private string _lastTryRoomControlPassword = "";
        /// <summary>
        /// True until the PPCIP password stored in history has been tried automatically for the
        /// current attempt; every successful connection sets it back to true.
        /// </summary>
        private bool _firstTryPPCIPPassword = true;

        #region GetDeviceName
        private void fetchDeviceName(string deviceAddress)
        {           
            // The HTTP lookups run on a new thread so the connect handler returns without waiting
            // for the network.
            System.Threading.Thread t = new System.Threading.Thread(_fetchDeviceName);
            t.Start(deviceAddress);
        }

        private void _fetchDeviceName(Object parameters)
        {

            string remotePartyIP = (string)(parameters);
            // getSystemName itself queues the history update through the dispatcher, so nothing
            // more is done with the name here.
            string deviceName = getSystemName(remotePartyIP);
        }

        /// <summary>
        /// Returns the text between the first case-insensitive match of startTag and the next
        /// endTag after it, or empty when the content is empty or either tag is missing. Example:
        /// content var sysName = "Room A"; with startTag var sysName = " and endTag " gives Room A.
        /// </summary>
        private string _parseDeviceNameWithStartTagEndTag(string webpageContent, string startTag, string endTag)
        {
            string ret = "";
            if (webpageContent.Length <= 0)
            {
                return ret;
            }
            int startIndex = 0;
            int getLength = webpageContent.Length;
            int findIndex = webpageContent.IndexOf(startTag, StringComparison.OrdinalIgnoreCase);
            if (findIndex > -1)
            {
                startIndex = findIndex + startTag.Length;
                getLength = getLength - startIndex;
                findIndex = webpageContent.IndexOf(endTag, startIndex, StringComparison.OrdinalIgnoreCase);
                if (findIndex > -1)
                {

                    // The end tag is searched from startIndex onward, so findIndex is at least
                    // startIndex and the length is zero or more; adjacent tags give an empty name.
                    getLength = findIndex - startIndex;
                    if (getLength >= 0)
                    {
                        ret = webpageContent.Substring(startIndex, getLength);
                    }
                }
            }

            return ret;
        }

        private string _parseDeviceNameFromWebContent(string webpageContent)
        {
            string ret = "";
            if (webpageContent.Length <= 0)
            {
                return ret;
            }

            // Two patterns are tried in order, a script variable and then a JSON-style field; the
            // first that yields a non-empty name wins.
            List<string> siteList = new List<string>();
            siteList.Add("var sysName = \"");
            siteList.Add("systemName\" : \"");
            foreach (string startTag in siteList)
            {
                string temp = _parseDeviceNameWithStartTagEndTag(webpageContent, startTag, "\"");
                if (temp.Length > 0)
                {
                    ret = temp;
                    break;
                }
            }
            return ret;
        }

        private string _getWebPage(Uri uri)
        {
            string ret = "";

            // Only plain http URIs are fetched; any other scheme returns an empty string without a
            // request.
            if (uri.Scheme == Uri.UriSchemeHttp)
            {
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(uri);
                request.Method = "GET";

                try
                {
                    // Any exception from the request or the read, including the WebException that
                    // HttpWebRequest raises for non-success status codes, leaves the result empty.
                    System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();

                    System.IO.StreamReader streamReader = new System.IO.StreamReader(response.GetResponseStream());
                    ret = streamReader.ReadToEnd();
                    response.Close();
                }
                catch (Exception )
                { }
            }
            return ret;
        }

        private string getGsDeviceName(string remotePartyIP)
        {
            string ret = "";
            if (remotePartyIP.Length <= 0)
            {
                return ret;
            }

            // Surrounding whitespace is trimmed so the address can be put straight into the URL.
            string httpAddr = string.Format("http://{0}/rest/system", remotePartyIP.Trim());
            Uri httpUri = new Uri(httpAddr);
            string webContent = _getWebPage(httpUri);
            ret = _parseDeviceNameFromWebContent(webContent);

            return ret;
        }

        private string getHDXDeviceName(string remotePartyIP)
        {
            string ret = "";
            if (remotePartyIP.Length <= 0)
            {
                return ret;
            }
            string httpAddr = string.Format("http://{0}/", remotePartyIP.Trim());
            Uri httpUri = new Uri(httpAddr);
            string webContent = _getWebPage(httpUri);            
            ret = _parseDeviceNameFromWebContent(webContent);
            return ret;
        }

        /// <summary>
        /// Tries the /rest/system endpoint first and falls back to the root page only when that
        /// yields no name. A name that is found updates history only if an entry for the address
        /// already exists. The update goes through BeginInvoke because this runs on the thread
        /// started by fetchDeviceName.
        /// </summary>
        private string getSystemName(string remotePartyIP)
        {
            string ret = "";
            if (remotePartyIP.Length <= 0)
            {
                return ret;
            }
            string temp = "";
            
            temp=getGsDeviceName(remotePartyIP);
            if(temp.Length<=0)
            {
                temp = getHDXDeviceName(remotePartyIP);
            }
            
            ret = temp;
            if (ret.Length > 0)
            {
                SmartPairingHistoryItem historyItem = smartPairingUIMgr.SmartPairingManager.HistoryManager.FindHistoryItemByAddress(remotePartyIP);
                if (historyItem != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The name is written to the history store and the bound collection before
                        // the notification is raised.
                        updateDBWithDeviceNameAndAddress(ret, remotePartyIP);
                        OnPropertyChanged("SmartPairingHistories");

                    }));                    
                }
            }

            return ret;
        }
        #endregion

        
        private void updateSmartPairingList(RoomDevice[] smartPairingList)
        {
            // Clearing first means a null array leaves an empty list and, below, IsAddressDetected
            // false.
            SmartPairings.Clear();
            if (smartPairingList != null)
            {
                foreach (RoomDevice rd in smartPairingList)
                {
                    SmartPairingItem newSPItem = new SmartPairingItem();

                    newSPItem.Name = rd.name;
                    newSPItem.Address = rd.ip;
                    // Scales snr by dividing by 34 and adding 1, so an snr of zero gives a Signal
                    // of 1.
                    newSPItem.Signal = rd.snr / 34 + 1;

                    SmartPairings.Add(newSPItem);
                }
            }

            // Raised in addition to the collection's own change events, for bindings that watch
            // the property itself.
            OnPropertyChanged("SmartPairings");

            // Detection is reported only while at least one device is listed.
            IsAddressDetected = (SmartPairings.Count > 0);
        }

        private void updateConnectedAddress()
        {
            // Shows the address of the attempt that just succeeded.
            ConnectedAddress = _lastTryConnectAddress;
        }

        /// <summary>
        /// Renames the entry in the history store, then mirrors the change in the bound collection.
        /// The item with the same address gets the new name, or the returned item is appended if
        /// none matches. When the store returns null, the collection is left alone and no
        /// notification is raised.
        /// </summary>
        private void updateDBWithDeviceNameAndAddress(string deviceName, string address)
        {
            SmartPairingHistoryItem updatedHistoryItem = smartPairingUIMgr.SmartPairingManager.HistoryManager.UpdateHistoryItemDeviceNameByAddress(deviceName, address);

            SmartPairingHistoryItem existingHistoryItem = null;
            foreach (SmartPairingHistoryItem historyItem in SmartPairingHistories)
            {
                if (updatedHistoryItem != null && historyItem.Address == updatedHistoryItem.Address)
                {
                    existingHistoryItem = historyItem;
                    break;
                }
            }

            if (existingHistoryItem == null)
            {
                if (updatedHistoryItem != null) SmartPairingHistories.Add(updatedHistoryItem);
            }              
            else 
            {
                existingHistoryItem.DeviceName = deviceName;                
            }

            if (updatedHistoryItem != null) initSmartPairingHistories();
        }

        #region Auth
        /// <summary>
        /// Handles RoomControl authentication. A Failure with no password sent yet, and a Needed
        /// status, both try the stored history password once and otherwise show the prompt. A
        /// Failure after a password was sent, typed or taken from history, counts toward the
        /// disconnect limit and shows the invalid-password message.
        /// </summary>
        private void handleAuthForStatus(RoomDeviceAuthenticationStatus status)
        {
            switch (status)
            {
                case RoomDeviceAuthenticationStatus.Failure:

                    if (String.IsNullOrEmpty(_lastTryRoomControlPassword))
                    {//this is the case need to auth but not any input from user                     
                        bool hadTryDBPasswd = false;                        
                        SmartPairingHistoryItem historyItem = smartPairingUIMgr.SmartPairingManager.HistoryManager.FindHistoryItemByAddress(_lastTryConnectAddress);
                        if (isRoomControlDBPasswordValid && historyItem != null && historyItem.RoomControlPassword != null && historyItem.RoomControlPassword.Length > 0)
                        {                            
                            SendRoomDevicePassword(historyItem.RoomControlPassword);
                            isRoomControlDBPasswordValid = false;
                            hadTryDBPasswd = true;
                            _isFirstTryRoomControlPassword = false;
                        }
                        if (!hadTryDBPasswd)
                        {
                            // The error is cleared only when the prompt is newly shown, so an
                            // error already showing beside an open prompt stays visible.
                            if(!NeedPassword){
                                ErrorMessage = "";
                            }
                            NeedPassword = true;
                        }
                    }

                    else
                    {   
                        authFailedCounts++;

                        // Example: the first two failures only show the message; on the third the
                        // count reaches 3, the session is disconnected and the count goes back to
                        // 0. The counter is reset only here, so failures from earlier connections
                        // still count.
                        if (authFailedCounts > 2)
                        {
                            DisconnectRoomControl();
                            authFailedCounts = 0;
                        }
                        NeedPassword = true;
                        ErrorMessage = StringUtils.GetString("RPD_PPCIP_INVALID_PASSWORD");
                    }
                    break;
                case RoomDeviceAuthenticationStatus.Success:
                    ErrorMessage = "";
                    break;
                case RoomDeviceAuthenticationStatus.Needed:
                    bool hadTryDBPasswd_needed = false;
                    SmartPairingHistoryItem historyItem_needed = smartPairingUIMgr.SmartPairingManager.HistoryManager.FindHistoryItemByAddress(_lastTryConnectAddress);
                    // Same one-time stored-password attempt as the Failure branch; once it has
                    // been used, a further Needed status shows the prompt instead.
                    if (isRoomControlDBPasswordValid && historyItem_needed != null && historyItem_needed.RoomControlPassword != null && historyItem_needed.RoomControlPassword.Length > 0)
                    {                        
                        SendRoomDevicePassword(historyItem_needed.RoomControlPassword);
                        isRoomControlDBPasswordValid = false;
                        hadTryDBPasswd_needed = true;
                        _isFirstTryRoomControlPassword = false;
                    }
                    if (!hadTryDBPasswd_needed)
                    {
                        if(!NeedPassword){
                            ErrorMessage = "";
                        }
                        NeedPassword = true;
                    }
                    break;
            }
        }
        #endregion        

        /// <summary>
        /// Starts each RoomControl attempt with empty credentials and a clean slate. The
        /// connect-failure flag is cleared, the stored-password retry is re-armed, and the last
        /// sent password is emptied, so the first Failure counts as no password tried yet.
        /// </summary>
        public void ConnectRoomControl(string ip)
        {
            _isConnectToRoomControlFailure = false;
            isRoomControlDBPasswordValid = true;
            ErrorMessage = "";
            _lastTryRoomControlPassword = "";
            _lastTryConnectAddress = ip;
            smartPairingUIMgr.SmartPairingManager.Connect(String.Empty, String.Empty, _lastTryConnectAddress);
        }

        /// <summary>
        /// Clears the auth-failure flag so the connecting animation can show again while the
        /// password is checked. Recording the password makes a following Failure count as a wrong
        /// password. Authenticates for whichever mode is current.
        /// </summary>
        public void SendRoomDevicePassword(String password)
        {
            _isAuthenticationFailure = false;
            _lastTryRoomControlPassword = password;
            smartPairingUIMgr.SmartPairingManager.Authenticate(password, smartPairingUIMgr.SmartPairingManager.CurrentSmartPairingMode);
            OnPropertyChanged("IsShowConnectingAnimation");
        }

        public void DisconnectRoomControl()
        {
            ErrorMessage = "";
            smartPairingUIMgr.SmartPairingManager.Disconnect();
        }

        

        /// <summary>
        /// Only this setter raises a notification; the methods above write the backing field
        /// directly, so their changes aren't announced.
        /// </summary>
        public string LastTryConnectAddress
        {
            get { return _lastTryConnectAddress; }
            set
            {
                if (_lastTryConnectAddress != value)
                {
                    _lastTryConnectAddress = value;

                    OnPropertyChanged("LastTryConnectAddress");
                }
            }
        }

        public string LastTryPPCIPPassword
        {
            get { return _lastTryPPCIPPassword; }
        }
        
        public string LastTryRoomControlPassword
        {
            get { return _lastTryRoomControlPassword; }
        }

        /// <summary>
        /// True while PPCIP or RoomControl is connecting, unless an authentication failure is
        /// flagged; a RoomControl connect failure forces false in every case. Example: RoomControl
        /// Connecting with _isAuthenticationFailure set gives false, and after
        /// SendRoomDevicePassword clears the flag it gives true again.
        /// </summary>
        public bool IsShowConnectingAnimation
        {
            get
            {
                bool ret = false;
                ret = (IsPPCIPConnecting || (smartPairingUIMgr.SmartPairingManager.RoomControl.CurrentConnectionStatus == RoomDeviceConnectionStatus.Connecting));
                if (ret)
                {
                        if (_isAuthenticationFailure)
                        {
                            ret = false;
                        }
                }
                if (_isConnectToRoomControlFailure)
                {
                    ret = false;
                }
                return ret;
            }
        }
    }
}
