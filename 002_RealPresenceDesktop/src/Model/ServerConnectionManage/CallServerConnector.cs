/*
 * Tracks SIP and Gk registration state for call control by owning two status indicators and
 * updating them from register-status events. Start points call control at the provisioning file
 * and subscribes to registration changes. Restart re-sends the file and forces an indicator to
 * Disconnected when its protocol or its registration preference is off. Stop unsubscribes and
 * marks both Disconnected. Each incoming event first records an error message on the matching
 * indicator, then maps the registration state to a connection status and sets it on the indicator
 * chosen by call type; callers read both indicators through the getters.
 */
using System;
using System.Windows;

using RealPresenceDesktop.XMLAPI.request;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.ErrorManager;
using RealPresenceDesktop.Model.Preference;

namespace RealPresenceDesktop.Model.ServerConnectionManage
{
    class CallServerConnector
    {
        /// <summary>
        /// Both indicators are created once in the constructor and never replaced, so references
        /// returned by the getters stay the live objects that this class keeps updating.
        /// </summary>
        ServerConnectionStatusIndicator _sipServerConnectionMonitor = null;
        ServerConnectionStatusIndicator _gkServerConnectionMonitor = null;
        string _provisionDataFilePath = null;
        public CallServerConnector(string provisionDataFilePath)
        {
            _sipServerConnectionMonitor = new ServerConnectionStatusIndicator();
            _gkServerConnectionMonitor = new ServerConnectionStatusIndicator();
            _provisionDataFilePath = provisionDataFilePath;
        }

        /// <summary>
        /// Hands the provisioning file path to the call control manager and then signals a config
        /// change. Start and Restart both call this first, so call control re-reads its
        /// configuration before anything else happens.
        /// </summary>
        private void NotifyCallControlReconnect()
        {
            RealPresenceDesktop.ServiceEngine.ICallControlManager callControlManager
                = ServiceEngine.ServiceEngineFactory.Instance().GetCallControlManager();
            callControlManager.SetConfigFilePath(_provisionDataFilePath);
            callControlManager.ConfigChanged();
        }

        // 
        // Function name：Start 
        // Function description：Notify call control and listen for register state changes
        // Input: 
        // Output:  
        // Return: true
        //
        public bool Start()
        {
            NotifyCallControlReconnect();

            ServiceEngine.ICallControlManagerEventDispatcher CallDispatcher =
                ServiceEngine.ServiceEngineFactory.Instance().GetCallControlManagerEventDispatcher();
            // Stop removes the same handler, so Start and Stop must be paired; calling Start twice
            // without Stop adds the handler twice and every event is then handled twice.
            CallDispatcher.CallServerRegisterStatusChanged += onCallServerRegisterStatusChanged;
            return true;
        }

        public void Restart()
        {
            NotifyCallControlReconnect();

            string sipEnabled = ModuleContext.Instance.PreferenceInflux.PreferenceInfluxRetriever.GetPreferenceValue(PreferenceKey.ENABLE_SIP);
            string sipServerRegistration = ModuleContext.Instance.PreferenceInflux.PreferenceInfluxRetriever.GetPreferenceValue(PreferenceKey.SIP_SERVER_REGISTRATION);
            // bool.Parse accepts only "True" or "False" (any case) and throws on other text or
            // null. Example: ENABLE_SIP "True" and SIP_SERVER_REGISTRATION "False" make the
            // condition true and force Disconnected; when both are "True", the status is left for
            // registration events to set.
            if (!(bool.Parse(sipEnabled) && bool.Parse(sipServerRegistration)))
            {
                _sipServerConnectionMonitor.Status = ServerConnectionStatus.Disconnected;
            }

            string h323Enabled = ModuleContext.Instance.PreferenceInflux.PreferenceInfluxRetriever.GetPreferenceValue(PreferenceKey.ENABLE_H323);
            string gkServerRegistration = ModuleContext.Instance.PreferenceInflux.PreferenceInfluxRetriever.GetPreferenceValue(PreferenceKey.GK_SERVER_REGISTRATION);
            if (!(bool.Parse(h323Enabled) && bool.Parse(gkServerRegistration)))
            {
                _gkServerConnectionMonitor.Status = ServerConnectionStatus.Disconnected;
            }
        }

        public void Stop()
        {
            ServiceEngine.ICallControlManagerEventDispatcher CallDispatcher = ServiceEngine.ServiceEngineFactory.Instance().GetCallControlManagerEventDispatcher();
            CallDispatcher.CallServerRegisterStatusChanged -= onCallServerRegisterStatusChanged;

            _gkServerConnectionMonitor.Status = ServerConnectionStatus.Disconnected;
            _sipServerConnectionMonitor.Status = ServerConnectionStatus.Disconnected;
        }

        // 
        // Function name: GetSipServerConnectionMonitor 
        // Function description: Get Sip Server Connetion status object
        // Input: 
        // Output:  
        // Return: ServerConnectionStatusIndicator
        //
        public IServerConnectionStatusIndicator GetSipServerConnectionMonitor()
        {
            return _sipServerConnectionMonitor;
        }

        // 
        // Function name: GetGkServerConnectionMonitor 
        // Function description: Get Gk Server Connetion status object
        // Input: 
        // Output:  
        // Return: ServerConnectionStatusIndicator
        //
        public IServerConnectionStatusIndicator GetGkServerConnectionMonitor()
        {
            return _gkServerConnectionMonitor;
        }

        /// 
        // Function name：   onCallServerRegisterStatusChanged
        // Function description：Response CallServer Register state changed
        // Input: sender-Inform object, args-State parameter
        // Output: 
        // Return: 
        ///
        private void onCallServerRegisterStatusChanged(Object sender, ServiceEngine.CallServerRegisterStatusChangedEventArgs args)
        {
            // The error message is stored before Status changes. Status change notifications are
            // posted to the dispatcher, so any handler that reads ErrorMessage sees the message
            // from this event.
            RegStateChangedReq status = args.RegisterStatus;
            RetrieveErrorMessage(status);

            ServerConnectionStatus serverConncectionStatus;
            // regTo maps to Connected and unreged maps to Connecting; every other state, including
            // unregistered, maps to Disconnected.
            if (status.regState == RegState.regTo)
            {
                serverConncectionStatus = ServerConnectionStatus.Connected;
            }
            else if (status.regState == RegState.unreged)
            {
                serverConncectionStatus = ServerConnectionStatus.Connecting;
            }
            else
            {
                serverConncectionStatus = ServerConnectionStatus.Disconnected;
            }

            // A call type that is neither H323 nor SIP changes no status, although
            // RetrieveErrorMessage has already treated it as SIP.
            if (status.callType == CallType.H323)
            {
                LogManager.Info("Change H323 register state to {0}", serverConncectionStatus.ToString());
                _gkServerConnectionMonitor.Status = serverConncectionStatus;
            }
            else if (status.callType == CallType.SIP)
            {
                LogManager.Info("Change SIP register state to {0}", serverConncectionStatus.ToString());
                _sipServerConnectionMonitor.Status = serverConncectionStatus;
            }
        }

        /// <summary>
        /// H323 selects the Gk indicator and the H323Register category; any other call type selects
        /// the SIP indicator. Only the unregistered state writes a message. Other states leave the
        /// previous message in place, so an indicator can still hold an old error after it
        /// reconnects.
        /// </summary>
        private void RetrieveErrorMessage(RegStateChangedReq req)
        {
            ServerConnectionStatusIndicator connectionIndicator = null;
            ErrorCatetory errorCata;
            IErrorManager errorManager = ModuleContext.Instance.ErrorManager;

            if (req.callType == CallType.H323)
            {
                connectionIndicator = _gkServerConnectionMonitor;
                errorCata = ErrorCatetory.H323Register;
            }
            else
            {
                connectionIndicator = _sipServerConnectionMonitor;
                errorCata = ErrorCatetory.SIPRegister;
            }

            if (req.regState == RegState.unregistered)
            {
                // The fail reason's string form is passed to the error manager as the detail for
                // the chosen category.
                connectionIndicator.ErrorMessage = errorManager.CreateErrorMessage(errorCata, req.regFailReason.ToString());
            }
        }
    }
}
