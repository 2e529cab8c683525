/*
 * Reports the registration state of the SIP, gatekeeper, XMPP and LDAP connections to the CMA
 * provisioning engine as device events. Start takes those four connection objects from
 * ModuleContext, subscribes to their status-change events and sends the current GK, SIP and LDAP
 * state at once; Stop removes the subscriptions. Each change becomes a status string plus a server
 * address or URI passed to _engine.SendProvisionDeviceEvent. Nothing is sent while the XMPP
 * manager reports being kicked off, and on a change the XMPP, GK and SIP "unregistered" statuses
 * are only produced while the ENABLE_CMA preference is true. The Unregister methods post an
 * unregistered event for a connection that is still up.
 */
using System;

using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.ServerConnectionManage;
using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.XMPP;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.ServiceEngine.CMAIntergrationEngine;
using RealPresenceDesktop.Model.LDAP;

namespace RealPresenceDesktop.Model.CMAIntegration
{
    /// <summary>
    /// Post device event to CMA  
    /// </summary>
    class ProvisionDeviceEnvetSender
    {
        /// <summary>
        /// These four fields stay null until Start assigns them and keep their references after
        /// Stop.
        /// </summary>
        private IServerConnectionStatusIndicator _sipServerConnection;
        private IServerConnectionStatusIndicator _gkServerConnection;
        private IXMPPManager _xmppManager;
        private ILDAPManager _ldapManager;

        private ICMAProvisionEngine _engine;

        /// <summary>
        /// Makes repeated Start or Stop calls do nothing, so handlers are never attached twice by
        /// Start.
        /// </summary>
        bool _isSending = false;

        public ProvisionDeviceEnvetSender(ICMAProvisionEngine engine)
        {
            _engine = engine;
        }

        #region Respond to server status

        /// <summary>
        /// Each handler ignores the event arguments and rereads the current state when it sends.
        /// </summary>
        private void OnSipServerConnectionStatusChanged(object sender, EventArgs args)
        {
            SendProvisionDeviceEnvet(ProvisionEventType.SIP);
        }

        private void OnGkServerConnectionStatusChanged(object sender, EventArgs args)
        {
            SendProvisionDeviceEnvet(ProvisionEventType.GK);
        }

        private void OnXmppManager_XMPPConnectStatusChanged(object sender, XMPPConnectStatusChangedEventArgs e)
        {
            SendXMPPProvisionDeviceEvent();
        }

        private void OnLdapBindStatusChanged(object sender, LDAPBindStatusChangeEventArgs args)
        {
            SendLdapProvisionDeviceEvent();
        }

        #endregion

        private void SendXMPPProvisionDeviceEvent()
        {
            // Status stays null when disconnected with CMA disabled, which suppresses the event
            // below.
            string status = null;
            string URI = null;
            if (_xmppManager.IsConnected)
            {
                status = "XMPP_REGISTERED";
            }
            else if (bool.Parse(ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENABLE_CMA)))
            {
                status = "XMPP_UNREGISTERED";
            }
            // A null URI also suppresses the event.
            URI = _xmppManager.URI;

            if (status != null && URI != null && !_xmppManager.IsKickedOff)
            {
                _engine.SendProvisionDeviceEvent(ProvisionEventType.XMPP, status, URI);
            }
        }

        public void UnregisterXMPP()
        {
            // When RPD connects to CMA server, status of XMPP must be registered, we will only post unregister event
            // when the XMPP is connected.
            if (_xmppManager != null)
            {
                string status = "XMPP_UNREGISTERED";
                string URI = null;
                URI = _xmppManager.URI;
                // Only a connected XMPP session triggers the unregister event.
                if (_xmppManager.IsConnected && URI != null && !_xmppManager.IsKickedOff)
                {
                    _engine.SendProvisionDeviceEvent(ProvisionEventType.XMPP, status, URI);
                }
            }
        }

        private void SendLdapProvisionDeviceEvent()
        {
            string status = null;
            string serverAddress = null;
            // A successful bind gives an OK status; a failed bind gives a failure status only when
            // CMA is enabled.
            if (_ldapManager.BindedResultCode == DirectoryServiceErrorCode.directoryServiceErrorCodeSuccess)
                status = "LDAP_STATUS_OK";
            else
                if (bool.Parse(ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENABLE_CMA)))
                {
                    status = "LDAP_BIND_FAILED";
                }
            // Without a current LDAP configuration the address stays null and no event is sent.
            if (_ldapManager.CurrentConfig != null)
            {
                serverAddress = _ldapManager.CurrentConfig.serverAddressDirectory;
            }

            if (serverAddress != null && !_xmppManager.IsKickedOff)
            {
                _engine.SendProvisionDeviceEvent(ProvisionEventType.LDAP, status, serverAddress);
            }
        }

        #region Post provision device event for sip and gk


        /// <summary>
        /// Maps the event type to its connection indicator; any type other than GK or SIP leaves
        /// the indicator null and only logs an error.
        /// </summary>
        private void SendProvisionDeviceEnvet(ProvisionEventType type)
        {
            IServerConnectionStatusIndicator statusIndicator = null;
            string status = null;
            if (type == ProvisionEventType.GK)
            {
                statusIndicator = _gkServerConnection;
                if (statusIndicator.Status == ServerConnectionStatus.Connected)
                {
                    status = "GK_REGISTERED";
                }
                else if (bool.Parse(ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENABLE_CMA)))
                {
                    status = "GK_UNREGISTERED";
                }
            }
            else if (type == ProvisionEventType.SIP)
            {
                statusIndicator = _sipServerConnection;
                if (statusIndicator.Status == ServerConnectionStatus.Connected)
                {
                    status = "SIP_REGISTERED";
                }
                else if (bool.Parse( ModuleContext.Instance.UserPreferenceRetriever.GetPreferenceValue(PreferenceKey.ENABLE_CMA)))
                {
                    status = "SIP_UNREGISTERED";
                }
            }

            if (statusIndicator != null)
            {
                string serverAddressStatus = statusIndicator.ServerAddress;
                // Needs both a status and a server address, so a disconnect with CMA disabled
                // sends nothing.
                if (status != null && serverAddressStatus != null && !_xmppManager.IsKickedOff)
                {
                    _engine.SendProvisionDeviceEvent(type, status, serverAddressStatus);
                }
            }
            else
            {
                LogManager.Error("ProvisionDeviceEventSender::SendProvisionDeviceEnvet statusIndicator is null.");
            }
        }

        /// <summary>
        /// When RPD connects to CMA server, status of GK must be registered, we will only post unregister event
        /// when the GK is connected.
        /// </summary>
        public void UnregisterGK()
        {
            string status = "GK_UNREGISTERED";
            // Before Start the field is null and the method does nothing.
            if (_gkServerConnection != null)
            {
                // Any status other than Disconnected qualifies, including states between connected
                // and disconnected.
                if (_gkServerConnection.Status != ServerConnectionStatus.Disconnected)
                {
                    string serverAddress = _gkServerConnection.ServerAddress;
                    if (serverAddress != null && !_xmppManager.IsKickedOff)
                    {
                        _engine.SendProvisionDeviceEvent(ProvisionEventType.GK, status, serverAddress);
                    }
                }
            }
        }
        /// <summary>
        /// When RPD connects to CMA server, status of SIP must be registered, we will only post unregister event
        /// when the SIP is connected.
        /// </summary>
        public void UnregisterSIP()
        {
            string status = "SIP_UNREGISTERED";
            // Before Start the field is null and the method does nothing.
            if (_sipServerConnection != null)
            {
                // Any status other than Disconnected qualifies, as for the gatekeeper.
                if (_sipServerConnection.Status != ServerConnectionStatus.Disconnected)
                {
                    string serverAddress = _sipServerConnection.ServerAddress;
                    if (serverAddress != null && !_xmppManager.IsKickedOff)
                    {
                        _engine.SendProvisionDeviceEvent(ProvisionEventType.SIP, status, serverAddress);
                    }
                }
            }
        }
        #endregion


        #region Start and stop sending

        public void Start()
        {
            if (!_isSending)
            {
                _isSending = true;
                // The connection objects are captured once here; later changes in ModuleContext
                // are not seen until Stop and Start run again.
                _sipServerConnection = ModuleContext.Instance.CallServerConnectionMonitor.SipServerConnectionStatus;
                _gkServerConnection = ModuleContext.Instance.CallServerConnectionMonitor.GkServerConnectionStatus;
                _xmppManager = ModuleContext.Instance.XMPPManager;
                _ldapManager = ModuleContext.Instance.LDAPManager;

                _gkServerConnection.ConnectionStatusChanged += OnGkServerConnectionStatusChanged;
                _sipServerConnection.ConnectionStatusChanged += OnSipServerConnectionStatusChanged;
                // Removing first keeps a single XMPP subscription even if one is already attached.
                _xmppManager.XMPPConnectStatusChanged -= OnXmppManager_XMPPConnectStatusChanged;
                _xmppManager.XMPPConnectStatusChanged += OnXmppManager_XMPPConnectStatusChanged;
                _ldapManager.LDAPBindStatusChanged += OnLdapBindStatusChanged;

                // Sends the current state at once so CMA does not wait for the next change; XMPP
                // is only reported when its status changes.
                SendProvisionDeviceEnvet(ProvisionEventType.GK);
                SendProvisionDeviceEnvet(ProvisionEventType.SIP);
                SendLdapProvisionDeviceEvent();
            }
        }

        public void Stop()
        {
            if (_isSending)
            {
                // Stop detaches handlers but keeps the fields, so the Unregister methods still
                // work afterwards.
                _isSending = false;
                _gkServerConnection.ConnectionStatusChanged -= OnGkServerConnectionStatusChanged;
                _sipServerConnection.ConnectionStatusChanged -= OnSipServerConnectionStatusChanged;
                _xmppManager.XMPPConnectStatusChanged -= OnXmppManager_XMPPConnectStatusChanged;
                _ldapManager.LDAPBindStatusChanged -= OnLdapBindStatusChanged;
            }
        }

        #endregion
    }
}
