/*
 * Holds one connection's status, server address and last error message, and announces status
 * changes. The Status setter raises ConnectionStatusChanged only when the value actually changes,
 * posting it asynchronously through the WPF application dispatcher; nothing is raised when there
 * is no current Application. WaitForConnect polls Status once a second and returns true on
 * Connected, or false on Disconnected or on a timeout while Connecting.
 */
using System;
using System.Timers;

using System.Windows;
using System.Threading;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.Model.ErrorManager;

namespace RealPresenceDesktop.Model.ServerConnectionManage
{
    class ServerConnectionStatusIndicator : IServerConnectionStatusIndicator
    {
        public event EventHandler ConnectionStatusChanged;

        private ServerConnectionStatus _status = ServerConnectionStatus.Disconnected;
        private string _serverAddress;
        private ErrorMessage _errorMessage;

        public string ServerAddress
        {
            get { return _serverAddress; }
            set { _serverAddress = value; }
        }

        public ErrorMessage ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        public ServerConnectionStatus Status {
            get
            {
                return _status;
            }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    if (ConnectionStatusChanged != null)
                    {
                        if (Application.Current != null)  //直接测试时该值会为空
                             Application.Current.Dispatcher.BeginInvoke(ConnectionStatusChanged, new object[] { this, null });
                    }
                }
            }
        }

        // 
        // Function name：  WaitForConnect
        // Function description：Wait for the set of timeout connections
        // Input：timeoutIntervalInSeconds-Timeout
        // Output：
        // Return：true or false
        // 
        public bool WaitForConnect(int timeoutIntervalInSeconds)
        {
            // Blocks the calling thread. Example: with a timeout of 10 and a status that stays
            // Connecting, the loop sleeps about ten times and returns false; with a timeout of 0
            // it returns false at the first Connecting check.
            DateTime startTime = DateTime.Now;
            while (true)
            {
                if (Status == ServerConnectionStatus.Disconnected)
                {
                    return false;
                }
                else if (Status == ServerConnectionStatus.Connecting)
                {
                    if (DateTime.Now.Subtract(startTime) < TimeSpan.FromSeconds(timeoutIntervalInSeconds))
                    {
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
        }
    }
}
