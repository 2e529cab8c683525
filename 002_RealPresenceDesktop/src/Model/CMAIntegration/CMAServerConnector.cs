/*
 * Wraps the provisioning engine for one CMA server. A connect call asks the engine to log in and
 * marks the status Connecting, and the engine's ProvisionResultEvent, subscribed in the
 * constructor, then sets the outcome. Both paths run under _statusChangeLock, so status changes
 * and the stored ProvisionResult do not interleave. A resolved result raises ProvisionDataArrived
 * before the status becomes Connected.
 */
using System;
using System.Threading;

using RealPresenceDesktop.Model.Preference;
using RealPresenceDesktop.Model.ErrorManager;
using RealPresenceDesktop.Model.ServerConnectionManage;
using RealPresenceDesktop.ServiceEngine.CMAIntergrationEngine;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using Monitor = System.Threading.Monitor;

namespace RealPresenceDesktop.Model.CMAIntegration
{
    class CMAServerConnector
    {
        public event EventHandler ProvisionDataArrived;

        private ServerConnectionStatusIndicator _connectionStatus = new ServerConnectionStatusIndicator();

        private ICMAProvisionEngine _cmaProvisionEngine;
       
        private ICMAProvisionEventDispatcher _cmaProvisionEventDispatcher;

        private ProvisionSetting _provisionData;

        private object _statusChangeLock = new object();

        public CMAServerConnector(ICMAProvisionEngine engine, ICMAProvisionEventDispatcher eventDispatcher)
        {
            _cmaProvisionEngine = engine;
            _cmaProvisionEventDispatcher = eventDispatcher;
            _cmaProvisionEventDispatcher.ProvisionResultEvent += OnProvisionResultEvent;
        }

        /// <summary>
        /// Returns false for null info, or when the lock is busy, without waiting. The engine is
        /// asked to log in before the status is set, so if LoginProvisionServer throws, the status
        /// stays as it was and finally still releases the lock.
        /// </summary>
        public bool AsyncConnect(LoginInfo info)
        {
            if (info != null)
            {
                if (Monitor.TryEnter(_statusChangeLock))
                {
                    try
                    {
                        _cmaProvisionEngine.LoginProvisionServer(info);

                        _connectionStatus.ErrorMessage = null;
                        _connectionStatus.Status = ServerConnectionStatus.Connecting;
                        return true;
                    }
                    finally
                    {
                        Monitor.Exit(_statusChangeLock);
                    }
                }
                else
                {
                    LogManager.Warn("CMAServerConnector::AsyncConnect Failed to get lock to connect server!");
                }
            }

            return false;
        }

        /// <summary>
        /// The engine is told to log out only when the status is not already Disconnected, and the
        /// method returns true in every case.
        /// </summary>
        public bool Disconnect()
        {
            if (_connectionStatus.Status != ServerConnectionStatus.Disconnected)
            {
                _cmaProvisionEngine.LogoutProvisionServer();
            }

            return true;
        }

        public bool SyncConnect(LoginInfo info)
        {
            bool result = AsyncConnect(info);
            if (result)
            {
                // Waits up to 30 seconds. The return value tells whether the wait ended connected.
                _connectionStatus.WaitForConnect(30);
                result = _connectionStatus.Status == ServerConnectionStatus.Connected;
            }

            return result;
        }

        public IServerConnectionStatusIndicator ConnectionStatus
        {
            get { return _connectionStatus; }
        }

        public ProvisionSetting ProvisionResult
        {
            get { return _provisionData; }
            private set { _provisionData = value; }
        }

        private void OnProvisionResultEvent(object sender, ProvisionResultEventArgs args)
        {
            lock (_statusChangeLock)
            {
                ProvisionResult = args.Result;
                _connectionStatus.ErrorMessage = null;
                // Maps the result's status code. In progress keeps the status at Connecting.
                // Resolved raises ProvisionDataArrived so listeners can read ProvisionResult, then
                // sets Connected. Every other code becomes Disconnected, with an error message
                // built from the code's name.
                if (_provisionData.statusCode == ProvisionStatus.ProvisionStatus_Inprogress)
                {
                    _connectionStatus.Status = ServerConnectionStatus.Connecting;
                }
                else if (_provisionData.statusCode == ProvisionStatus.ProvisionStatus_Resolved)
                {
                    if (ProvisionDataArrived != null)
                    {
                        ProvisionDataArrived(this, null);
                    }
                    _connectionStatus.Status = ServerConnectionStatus.Connected;
                }
                else
                {
                    IErrorManager manager = ModuleContext.Instance.ErrorManager;
                    _connectionStatus.ErrorMessage = manager.CreateErrorMessage(ErrorCatetory.CMARegister, _provisionData.statusCode.ToString());
                    _connectionStatus.Status = ServerConnectionStatus.Disconnected;
                }

                LogManager.Debug("CMAServerConnector: CMA connection status change to {0} ", _connectionStatus.Status.ToString());
            }
        }
    }
}
