/*
 * Runs the CMA login lifecycle on top of a CMAServerConnector, copies its connection state into a
 * public status indicator and passes resolved provisioning results to a CMAProvisionData store.
 * Startup subscribes to the connector's events, initialises the XMPP client and performs a
 * blocking login; Stop logs out and then unsubscribes. Logins go ahead only when the ENABLE_CMA
 * preference parses as true. A login requested while a connection attempt is in progress is
 * deferred through a re-login flag guarded by _loginStatusLock. The status-change handler consumes
 * that flag once the connector leaves Connecting, and while the flag is set, incoming provision
 * data is discarded.
 */
using System;
using System.Threading;

using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.ServerConnectionManage;
using RealPresenceDesktop.ServiceEngine.CMAIntergrationEngine;
using RealPresenceDesktop.ServiceEngine.XMPPEngine;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using Monitor = System.Threading.Monitor;

namespace RealPresenceDesktop.Model.CMAIntegration
{
    public class CMAProvisionManager
    {
        /// <summary>
        /// User preferences that are read for ENABLE_CMA and CMA_EMAIL, and written for
        /// CMA_SERVER_ADDRESS during ReloginCMA.
        /// </summary>
        private ISettingRetriever _userPreference;

        private CMAServerConnector _connector;

        private CMAProvisionData _provisionData = new CMAProvisionData();

        /// <summary>
        /// Public copy of the connector's status. OnConnectionStatusChanged updates it under
        /// _loginStatusLock and adds the server address from the current login info.
        /// </summary>
        private ServerConnectionStatusIndicator _cmaConnectionStatus = new ServerConnectionStatusIndicator();

        private ProvisionDeviceEnvetSender _deviceEventSender;

        /// <summary>
        /// Most recent login request. RetryAction, ReloginCMA and the deferred re-login reuse it,
        /// and a completed logout clears it.
        /// </summary>
        private LoginInfo _currentLoginInfo;

        /// <summary>
        /// Set when a login arrives during Connecting. While it is set, arriving provision data is
        /// discarded, and the next status change away from Connecting starts a fresh login.
        /// </summary>
        private bool _isToReSignin = false;
        private object _loginStatusLock = new object();

        public CMAProvisionManager(ICMAProvisionEngine engine, ICMAProvisionEventDispatcher eventDispatcher, ISettingRetriever userPreference)
        {
            _connector = new CMAServerConnector(engine, eventDispatcher);
            _userPreference = userPreference;
            _deviceEventSender = new ProvisionDeviceEnvetSender(engine);			
        }

        public ISettingRetriever ProvisionDataRetriever
        {
            get { return _provisionData.SettingRetriever; }
        }

        public bool InitialDefaultProvisionData()
        {
            _provisionData.InitDefaultValue();
            return true;
        }

        /// <summary>
        /// The handlers are attached before the synchronous login so that the status and data
        /// events raised during the login are handled. The method returns true whatever the login
        /// outcome.
        /// </summary>
        public bool Startup(LoginInfo info)
        {
            _connector.ConnectionStatus.ConnectionStatusChanged += OnConnectionStatusChanged;
            _connector.ProvisionDataArrived += OnProvisionDataArrived;

            XMPPClient.getInstance().Init();

            SyncLoginCMAServer(info);

            return true;
        }

        /// <summary>
        /// Logs out first, while the handlers are still attached, and detaches them last.
        /// </summary>
        public void Stop()
        {		
            LogoutCMAServer();

            XMPPClient.getInstance().UnInit();
			
            _connector.ConnectionStatus.ConnectionStatusChanged -= OnConnectionStatusChanged;
            _connector.ProvisionDataArrived -= OnProvisionDataArrived;
        }

        public void RetryAction()
        {
            // bool.Parse throws unless the preference reads "true" or "false" in any letter case,
            // so ENABLE_CMA must hold one of those values.
            if (bool.Parse(_userPreference.GetPreferenceValue(PreferenceKey.ENABLE_CMA)))
            {
                if (_currentLoginInfo != null)
                {
                    _connector.AsyncConnect(_currentLoginInfo);
                }
            }
        }

        public void LoginCMAServer(LoginInfo info)
        {
            if (bool.Parse(_userPreference.GetPreferenceValue(PreferenceKey.ENABLE_CMA)))
            {
                // The info is recorded even when the login below is deferred or dropped, so a
                // deferred re-login uses the latest request.
                _currentLoginInfo = info;

                // TryEnter is used instead of lock, so a request made while another thread holds
                // the lock is dropped with a warning rather than waiting. When this is called from
                // OnConnectionStatusChanged, the same thread already owns the lock, and because
                // Monitor is reentrant the entry succeeds.
                if (Monitor.TryEnter(_loginStatusLock))
                {
                    try
                    {
                        LogManager.Debug("ENTER CMAProvisionManager::LoginCMAServer, current connection status is {0}", _cmaConnectionStatus.Status.ToString());
                        if (_connector.ConnectionStatus.Status == ServerConnectionStatus.Connecting)
                        {
                            LogManager.Debug("CMAProvisionManager: set re-login flag to true!");
                            _isToReSignin = true;
                            return;
                        }
                    }
                    finally
                    {
                        Monitor.Exit(_loginStatusLock);
                    }
                }
                else
                {
                    LogManager.Warn("CMAProvisionManager::LoginCMAServer can not sart login during status changing!");
                    return;
                }

                if (info != null)
                {
                    _connector.AsyncConnect(info);
                }
            }
        }

        public void LogoutCMAServer()
        {
            lock (_loginStatusLock)
            {
                LogManager.Debug("ENTER CMAProvisionManager::LogoutCMAServer, current connection status is {0}", _cmaConnectionStatus.Status.ToString());
                // A logout during Connecting only cancels a pending re-login and returns. The
                // attempt itself continues and the login info is kept.
                if (_cmaConnectionStatus.Status == ServerConnectionStatus.Connecting)
                {
                    LogManager.Debug("CMAProvisionManager: set re-login flag to false!");
                    _isToReSignin = false;
                    return;
                }
            }

            // Teardown order: forget the login, unregister GK, SIP and XMPP through the event
            // sender, disconnect, and then restore the default provisioning values.
            _currentLoginInfo = null;
            _deviceEventSender.UnregisterGK();
            _deviceEventSender.UnregisterSIP();
            _deviceEventSender.UnregisterXMPP();
            _connector.Disconnect();
            _provisionData.RevertToDefaultValue();
        }

        private void SyncLoginCMAServer(LoginInfo info)
        {
            if (bool.Parse(_userPreference.GetPreferenceValue(PreferenceKey.ENABLE_CMA)))
            {
                if (info != null)
                {
                    _currentLoginInfo = info;
                    _connector.SyncConnect(info);
                }
            }
        }

        public IServerConnectionStatusIndicator CMAServerConnectionStatus
        {
            get { return _cmaConnectionStatus; }
        }

        private void OnConnectionStatusChanged(object sender, EventArgs args)
        {
            LogManager.Debug("ENTER CMAProvisionManager::OnConnectionStatusChanged, new connection status is {0}", _connector.ConnectionStatus.Status.ToString());

            lock (_loginStatusLock)
            {
                // Deferred re-login: the flag is cleared before LoginCMAServer runs so the new
                // login is not deferred again, and the rest of this handler is skipped for this
                // change.
                if (_connector.ConnectionStatus.Status != ServerConnectionStatus.Connecting && _isToReSignin)
                {
                    LogManager.Debug("CMAProvisionManager: re-login CMA due to re-login flag is {0}, connection status is {1}!", _isToReSignin.ToString(), _connector.ConnectionStatus.Status.ToString());
                    _isToReSignin = false;
                    LoginCMAServer(_currentLoginInfo);
                    return;
                }

                if (_currentLoginInfo != null)
                {
                    _cmaConnectionStatus.ServerAddress = _currentLoginInfo.serverAddress;
                }
                if (_connector.ConnectionStatus.Status == ServerConnectionStatus.Connected)
                {
                    _deviceEventSender.Start();
                }
                else
                {
                    _deviceEventSender.Stop();
                }
                // The error message is copied before the status so it is already in place when the
                // status changes.
                _cmaConnectionStatus.ErrorMessage = _connector.ConnectionStatus.ErrorMessage;
                _cmaConnectionStatus.Status = _connector.ConnectionStatus.Status;

                if (_cmaConnectionStatus.Status == ServerConnectionStatus.Disconnected)
                {
                    PreferenceNotificationMediatorManager.Instance.NotifyChanges();
                    LogManager.Info("CMA server connecting failed.");
                    if (_cmaConnectionStatus.ErrorMessage != null)
                    {
                        Console.WriteLine("{0}", _cmaConnectionStatus.ErrorMessage.Dump());
                    }
                }

                if (_cmaConnectionStatus.Status == ServerConnectionStatus.Connected)
                {
                    LogManager.Info("CMA server connected.");
                }

                if (_cmaConnectionStatus.Status == ServerConnectionStatus.Connecting)
                {
                    LogManager.Info("CMA server connecting......");
                }
            }
        }

        public void ReloginCMA()
        {
            if (_currentLoginInfo != null)
            {
                string serverAddress;
                int serverPort;
                if (!string.IsNullOrEmpty(_userPreference.GetPreferenceValue(PreferenceKey.CMA_EMAIL)))
                {
                    // A zero return from the resolver counts as success, and the resolved address
                    // then replaces both the stored preference and the login info. Otherwise the
                    // previous address is reused. The resolved port is not used.
                    if (ModuleContext.Instance.CmaSigninAssistant.ResolveCMAAddressByEmail(_userPreference.GetPreferenceValue(PreferenceKey.CMA_EMAIL), out serverAddress, out serverPort) == 0)
                    {
                        _userPreference.GetPreferenceItem(PreferenceKey.CMA_SERVER_ADDRESS).ChangeValueAndNotify(serverAddress, null);
                        _currentLoginInfo.serverAddress = serverAddress;
                    }
                }
                LoginCMAServer(_currentLoginInfo);
            }
        }

        private void OnProvisionDataArrived(object sender, EventArgs args)
        {
            lock (_loginStatusLock)
            {
                // While a re-login is pending, the result is not stored, so the store keeps its
                // current values.
                if (_isToReSignin == false)
                {
                    _provisionData.ParseProvisionResult(_connector.ProvisionResult);
                }
            }
        }
    }
}
