/*
 * Runs a bounded retry loop for one connection indicator using a single-shot timer. Start restores
 * the retry count and subscribes to the indicator's status changes and to the timer's Elapsed
 * event; Stop removes both handlers and halts the timer. When the indicator turns Disconnected
 * with an error whose code is not 10001 and retries remain, one timer tick is scheduled; the tick
 * runs the retry action and uses up one retry. A Connected status restores the full count through
 * Reset.
 */
using System;
using System.Timers;

using RealPresenceDesktop.Model.ErrorManager;


namespace RealPresenceDesktop.Model.ServerConnectionManage
{
    class ServerConnectRetryController
    {
        private IServerConnectionStatusIndicator _connectionIndicator;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the retry action runs off
        /// the UI thread. Status change handlers arrive through the application dispatcher instead.
        /// </summary>
        private Timer _retryTimer = new Timer();
        private int _totalRetryTimes;
        /// <summary>
        /// Counts down from _totalRetryTimes; only OnTimer decrements it, and Start and Reset
        /// restore it.
        /// </summary>
        private int _remainRetryTimes;
        private int _retryIntervalInSeconds;
        private bool _isRunning = false;
        private Action _retryAction;

        public ServerConnectRetryController(IServerConnectionStatusIndicator connectionIndicator, int total, int intervalInSeconds,Action retryAction)
        {
            _connectionIndicator = connectionIndicator;
            _totalRetryTimes = total;
            _remainRetryTimes = total;
            _retryIntervalInSeconds = intervalInSeconds;
            _retryAction = retryAction;
        }

        // 
        // Function name：  Start
        // Function description：Start Retry Connect  
        // Input：  
        // Output：  
        // Return： 
        //
        public void Start()
        {
            _isRunning = true;
            _remainRetryTimes = _totalRetryTimes;
            // Handlers are added without checking _isRunning. Reset calls Start only when not
            // running, which keeps that path to a single subscription.
            _connectionIndicator.ConnectionStatusChanged += OnConnectionStatusChanged;
            _retryTimer.Elapsed += OnTimer;
        }

        // 
        // Function name：  Stop
        // Function description：Stop Retry Connect  
        // Input：  
        // Output：  
        // Return： 
        //
        public void Stop()
        {
            _connectionIndicator.ConnectionStatusChanged -= OnConnectionStatusChanged;
            _retryTimer.Elapsed -= OnTimer;
            _retryTimer.Stop();
            _isRunning = false;
        }

        // 
        // Function name：  reset
        // Function description：Reset Retry Connect  
        // Input：  
        // Output：  
        // Return： 
        //
        public void Reset()
        {
            // While running, disabling the timer cancels a pending tick and restores the count.
            // While stopped, Reset behaves exactly like Start.
            if (_isRunning)
            {
                _retryTimer.Enabled = false;
                _remainRetryTimes = _totalRetryTimes;
            }
            else
            {
                Start();
            }
        }

        // 
        // Function name：  OnTimer
        // Function description：Inform to Connect Once  
        // Input：sender-Objection,args-Parameter
        // Output：  
        // Return： 
        //
        private void OnTimer(Object sender, ElapsedEventArgs args)
        {
            System.Console.WriteLine("ServerConnectRetryController: Retry connect once!");

            if (_retryAction != null)
                _retryAction();

            // The decrement comes after the action. With total 3 and repeated failures, the count
            // goes 3, 2, 1, 0; after that, Disconnected events no longer start the timer until
            // Connected triggers Reset.
            _remainRetryTimes--;
        }

        // 
        // Function name：  OnConnectionStatusChanged
        // Function description：Response Controller Changed  
        // Input：sender-Objection,args-Parameter
        // Output：  
        // Return： 
        //
        private void OnConnectionStatusChanged(Object sender, EventArgs args)
        {
            if (_connectionIndicator.Status == ServerConnectionStatus.Disconnected)
            {
                // A disconnection without an error message never schedules a retry.
                if (_connectionIndicator.ErrorMessage != null)
                {
                    if (_connectionIndicator.ErrorMessage.ErrorCode != 10001)
                    {
                        if (_remainRetryTimes > 0)
                        {
                            // A configured interval of zero or less falls back to one second: 0
                            // gives 1000 ms, and 5 gives 5000 ms.
                            int IntervalTime = 1;
                            if (_retryIntervalInSeconds > 0)
                            {
                                IntervalTime = _retryIntervalInSeconds;
                            }

                            // The timer is armed only when no tick is pending, so repeated
                            // Disconnected events during the wait do not restart the countdown.
                            // With AutoReset false, the timer fires once and then reports Enabled
                            // false.
                            if (!_retryTimer.Enabled)
                            {
                                _retryTimer.Interval = IntervalTime * 1000;
                                _retryTimer.AutoReset = false;
                                _retryTimer.Start();
                            }
                        }
                    }
                }
            }
            else if (_connectionIndicator.Status == ServerConnectionStatus.Connected)
            {
                // Connecting is ignored; only Disconnected and Connected change the retry state.
                Reset();
            }
        }
    }
}
