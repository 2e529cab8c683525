/*
 * Tracks one call for the desktop client: it passes dial, accept and hang-up requests to an
 * ICallEngine, and updates its state from incoming-call and terminal-status requests. Every status
 * change goes through the callStatus setter, which logs and raises callStatusChanged. The request
 * handlers, dialTerminal and acceptCall share one lock; hangUp only tries that lock and skips the
 * request if another thread holds it. A disconnect, or a failed dial with no recall pending, ends
 * in callOver, which informs the engine and sets the status to closed. Each session owns a
 * MediaSession created with the call id, which is given the terminal id once it is known and is
 * disposed with the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RealPresenceDesktop.XMLAPI.schema;
using RealPresenceDesktop.XMLAPI.request;
using RealPresenceDesktop.ServiceEngine;
using RealPresenceDesktop.XMLAPI.response;
using RealPresenceDesktop.Utilities;
using RealPresenceDesktop.Model.MediaControl;
using RealPresenceDesktop.Model.ErrorManager;

using ErrorCatetory = RealPresenceDesktop.Model.ErrorManager.ErrorCatetory;
using System.Windows;

namespace RealPresenceDesktop.Model.Call
{
    /// <summary>
    /// A session is built with its call id up front, but the terminal id only arrives later, from
    /// dialTerminal or from one of the incoming requests.
    /// </summary>
    class CallSession : ICallSession, IDisposable
    {
        private string _callID;
        private string _terminalId;

        //remote address info
        private RemoteAddressInfo _remoteAddressInfo;
        private CallType _callType;
        private int _callRate;

        private RealPresenceDesktop.XMLAPI.schema.Call _callInfo;
        private ICallEngine _callEngine;

        private MediaSession _mediaSession;

        /// <summary>
        /// Every session starts idle. The status checks in acceptCall, hangUp and close act only
        /// from the states they list.
        /// </summary>
        private CallStatus _callStatus = CallStatus.idle;
        private bool _isEarlyMedia = false;

                        
        public event EventHandler callStatusChanged;
		
        public event EventHandler callUnreached;

        public event EventHandler BadSpeakerNotifyRecieved;
        /// <summary>
        /// Guards status transitions and the fields they rewrite, such as _callInfo, _terminalId
        /// and _callRate.
        /// </summary>
        private object _callStatusChangeLock = new object();
        private Model.ErrorManager.ErrorMessage _DisconnectCause;

        public CallSession(string id, ICallEngine callEngine, IMediaEventDispatcher mediaEventDispatcher, IMediaEngine mediaEngine)
        {
            // Defaults to the "ABORTED" cause, so a session that ends without a TSDisconnected
            // request or a dial exception still reports a disconnect cause.
            DisconnectCause = ModuleContext.Instance.ErrorManager.CreateErrorMessage(ErrorCatetory.CallDisconnect, "ABORTED");
            _callID = id;
            _callEngine = callEngine;

            _mediaSession = new MediaSession(_callID, mediaEventDispatcher, mediaEngine);
        }

        public RealPresenceDesktop.XMLAPI.schema.Call callInfo
        {
            get
            {
                return _callInfo;
            }
        }

        public CallType callType
        {
            get
            {
                return _callType;
            }
        }

        public int callRate
        {
            get
            {
                return _callRate;
            }
        }

        public RemoteAddressInfo remoteAddressInfo
        {
            get
            {
                return _remoteAddressInfo;
            }
        }

        public Model.ErrorManager.ErrorMessage DisconnectCause
        {
            get => _DisconnectCause;
            private set => _DisconnectCause = value;
        }

        public void HandleSpeakerBadNotify()
        {
            if (BadSpeakerNotifyRecieved != null)
                this.BadSpeakerNotifyRecieved(this, new EventArgs());
        }

        /// <summary>
        /// Holds the status of the previous terminal-status request, whether or not the switch
        /// handled it. Before the first request it has the enum's default value.
        /// </summary>
        private TerminalStatus lastTerminalStatus;
        public void HandleTerminalStatusChanged(TerminalStatusChangedReq req)
        {
            lock (_callStatusChangeLock)
            {

                LogManager.Debug("CallSession {0} handle TerminalStatusChanged {1}",_callID, req.terminalStatus.ToString());

                // The media session sees each request before the status switch below changes
                // callStatus.
                _mediaSession.handleTerminalStatusChanged(req);

                // Call info and the terminal id are overwritten on every status request, not only
                // on the statuses handled below.
                _callInfo = req.Call;
                _terminalId = req.TerminalInfo.terminalId;
                _mediaSession.TerminalID = _terminalId;

                switch (req.terminalStatus)
                {
                    case TerminalStatus.TSRinging:
                        callStatus = CallStatus.ringing;
                        // The early-media flag is refreshed only on ringing. Later statuses leave
                        // it unchanged.
                        isEarlyMedia = req.TerminalInfo.isEarlyMedia;
                        LogManager.Info("HandleTerminalStatusChanged:isEarlyMedia = {0}", isEarlyMedia ? "true" : "false");
                        break;
                    case TerminalStatus.TSConnected:
                        {
                            _callRate = req.TerminalInfo.callRate;

                            callStatus = CallStatus.connected;

                            // A connect that directly follows a remote content source change
                            // restarts and repositions the remote people video.
                            if (lastTerminalStatus == TerminalStatus.TSRemoteContentSrcChanged)
                            {
                                IMediaControl myMediaController = MediaController.Instance();

                                // The id is taken from the first session in the call manager's
                                // list, which is not necessarily this one. It is empty when the
                                // list has no sessions.
                                string mpID = 0 < ModuleContext.Instance.CallManager.callSessions.Count ? ModuleContext.Instance.CallManager.callSessions[0].terminalId : "";
                                DeviceUtils.StopMPVideo(mpID, "remote_people");
                                int handle = ViewUtils.MainWindowHandle;
                                System.Threading.Thread.Sleep(100);
                                DeviceUtils.StartMPVideo(mpID, "remote_people", handle);

                                Thickness borderThickness = ViewUtils.WindowBorderThickness();
                                // The width drops by 290 while the sidebar is visible. For
                                // example, with a border of left 8 and top 8 and the sidebar
                                // shown, the area is (8, 8, 734, 768), and MoveMPVideo receives a
                                // height of 768 - 65 = 703.
                                Rect videoMainDisplayArea = new Rect(borderThickness.Left, borderThickness.Top, 1024 - ((ViewUtils.GetSidebar().Visibility == Visibility.Visible ? 290 : 0)), 768);

                                DeviceUtils.MoveMPVideo(mpID, WindowId.REMOTEPEOPLE_ID, handle, videoMainDisplayArea.X, videoMainDisplayArea.Y, videoMainDisplayArea.Width, videoMainDisplayArea.Height - 65);
                                ViewUtils.WPFWindow().AdjustVideoPosition();
                            }
                            break;
                        }
                    case TerminalStatus.TSDisconnected:
                        // The cause key is the enum name of the disconnect cause, replacing the
                        // "ABORTED" default.
                        DisconnectCause = ModuleContext.Instance.ErrorManager.CreateErrorMessage(ErrorCatetory.CallDisconnect, req.disconnectCause.ToString());

                        callStatus = CallStatus.disconnected;

                        LogManager.Info("Call disconnected");
                        if (DisconnectCause != null)
                        {
                            LogManager.Info("{0}", DisconnectCause.Dump());
                        }

                        // Listeners see disconnected first and then closed, because callOver sets
                        // the final status.
                        callOver();
                        break;
                }
                lastTerminalStatus = req.terminalStatus;
            }
        }

        public void HandleIncomingCallReq(IncomingCallReq req)
        {
            lock (_callStatusChangeLock)
            {
                _callInfo = req.Call;
                _callType = req.TerminalInfo.callType;
                _callRate = req.TerminalInfo.callRate;

                _terminalId = req.TerminalInfo.terminalId;

                _mediaSession.TerminalID = _terminalId;

                updateRemoteAddressInfo(req.TerminalInfo);

                callStatus = CallStatus.incomingCall;
            }
        }

        // from interface ICallSession

        public string callId
        {
            get
            {
                return _callID;
            }
        }

        public string terminalId
        {
            get
            {
                return _terminalId;
            }
        }

        public IMediaSession mediaSession
        {
            get
            {
                return _mediaSession;
            }
        }

        /// <summary>
        /// Returns "OK" when the engine accepts the dial or a recall is signalled. Otherwise it
        /// returns the engine's raw string, which contains "exception", after the session has been
        /// closed.
        /// </summary>
        public String dialTerminal(CallType callType, AddressType adressType, string address, string callerName, int rate)
        {
            lock (_callStatusChangeLock)
            {
                // A new remote info object is built that holds only the dialed address. It
                // replaces anything stored earlier.
                _remoteAddressInfo = new RemoteAddressInfo();
                _remoteAddressInfo.addressMap[adressType] = address;
                _remoteAddressInfo.displayName = callerName;


                _callRate = rate;
                _callType = callType;

                // The engine's return value is either a terminal id or an error string. Both are
                // stored as the terminal id.
                _terminalId = _callEngine.dialTerminal(_callID, adressType, address, callType, rate);
                _mediaSession.TerminalID = _terminalId;

                if (_terminalId.ToLower().Contains("exception"))
                {
                    Model.ErrorManager.IErrorManager em = ModuleContext.Instance.ErrorManager;
                    // The first ten characters are dropped, and the rest becomes the disconnect
                    // cause key.
                    string str = _terminalId.Substring(10);
                    DisconnectCause = em.CreateErrorMessage(ErrorCatetory.CallDisconnect, str);

                    // When a recall is needed and none is already running, callUnreached is raised
                    // and execution falls through to dialPending and an "OK" result. Otherwise the
                    // session closes right away.
                    if (ModuleContext.Instance.PlaceCallAssistant.NeedRecall && !ModuleContext.Instance.PlaceCallAssistant.InRecall)
                    {
                        if (this.callUnreached != null)
                        {
                            this.callUnreached(this, new EventArgs());
                        }
                    }
                    else
                    {
                        LogManager.Info("Call exception");
                        if (DisconnectCause != null)
                        {
                            LogManager.Info("{0}", DisconnectCause.Dump());
                        }
                        callOver();
                        return _terminalId;
                    }
                }

                callStatus = CallStatus.dialPending;

                return DialTerminalResult.OK.ToString();
            }
        }

        /// <summary>
        /// Has an effect only while the status is incomingCall. In any other state the call is a
        /// silent no-op.
        /// </summary>
        public void acceptCall()
        {
            lock (_callStatusChangeLock)
            {
                if (callStatus == CallStatus.incomingCall)
                {
                    _callEngine.acceptCall(_callID, _terminalId);

                    callStatus = CallStatus.acceptPending;
                }
            }
        }

        public void declineCall()
        {
            //no reject in 0.95 release
            hangUp();
        }

        /// <summary>
        /// The setter raises callStatusChanged on every assignment, even when the value is
        /// unchanged. The event arguments are null. When the setter runs from the handlers above,
        /// the lock is held while subscribers run.
        /// </summary>
        public CallStatus callStatus
        {
            get
            {
                return _callStatus;
            }
            set
            {
                _callStatus = value;

                LogManager.Debug("CallSession {0} status changed to {1}", _callID, _callStatus.ToString());

                if (callStatusChanged != null)
                {
                    LogManager.Debug("CallSession notify status changed");
                    callStatusChanged(this, null);
                }
            }
        }

        /// <summary>
        /// The inequality check does not change the result. Either way the field ends up equal to
        /// value, and no event is raised.
        /// </summary>
        public bool isEarlyMedia
        {
            get
            {
                return _isEarlyMedia;
            }
            set
            {
                if (_isEarlyMedia != value)
                {
                    _isEarlyMedia = value;
                }
            }
        }

        /// <summary>
        /// Unlike hangUp, this takes no lock and leaves callStatus unchanged. It only sends the
        /// engine request and then waits.
        /// </summary>
        public void close()
        {            
            bool call_is_running = false;
            if ((callStatus == CallStatus.connected) ||
                   (callStatus == CallStatus.incomingCall) ||
                   (callStatus == CallStatus.ringing) ||
                   (callStatus == CallStatus.dialPending))
            {
                // the call expects a hangup request
                _callEngine.hangUpTerminal(this.callId, _terminalId);
                call_is_running = true;
            }

            if (call_is_running)
            {
                System.Threading.Thread.Sleep(500); // give some time for the call to shut down so that the app exits cleanly
            }
        }


        /// <summary>
        /// TryEnter with no timeout returns at once. Monitor locks are reentrant, so a hang-up made
        /// on a thread that already holds the lock, for example from a callStatusChanged handler,
        /// still goes ahead.
        /// </summary>
        public void hangUp()
        {
            if (System.Threading.Monitor.TryEnter(_callStatusChangeLock))
            {
                try
                {
                    LogManager.Debug("hangup,status is {0}",_callStatus.ToString());
                    if ((callStatus == CallStatus.connected) ||
                           (callStatus == CallStatus.incomingCall) ||
                           (callStatus == CallStatus.ringing) ||
                           (callStatus == CallStatus.dialPending))
                    {
                        // The status becomes hangupPending before the engine is asked to hang up.
                        // A later TSDisconnected then moves the session on to disconnected and
                        // closed.
                        callStatus = CallStatus.hangupPending;
                        _callEngine.hangUpTerminal(this.callId, _terminalId);
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(_callStatusChangeLock);
                }
            }
            else
            {
                LogManager.Info("CallSession: Skip hangup operation during call status changing");
            }
        }

        /// <summary>
        /// Tells the engine the call is finished, then marks the session closed. Both
        /// TSDisconnected and a failed dial end here.
        /// </summary>
        private void callOver()
        {
            _callEngine.callOver(callId);
            callStatus = CallStatus.closed;
        }

        /// <summary>
        /// Builds a new map for each call, so Add cannot hit a duplicate key. The SIP address is
        /// stored under TELEPHONE_NUMBER.
        /// </summary>
        private void updateRemoteAddressInfo(TerminalInfo terminalInfo)
        {
            RemoteAddressInfo remoteAddress = new RemoteAddressInfo();
            remoteAddress.displayName = terminalInfo.srcDisplayName;

            remoteAddress.addressMap.Add(AddressType.E_164_NUMBER, terminalInfo.e164Number);
            remoteAddress.addressMap.Add(AddressType.H323_ID, terminalInfo.h323Alias);
            remoteAddress.addressMap.Add(AddressType.IP_ADDRESS, terminalInfo.ipAddress);
            remoteAddress.addressMap.Add(AddressType.TELEPHONE_NUMBER, terminalInfo.sipAddress);

            _remoteAddressInfo = remoteAddress;
        }

        /// <summary>
        /// Disposes only the media session. Nothing here hangs up the call or unhooks event
        /// subscribers.
        /// </summary>
        public void Dispose()
        {
            _mediaSession.Dispose();
        }
    }

    /// <summary>
    /// Holds a display name plus the known addresses, keyed by address type. dialTerminal fills in
    /// one entry, and an incoming call fills in four.
    /// </summary>
    public class RemoteAddressInfo
    {
        public string displayName;
        public Dictionary<AddressType, string> addressMap;
        public RemoteAddressInfo()
        {
            addressMap = new Dictionary<AddressType, string>();
        }
    }
}
