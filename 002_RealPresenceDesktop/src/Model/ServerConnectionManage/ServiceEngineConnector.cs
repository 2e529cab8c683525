/*
 * A singleton that wraps starting and stopping the service engine and mirrors the engine's status
 * into a connection indicator. The private constructor, run by the static field initializer,
 * subscribes to ServiceEngineStatusChanged and keeps the call control manager, whose EngineStatus
 * is read on each event. SyncStart starts the engine and then blocks until the indicator reports
 * Connected or Disconnected, or ten seconds pass.
 */
using System;
using System.Windows;

using RealPresenceDesktop.Utilities;

using ServiceEngineApi = RealPresenceDesktop.ServiceEngine;

namespace RealPresenceDesktop.Model.ServerConnectionManage
{
    public class ServiceEngineConnector
    {
        /// <summary>
        /// The event subscription exists only once this type has been initialized, so engine status
        /// events raised before then are not mirrored.
        /// </summary>
        static readonly ServiceEngineConnector _instance = new ServiceEngineConnector();
        public static ServiceEngineConnector Instance
        {
            get { return _instance; }
        }

        ServerConnectionStatusIndicator _serviceEngineConncectionMonitor = null;
        ServiceEngineApi.ICallControlManager _serviceEngineManager;
        private ServiceEngineConnector()
        {
            _serviceEngineConncectionMonitor = new ServerConnectionStatusIndicator();
            ServiceEngineApi.ServiceEngineFactory serviceEngineFactory = ServiceEngineApi.ServiceEngineFactory.Instance();
            ServiceEngineApi.ICallControlManagerEventDispatcher CallDispatcher = serviceEngineFactory.GetCallControlManagerEventDispatcher();
            CallDispatcher.ServiceEngineStatusChanged += OnServiceEngineStatusChanged;
            _serviceEngineManager = serviceEngineFactory.GetCallControlManager();
        }

        public IServerConnectionStatusIndicator GetServiceEngineConnectionMonitor()
        {
            return _serviceEngineConncectionMonitor;
        }

        public bool Start()
        {
            return ServiceEngineApi.ServiceEngine.Instance.Start();
        }

        public bool SyncStart()
        {
            if (Start())
            {
                // The indicator starts Disconnected. If no status event has moved it to Connecting
                // by the first check, WaitForConnect returns false at once even though Start
                // succeeded.
                return _serviceEngineConncectionMonitor.WaitForConnect(10);
            } 
            else 
            {
                return false;
            }
        }

        // 
        // Function name：  Stop
        // Function description： Stop the service engine 
        // Input：
        // Output： 
        // Return：
        //
        public void Stop()
        {
            ServiceEngineApi.ServiceEngine.Instance.Stop();
        }

        private void OnServiceEngineStatusChanged(object sender, EventArgs args)
        {
            ServerConnectionStatus Status;
            
            // Initializing maps to Connecting and Ready maps to Connected; every other engine
            // status maps to Disconnected.
            if (_serviceEngineManager.EngineStatus == ServiceEngineApi.ServiceEngineStatus.Initializing)
            {
                Status = ServerConnectionStatus.Connecting;
            }
            else if (_serviceEngineManager.EngineStatus == ServiceEngineApi.ServiceEngineStatus.Ready)
            {
                Status = ServerConnectionStatus.Connected;
            }
            else
            {
                Status = ServerConnectionStatus.Disconnected;
            }

            if (_serviceEngineConncectionMonitor.Status != Status)
            {
                _serviceEngineConncectionMonitor.Status = Status;
            }
        }
    }
}
