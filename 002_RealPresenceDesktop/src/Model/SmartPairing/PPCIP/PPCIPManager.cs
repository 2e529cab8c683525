/*
 * Drives pairing with a room endpoint through the engine's PPCIP channel. It turns the engine's
 * status callbacks into the smart-pairing connection, content and error events that subscribers
 * listen to. The one instance comes from SharedInstance, whose constructor fetches the engine,
 * subscribes to PPCIPStatusChanged and prepares a 30-second pairing timer. Connect and
 * Authenticate store credentials on CurrentConnectItem, start the timer and ask the engine to
 * connect. The status handler then stops the timer on PAIRED or DEREGISTERED; otherwise the
 * timer's Tick disconnects and reports a timeout. The connection and content properties raise
 * their events only when the stored value actually changes.
 */
using System;

using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.Utilities;

using System.Threading;
using System.Windows;


namespace RealPresenceDesktop.Model.SmartPairing.PPCIP
{
    /// <summary>
    /// Implements IPPCIPManager. CurrentConnectionStatus and CurrentPlayContentStatus raise events
    /// on change, while CurrentConnectItem and CurrentPPCIPError only store their value.
    /// </summary>
    class PPCIPManager : IPPCIPManager
    {
        /// <summary>
        /// Obtained from ServiceEngineFactory in the constructor; every connect, disconnect and
        /// content-share request is forwarded to it, and its status callbacks drive all state
        /// changes here.
        /// </summary>
        IPPCIPEngine    _engine;
        private ConnectItem             _currentConnectItem = null;
        private RemotePartyHelper               _remotePartyHelper;
        private static PPCIPManager _sharedInstance;
        /// <summary>
        /// Starts Disconnected and is changed only through CurrentConnectionStatus, so
        /// RoomDeviceConnectionStatusChanged fires on each transition.
        /// </summary>
        RoomDeviceConnectionStatus      _connectionStatus = RoomDeviceConnectionStatus.Disconnected;
        private PlayContentStatus               _currentPlayContentStatus = PlayContentStatus.Stopped;
        private PPCIPError                      _ppcipError  = PPCIPError.Success;
                                                

        /// <summary>
        /// Creates the instance on the first call and returns that same object afterwards, so all
        /// callers share one engine subscription and one pairing timer.
        /// </summary>
        public static    PPCIPManager    SharedInstance()
        {
            if ( _sharedInstance == null )
            {
                _sharedInstance = new PPCIPManager();
            }
            return _sharedInstance;
        }

        /// <summary>
        /// Private, so instances come only from SharedInstance.
        /// </summary>
        private PPCIPManager()
        {
            //
            // Initialize the connection timeout timer
            //
            pairTimeoutTimer = new System.Windows.Threading.DispatcherTimer();
            // If no PAIRED or DEREGISTERED status arrives within 30 000 ms after Connect or
            // Authenticate starts the timer, pairTimeoutTimer_Tick cancels the attempt.
            pairTimeoutTimer.Interval = System.TimeSpan.FromMilliseconds(30000);  // 30 seconds
            pairTimeoutTimer.Tick += pairTimeoutTimer_Tick;
            
            //
            // Create the ppcip manager
            //
            _engine = ServiceEngineFactory.Instance().GetPPCIPEngine();

            //
            // Initialize remote party helper
            //
            _remotePartyHelper = new RemotePartyHelper();


            //
            // register for events
            //
            registerEvents();
        }
        private void unregisterEvents()
        {
            _engine.PPCIPStatusChanged -= PPCIPManager_PPCIPStatusChanged;
        }

        /// <summary>
        /// Removes the handler before adding it, so a repeated call still leaves exactly one
        /// subscription; removing a handler that is not attached does nothing for a C# event.
        /// </summary>
        private void registerEvents()
        {
            unregisterEvents();
            _engine.PPCIPStatusChanged += PPCIPManager_PPCIPStatusChanged;
        }

        private System.Windows.Threading.DispatcherTimer pairTimeoutTimer;

        /// <summary>
        /// Runs on the dispatcher thread when the pairing wait expires. Disconnect moves the status
        /// to Disconnecting and asks the engine to drop the endpoint, and then
        /// RoomDeviceConnectTimeout is raised with null event args.
        /// </summary>
        void    pairTimeoutTimer_Tick(object sender, EventArgs e)
        {   
            Disconnect();
            
            // Notify the Settings UI of the Connect Timeout event.
            if (RoomDeviceConnectTimeout != null)
            {
                RoomDeviceConnectTimeout(this, null);
            }
            
            pairTimeoutTimer.Stop();
        }



        /// <summary>
        /// PAIRED, PAIRING and DEREGISTERED drive the connection status in the first switch, and
        /// CONTENT_STARTED and CONTENT_COVER drive the content status in the second. The error
        /// checks after the switches run for every status.
        /// </summary>
        void PPCIPManager_PPCIPStatusChanged(object sender, PPCIPStatusChangedEventArgs e)
        {
            // Stored first so that handlers of the events raised below read the error from this
            // same callback.
            CurrentPPCIPError = e.Error;
            
            LogManager.Debug("PPCIPManager_PPCIPStatusChanged :: new status is {0}, error is {1}", e.Status.ToString(), e.Error.ToString() );

            //
            // Map PPCIP status to PresenceConverged SmartPairing status
            //
            switch (e.Status)
            {
                // Pairing has finished, so the timeout is cancelled. Content left Playing or
                // ContentCovered from a previous session is reset to Stopped before Connected is
                // announced, so subscribers see the content change first.
                case PPCIPStatus.PAIRED:
                {
                    pairTimeoutTimer.Stop();

                    if ( CurrentPlayContentStatus == PlayContentStatus.Playing || CurrentPlayContentStatus == PlayContentStatus.ContentCovered )
                    {
                        CurrentPlayContentStatus = PlayContentStatus.Stopped;
                    }
                    
                    CurrentConnectionStatus = RoomDeviceConnectionStatus.Connected;

                    //
                    // hide the sideview toolbar if PPCIP is connected
                    //
                    if ( ViewUtils.WPFWindow().sideViewToolbar != null )
                    {
                        ViewUtils.WPFWindow().sideViewToolbar.Visibility = Visibility.Hidden;
                    }

                    break;
                }

                // The timer is left running, so the 30-second limit covers the whole pairing
                // phase.
                case PPCIPStatus.PAIRING:
                {
                    CurrentConnectionStatus = RoomDeviceConnectionStatus.Connecting;
                    break;
                }

                // Reached when the endpoint drops or a Disconnect request completes. Both statuses
                // fall to their idle values, which ends the Disconnecting state that Disconnect
                // set.
                case PPCIPStatus.DEREGISTERED:
                {
                    pairTimeoutTimer.Stop();

                    CurrentPlayContentStatus = PlayContentStatus.Stopped;
                    CurrentConnectionStatus = RoomDeviceConnectionStatus.Disconnected;
                    break;
                }
            }
            
            //
            // Map content status to PresenceDesktop content status
            //
            switch ( e.Status )
            {
                case PPCIPStatus.CONTENT_STARTED:
                { 
                    CurrentPlayContentStatus = PlayContentStatus.Start;
                    break;
                }
                    
                case PPCIPStatus.CONTENT_COVER:
                {
                    // Example: CONTENT_COVER with ShareContentNoHDXError gives ContentCovered,
                    // while with any other error, including Success, it gives Playing.
                    CurrentPlayContentStatus = ( e.Error == PPCIPError.ShareContentNoHDXError ) ? PlayContentStatus.ContentCovered : PlayContentStatus.Playing;
                    
                    break;
                    
                }
            }
            
            //
            // Handle password needed
            //
            if ( e.Error == PPCIPError.invaildPassword )
            {
                // invaildPassword asks the UI for a password. The status is set to Disconnected
                // only when a handler is attached, so without one the status stays as it was.
                RoomDeviceConnectionAuthenticationEventArgs eventArgs = new RoomDeviceConnectionAuthenticationEventArgs();
                eventArgs.AuthenticationStatus = RoomDeviceAuthenticationStatus.Needed;
                eventArgs.SmartPairingMode = SmartPairingMode.PPCIP;
                                
                if ( RoomDeviceConnectionAuthenticationChanged != null )
                {
                    CurrentConnectionStatus = RoomDeviceConnectionStatus.Disconnected;
                    RoomDeviceConnectionAuthenticationChanged(this,eventArgs);
                }
            }
            
            // Runs after the password branch, so invaildPassword raises both the authentication
            // event and RoomDeviceConnectErrored.
            if ( e.Error != PPCIPError.Success )
            {
                if ( RoomDeviceConnectErrored != null )
                {
                    RoomDeviceConnectErrored(this, new RoomDeviceConnectErrorEventArgs(e.Error));
                }
            }
        }
        
        /// <summary>
        /// Looks up the device name on a new thread so the blocking HTTP requests in
        /// RemotePartyHelper do not hold up the caller.
        /// </summary>
        private void    fetchDeviceName( string deviceAddress )
        {
            Thread  thread = new Thread(new ParameterizedThreadStart( _fetchDeviceName ) );
            thread.Start(deviceAddress);
        }
        
        /// <summary>
        /// RoomDeviceInfoChanged is raised on this worker thread, so handlers that touch WPF
        /// objects must marshal to the dispatcher themselves. An empty name is still reported when
        /// both lookups find nothing.
        /// </summary>
        private void    _fetchDeviceName( Object parameters )
        {
            String deviceAddress = (String)parameters;
            
            String  systemName = _remotePartyHelper.FetchSystemName( deviceAddress );
            
            RoomDeviceInfoChangedEventArgs evtArgs = new RoomDeviceInfoChangedEventArgs();
            evtArgs.Type         = RoomDeviceInfoType.DeviceName;
            evtArgs.StringValue  = systemName;
            evtArgs.SmartPairingMode = SmartPairingMode.PPCIP;
            
            if ( RoomDeviceInfoChanged != null )
            {
                RoomDeviceInfoChanged(this,evtArgs);
            }
        }
        
#region ISMARTPAIRING METHODS
        
        public event EventHandler                                   RoomDeviceConnectTimeout;
        public event EventHandler<RoomDeviceConnectErrorEventArgs> RoomDeviceConnectErrored;
        public event EventHandler<RoomDeviceConnectionStatusChangedEventArgs> RoomDeviceConnectionStatusChanged;
        public event EventHandler<RoomDeviceInfoChangedEventArgs>   RoomDeviceInfoChanged;
        public event EventHandler<RoomDeviceConnectionAuthenticationEventArgs> RoomDeviceConnectionAuthenticationChanged;
        public event EventHandler<PlayContentStatusChangedEventArgs>    PlayContentStatusChanged;
        public event EventHandler<RoomDeviceContentRequestChangedEventArgs>         RoomDeviceContentRequestChanged;
        
        public ConnectItem  CurrentConnectItem
        {
            get { return _currentConnectItem; }
            
            // Assigns without raising any event.
            set
            {
                if ( _currentConnectItem != value )
                {
                    _currentConnectItem = value;
                }
            }
        }
        
        public RoomDeviceConnectionStatus       CurrentConnectionStatus 
        { 
            get { return _connectionStatus; }
            
            set
            {
                // Equal values are ignored, so repeated statuses from the engine produce one event
                // per real transition.
                if ( _connectionStatus != value  )
                {
                    _connectionStatus = value;
                    RoomDeviceConnectionStatusChangedEventArgs eventargs = new RoomDeviceConnectionStatusChangedEventArgs();
                    eventargs.SmartPairingMode = SmartPairingMode.PPCIP;
                    eventargs.Status = value;
                    
                    if ( RoomDeviceConnectionStatusChanged != null )
                    {
                        RoomDeviceConnectionStatusChanged(this,eventargs);
                    }
                }
            }
        }
        
        public PlayContentStatus CurrentPlayContentStatus 
        { 
            get { return _currentPlayContentStatus; }
            
            set
            {
                // Same change-only rule as CurrentConnectionStatus. For example, two CONTENT_COVER
                // callbacks with the same error raise PlayContentStatusChanged once.
                if ( _currentPlayContentStatus != value )
                {
                    _currentPlayContentStatus = value;
                    PlayContentStatusChangedEventArgs eventargs = new PlayContentStatusChangedEventArgs();
                    eventargs.PlayContentStatus = value;
                    eventargs.SmartPairingMode = SmartPairingMode.PPCIP;
                    
                    if ( PlayContentStatusChanged != null )
                    {
                        PlayContentStatusChanged(this,eventargs);
                    }
                }
            }
        }
        
        public PPCIPError   CurrentPPCIPError
        {
            get { return _ppcipError; }
            
            // Raises no event; the value is only stored for readers.
            set
            {
                if ( _ppcipError != value  )
                {
                    _ppcipError = value;
                }
            }
        }
        
        /// <summary>
        /// CurrentConnectItem must already be set, because it is dereferenced without a null check.
        /// The timer starts before the engine call so that a request which never gets an answer
        /// still times out.
        /// </summary>
        public void    Connect(String username, String password, String ip)
        {
            pairTimeoutTimer.Start();
            
          CurrentConnectItem.Username = username;
          CurrentConnectItem.PPCIPPassword = password;
          CurrentConnectItem.IP = ip;
            
          _engine.ConnectPPCIPEndpoint(CurrentConnectItem.Username, CurrentConnectItem.PPCIPPassword, CurrentConnectItem.IP);
        }
        
        /// <summary>
        /// Calling Stop and then Start restarts the 30-second wait from zero. The username and IP
        /// stored by the earlier Connect are reused with the new password.
        /// </summary>
        public void     Authenticate( String password )
        {
            pairTimeoutTimer.Stop();
            pairTimeoutTimer.Start();
            CurrentConnectItem.PPCIPPassword = password;
            _engine.ConnectPPCIPEndpoint(CurrentConnectItem.Username, CurrentConnectItem.PPCIPPassword, CurrentConnectItem.IP);
        }
        
        /// <summary>
        /// Only Disconnecting is announced here; Disconnected follows when the engine reports
        /// DEREGISTERED. The timer is stopped first so that no timeout fires during the teardown.
        /// </summary>
        public void    Disconnect()
        {
            pairTimeoutTimer.Stop();
            
          CurrentConnectionStatus = RoomDeviceConnectionStatus.Disconnecting;
          CurrentConnectItem.Clear();
            _engine.DisconnectPPCIPEndpoint();
        }

        /// <summary>
        /// Content state is not changed here; it follows from the CONTENT_STARTED and CONTENT_COVER
        /// statuses the engine reports later.
        /// </summary>
        public void    StartPlayingContent(String contentHwnd, ContentType contentType)
        {            
            _engine.ShareContentToEndpoint(contentHwnd, contentType);
        }
        
        public void    StopPlayingContent()
        {
            _engine.StopShareContent();
        }

#endregion ISMARTPAIRING METHODS
    }
}
